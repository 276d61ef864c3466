/*
 * Wraps a native point and answers flag queries on it through CPt entry points, casting m_native
 * to CPt*. Instances built by C3DPointList get the ownership flag false, so disposing them frees
 * nothing. An owning instance frees its native point once, on the first Dispose(true).
 */
#pragma warning disable

using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;
using System.Runtime.ConstrainedExecution;
using System.Runtime;
using System.Runtime.Versioning;
using System.Resources;
using NativeStandard;
using mootools;


namespace DalnoRo.Framework.Mootools
{
	// The class C3DPoint
	public class C3DPoint : IDisposable
	{
		private bool m_ownsNativeObject;
		private unsafe pe* m_native;

		private unsafe void __dispose()
		{
			bool owner = true;
			if (m_ownsNativeObject == owner)
			{
				void* memory = (void*) ( Module1.CPt___native_vector_dtor_0(m_native));
				Module1.CPt___native_vector_destructor_1(m_native);
				Module1.@delete(memory);
				// Reset after the free so repeated Dispose calls release nothing more.
				m_ownsNativeObject = false;
			}
		} // C3DPoint::__dispose()

		// C3DPoint::IsFlagSet
		[return: MarshalAs(UnmanagedType.I1)]
		public unsafe bool IsFlagSet(int p_flag)
		{
			// The int flag is reinterpreted as uint and then as _POINT_PROPERTIES, so a negative
			// value such as -1 reaches native code as 0xFFFFFFFF.
			return (bool) ( Module1.CPt___native_IsPointFlagSet((CPt*) ( m_native), (_POINT_PROPERTIES) ( (uint) ( p_flag))));
		} // C3DPoint::IsFlagSet(int p_flag)

		[return: MarshalAs(UnmanagedType.I1)]
		public unsafe bool IsOneFlagSet(int p_flag)
		{
			// Unlike IsFlagSet, this passes the int to native code unconverted.
			return (bool) ( Module1.CPt___native_IsOneFlagSet((CPt*) ( m_native), p_flag));
		} // C3DPoint::IsOneFlagSet(int p_flag)

		// The class constructor
		internal unsafe C3DPoint(pe* p_point, [MarshalAs(UnmanagedType.I1)] bool p_ownsNativeObject)
		{
			m_ownsNativeObject = p_ownsNativeObject;
			m_native = p_point;
		} // C3DPoint::C3DPoint(pe* p_point, System.Boolean p_ownsNativeObject)

		internal unsafe pe* getNative()
		{
			return m_native;
		} // C3DPoint::getNative()

		// The class destructor
		protected virtual void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
		{
			if (disposing)
			{
				__dispose();
			}
		} // C3DPoint::~C3DPoint()

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		} // C3DPoint::Dispose()
	} // C3DPoint
} // DalnoRo.Framework.Mootools
