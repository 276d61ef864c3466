/*
 * Creates and owns a native face: the public constructor allocates native storage through
 * Module1.@new and runs the native constructor on it, and Dispose(true) always tears it down and
 * frees that storage. GetMaterialID reads from the face, and getNative supplies the pointer that
 * C3DFaceList.GetFace passes to native code.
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
	// The class C3DFace
	public class C3DFace : IDisposable
	{
		private unsafe mootools.C3DFace* m_native;

		// The class constructor
		public unsafe C3DFace()
		{
			mootools.C3DFace* nativeFace = (mootools.C3DFace*) ( Module1.@new((ulong) (40), Module1.__sizeof(40)));
			// The constructor's return value, not the raw allocation, becomes m_native.
			m_native = Module1.C3DFace___native_constructor(nativeFace);
		} // C3DFace::C3DFace()

		private unsafe void __dispose()
		{
			// The address to free is fetched before the native destructor runs, and @delete comes
			// last, after the destructor.
			void* memory = (void*) ( Module1.C3DFace___native_vector_dtor_0(m_native));
			Module1.C3DFace___native_destructor(m_native);
			Module1.@delete(memory);
		} // C3DFace::__dispose()

		public unsafe int GetMaterialID()
		{
			return (int) Module1.C3DFace___native_GetMaterialID(m_native);
		} // C3DFace::GetMaterialID()

		internal unsafe mootools.C3DFace* getNative()
		{
			return m_native;
		} // C3DFace::getNative()

		// The class destructor
		protected virtual void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
		{
			if (disposing)
			{
				__dispose();
			}
		} // C3DFace::~C3DFace()

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		} // C3DFace::Dispose()
	} // C3DFace
} // DalnoRo.Framework.Mootools
