/*
 * Wraps a native point list. Size queries and resizing go through CElementArray entry points,
 * while element access and coordinate writes go through C3DPointList ones. Elements come back as
 * non-owning C3DPoint wrappers created fresh on each call, and a null native pointer becomes null.
 * Walk the list by calling GetFirst, then calling GetNext on each returned point until it returns
 * null.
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
	// The class C3DPointList
	public class C3DPointList : IDisposable
	{
		private bool m_ownsNativeObject;
		private unsafe mootools.C3DPointList* m_native;

		private unsafe void __dispose()
		{
			bool owner = true;
			if (m_ownsNativeObject == owner)
			{
				void* memory = (void*) ( Module1.C3DPointList___native_vector_dtor_0(m_native));
				Module1.C3DPointList___native_vector_destructor_1(m_native);
				Module1.@delete(memory);
				m_ownsNativeObject = false;
			}
		} // C3DPointList::__dispose()

		public unsafe int GetSize()
		{
			return (int) ( Module1.CElementArray___native_GetSize((CElementArray*) ( m_native)));
		} // C3DPointList::GetSize()

		public unsafe void SetSize(int p_size)
		{
			// Uses the CElementArray entry point, so the list is resized the same way as
			// C3DVectorList and CUVWPointList are sized.
			Module1.CElementArray___native_SetSize((CElementArray*) ( m_native), p_size);
		} // C3DPointList::SetSize(int p_size)

		public unsafe void SetElementAt(int p_index, float p_x, float p_y, float p_z)
		{
			// Writes x, y and z into the element at p_index. No range check is made here.
			Module1.C3DPointList___native_SetElementAt(m_native, p_index, p_x, p_y, p_z);
		} // C3DPointList::SetElementAt(int p_index, float p_x, float p_y, float p_z)

		// C3DPointList::GetFirst
		public unsafe C3DPoint GetFirst()
		{
			pe* first = (pe*) ( Module1.C3DPointList___native_GetFirst(m_native));
			if ((IntPtr) ( first) == IntPtr.Zero)
			{
				return null;
			}
			// Passing false means disposing the returned point frees nothing.
			return new C3DPoint(first, false);
		} // C3DPointList::GetFirst()

		// C3DPointList::GetNext
		public unsafe C3DPoint GetNext(C3DPoint point)
		{
			// point must not be null, because its native pointer is read before the call and null
			// throws NullReferenceException. A null result marks the end of the walk.
			pe* next = (pe*) ( Module1.C3DPointList___native_GetNext(m_native, point.getNative()));
			if ((IntPtr) ( next) == IntPtr.Zero)
			{
				return null;
			}
			return new C3DPoint(next, false);
		} // C3DPointList::GetNext(DalnoRo.Framework.Mootools.C3DPoint point)

		// C3DPointList::ElementAt
		public unsafe C3DPoint ElementAt(int p_index)
		{
			// As with the iterators, each call wraps the element in a new C3DPoint. Two calls for
			// the same index therefore give different managed objects whose native pointers match.
			pe* element = (pe*) ( Module1.C3DPointList___native_ElementAt(m_native, p_index));
			if ((IntPtr) ( element) == IntPtr.Zero)
			{
				return null;
			}
			return new C3DPoint(element, false);
		} // C3DPointList::ElementAt(int p_index)

		// The class constructor
		internal unsafe C3DPointList(mootools.C3DPointList* p_list, [MarshalAs(UnmanagedType.I1)] bool p_ownsNativeObject)
		{
			m_ownsNativeObject = p_ownsNativeObject;
			m_native = p_list;
		} // C3DPointList::C3DPointList(C3DPointList* p_list, System.Boolean p_ownsNativeObject)

		internal unsafe mootools.C3DPointList* getNative()
		{
			return m_native;
		} // C3DPointList::getNative()

		// The class destructor
		protected virtual void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
		{
			if (disposing)
			{
				__dispose();
			}
		} // C3DPointList::~C3DPointList()

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		} // C3DPointList::Dispose()
	} // C3DPointList
} // DalnoRo.Framework.Mootools
