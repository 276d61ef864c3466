/*
 * Wraps a native face and tests face flags on it. The pointer and ownership flag are protected so
 * CNormalFace can reuse them. The native face is freed once, on the first Dispose(true), and only
 * if this wrapper owns it.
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
	// The class CFace
	public class CFace : IDisposable
	{
		protected bool m_ownsNativeObject;
		protected unsafe mootools.CFace* m_native;

		private unsafe void __dispose()
		{
			bool owner = true;
			if (m_ownsNativeObject == owner)
			{
				void* memory = (void*) ( Module1.CFace___native_vector_dtor_0(m_native));
				Module1.CFace___native_vector_destructor_1(m_native);
				Module1.@delete(memory);
				// Reset after the free so that repeated Dispose calls, including ones through
				// CNormalFace, release nothing more.
				m_ownsNativeObject = false;
			}
		} // CFace::__dispose()

		// The class constructor
		internal unsafe CFace(mootools.CFace* p_face, [MarshalAs(UnmanagedType.I1)] bool p_ownsNativeObject)
		{
			m_ownsNativeObject = p_ownsNativeObject;
			m_native = p_face;
		} // CFace::CFace(CFace* p_face, System.Boolean p_ownsNativeObject)

		// CFace::IsFlagSet
		[return: MarshalAs(UnmanagedType.I1)]
		public unsafe bool IsFlagSet(int p_flag)
		{
			// The int is turned into uint and then into _FACE_PROPERTIES, so a negative flag like
			// -1 reaches native code as 0xFFFFFFFF.
			return (bool) ( Module1.CFace___native_IsFaceFlagSet(m_native, (_FACE_PROPERTIES) ( (uint) ( p_flag))));
		} // CFace::IsFlagSet(int p_flag)

		[return: MarshalAs(UnmanagedType.I1)]
		public unsafe bool IsOneFlagSet(int p_flag)
		{
			// The flag is handed over as a plain int.
			return (bool) ( Module1.CFace___native_IsOneFaceFlagSet(m_native, p_flag));
		} // CFace::IsOneFlagSet(int p_flag)

		internal unsafe mootools.CFace* getNative()
		{
			return m_native;
		} // CFace::getNative()

		// The class destructor
		protected virtual void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
		{
			if (disposing)
			{
				__dispose();
			}
		} // CFace::~CFace()

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		} // CFace::Dispose()
	} // CFace
} // DalnoRo.Framework.Mootools
