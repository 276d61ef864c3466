/*
 * Wraps a native vector list the same way C3DPointList wraps points, yielding non-owning C3DVector
 * objects. Size comes from CElementArray. First, next and indexed access come from C3DVectorList
 * entry points, and each returns null when native code gives a null pointer.
 * CPointNormalChannel.GetNormalVectorList returns instances of this type.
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
	// The class C3DVectorList
	public class C3DVectorList : IDisposable
	{
		private bool m_ownsNativeObject;
		private unsafe mootools.C3DVectorList* m_native;

		private unsafe void __dispose()
		{
			bool owner = true;
			if (m_ownsNativeObject == owner)
			{
				void* memory = (void*) ( Module1.C3DVectorList___native_vector_dtor_0(m_native));
				Module1.C3DVectorList___native_vector_destructor_1(m_native);
				Module1.@delete(memory);
				// Reset after freeing so that a repeated Dispose does nothing.
				m_ownsNativeObject = false;
			}
		} // C3DVectorList::__dispose()

		public unsafe int GetSize()
		{
			return (int) ( Module1.CElementArray___native_GetSize((CElementArray*) ( m_native)));
		} // C3DVectorList::GetSize()

		// C3DVectorList::GetFirst
		public unsafe C3DVector GetFirst()
		{
			oz* first = (oz*) ( Module1.C3DVectorList___native_GetFirst(m_native));
			if ((IntPtr) ( first) == IntPtr.Zero)
			{
				return null;
			}
			// Built with false, the returned vector frees nothing when disposed, unlike one from
			// the public C3DVector constructor.
			return new C3DVector(first, false);
		} // C3DVectorList::GetFirst()

		// C3DVectorList::GetNext
		public unsafe C3DVector GetNext(C3DVector point)
		{
			// Iterate by passing each returned vector back in. A null point throws
			// NullReferenceException before any native call, and a null result ends the walk.
			oz* next = (oz*) ( Module1.C3DVectorList___native_GetNext(m_native, point.getNative()));
			if ((IntPtr) ( next) == IntPtr.Zero)
			{
				return null;
			}
			return new C3DVector(next, false);
		} // C3DVectorList::GetNext(DalnoRo.Framework.Mootools.C3DVector point)

		// C3DVectorList::ElementAt
		public unsafe C3DVector ElementAt(int p_index)
		{
			// A new wrapper is made on each call, so asking twice for one index gives two distinct
			// managed objects over a single native address.
			oz* element = (oz*) ( Module1.C3DVectorList___native_ElementAt(m_native, p_index));
			if ((IntPtr) ( element) == IntPtr.Zero)
			{
				return null;
			}
			return new C3DVector(element, false);
		} // C3DVectorList::ElementAt(int p_index)

		// The class constructor
		internal unsafe C3DVectorList(mootools.C3DVectorList* p_list, [MarshalAs(UnmanagedType.I1)] bool p_ownsNativeObject)
		{
			m_ownsNativeObject = p_ownsNativeObject;
			m_native = p_list;
		} // C3DVectorList::C3DVectorList(C3DVectorList* p_list, System.Boolean p_ownsNativeObject)

		internal unsafe mootools.C3DVectorList* getNative()
		{
			return m_native;
		} // C3DVectorList::getNative()

		// The class destructor
		protected virtual void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
		{
			if (disposing)
			{
				__dispose();
			}
		} // C3DVectorList::~C3DVectorList()

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		} // C3DVectorList::Dispose()
	} // C3DVectorList
} // DalnoRo.Framework.Mootools
