/*
 * Wraps a native vector, either adopted from a pointer with a given ownership flag or created and
 * owned by the public constructor. Flag queries reuse the CPt entry points by casting m_native to
 * CPt*. An owned vector is freed once, on the first Dispose(true).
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
	// The class C3DVector
	public class C3DVector : IDisposable
	{
		private bool m_ownsNativeObject;
		private unsafe oz* m_native;

		// The class constructor
		internal unsafe C3DVector(oz* p_vector, [MarshalAs(UnmanagedType.I1)] bool p_ownsNativeObject)
		{
			m_ownsNativeObject = p_ownsNativeObject;
			m_native = p_vector;
		} // C3DVector::C3DVector(oz* p_vector, System.Boolean p_ownsNativeObject)

		// The class constructor
		public unsafe C3DVector()
		{
			// A vector made here always owns its native object, so Dispose frees it.
			m_ownsNativeObject = true;
			oz* nativeVector = (oz*) ( Module1.@new((ulong) (32), Module1.__sizeof(32)));
			// Storage comes from Module1.@new first. The native constructor then runs on it, and
			// its result becomes m_native.
			m_native = Module1.Vector___native_constructor(nativeVector);
		} // C3DVector::C3DVector()

		private unsafe void __dispose()
		{
			bool owner = true;
			if (m_ownsNativeObject == owner)
			{
				void* memory = (void*) ( Module1.Vector___native_vector_dtor_0(m_native));
				Module1.Vector___native_vector_destructor_1(m_native);
				Module1.@delete(memory);
				// Clearing the flag makes a second Dispose a no-op.
				m_ownsNativeObject = false;
			}
		} // C3DVector::__dispose()

		// C3DVector::IsFlagSet
		[return: MarshalAs(UnmanagedType.I1)]
		public unsafe bool IsFlagSet(int p_flag)
		{
			// The flag passes through uint to _POINT_PROPERTIES, so -1 arrives as 0xFFFFFFFF.
			return (bool) ( Module1.CPt___native_IsPointFlagSet((CPt*) ( m_native), (_POINT_PROPERTIES) ( (uint) ( p_flag))));
		} // C3DVector::IsFlagSet(int p_flag)

		[return: MarshalAs(UnmanagedType.I1)]
		public unsafe bool IsOneFlagSet(int p_flag)
		{
			// Here the int is passed on as is.
			return (bool) ( Module1.CPt___native_IsOneFlagSet((CPt*) ( m_native), p_flag));
		} // C3DVector::IsOneFlagSet(int p_flag)

		internal unsafe oz* getNative()
		{
			return m_native;
		} // C3DVector::getNative()

		// The class destructor
		protected virtual void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
		{
			if (disposing)
			{
				__dispose();
			}
		} // C3DVector::~C3DVector()

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		} // C3DVector::Dispose()
	} // C3DVector
} // DalnoRo.Framework.Mootools
