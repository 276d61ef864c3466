/*
 * Holds a pointer to a native UVW point together with an ownership flag, and offers no queries,
 * only getNative and disposal. Points returned by CUVWPointList are non-owning, so disposing them
 * frees nothing. An owning instance frees its native point on the first Dispose(true).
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
	// The class CUVWPoint
	public class CUVWPoint : IDisposable
	{
		private bool m_ownsNativeObject;
		private unsafe mootools.CUVWPoint* m_native;

		private unsafe void __dispose()
		{
			bool owner = true;
			if (m_ownsNativeObject == owner)
			{
				// The address to free is read before the destructor runs, and the block is deleted
				// after it.
				void* memory = (void*) ( Module1.CUVWPoint___native_vector_dtor_0(m_native));
				Module1.CUVWPoint___native_vector_destructor_1(m_native);
				Module1.@delete(memory);
				// Clearing the flag turns later Dispose calls into no-ops.
				m_ownsNativeObject = false;
			}
		} // CUVWPoint::__dispose()

		// The class constructor
		internal unsafe CUVWPoint(mootools.CUVWPoint* p_point, [MarshalAs(UnmanagedType.I1)] bool p_ownsNativeObject)
		{
			m_ownsNativeObject = p_ownsNativeObject;
			m_native = p_point;
		} // CUVWPoint::CUVWPoint(CUVWPoint* p_point, System.Boolean p_ownsNativeObject)

		internal unsafe mootools.CUVWPoint* getNative()
		{
			return m_native;
		} // CUVWPoint::getNative()

		// The class destructor
		protected virtual void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
		{
			if (disposing)
			{
				__dispose();
			}
		} // CUVWPoint::~CUVWPoint()

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		} // CUVWPoint::Dispose()
	} // CUVWPoint
} // DalnoRo.Framework.Mootools
