/*
 * Wraps a native list of UVW points in the same shape as C3DPointList: CElementArray calls handle
 * size and resizing, and CUVWPointList calls write u, v and w and read elements. Readers return a
 * new non-owning CUVWPoint each time, or null for a null native pointer. Calling GetFirst and then
 * GetNext repeatedly walks the list until null.
 */
#pragma warning disable

using NativeStandard;
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Runtime;
using System.Runtime.Versioning;
using System.Resources;
using mootools;


namespace DalnoRo.Framework.Mootools
{
	// The class CUVWPointList
	public class CUVWPointList : IDisposable
	{
		private bool m_ownsNativeObject;
		private unsafe mootools.CUVWPointList* m_native;

		private unsafe void __dispose()
		{
			bool owner = true;
			if (m_ownsNativeObject == owner)
			{
				void* memory = (void*) ( Module1.CUVWPointList___native_vector_dtor_0(m_native));
				Module1.CUVWPointList___native_vector_destructor_1(m_native);
				Module1.@delete(memory);
				// Reset so that disposing twice frees the native list only once.
				m_ownsNativeObject = false;
			}
		} // CUVWPointList::__dispose()

		public unsafe int GetSize()
		{
			return (int) ( Module1.CElementArray___native_GetSize((CElementArray*) ( m_native)));
		} // CUVWPointList::GetSize()

		public unsafe void SetSize(int p_size)
		{
			// Resizes through the shared CElementArray entry point, as C3DPointList.SetSize does.
			Module1.CElementArray___native_SetSize((CElementArray*) ( m_native), p_size);
		} // CUVWPointList::SetSize(int p_size)

		public unsafe void SetElementAt(int p_index, float p_u, float p_v, float p_w)
		{
			// No bounds check is made here; p_index goes straight to native code together with the
			// three values.
			Module1.CUVWPointList___native_SetElementAt(m_native, p_index, p_u, p_v, p_w);
		} // CUVWPointList::SetElementAt(int p_index, float p_u, float p_v, float p_w)

		// CUVWPointList::GetFirst
		public unsafe CUVWPoint GetFirst()
		{
			mootools.CUVWPoint* first = (mootools.CUVWPoint*) ( Module1.CUVWPointList___native_GetFirst(m_native));
			if ((IntPtr) ( first) == IntPtr.Zero)
			{
				return null;
			}
			// Passing false keeps Dispose on the returned point from freeing anything.
			return new CUVWPoint(first, false);
		} // CUVWPointList::GetFirst()

		// CUVWPointList::GetNext
		public unsafe CUVWPoint GetNext(CUVWPoint point)
		{
			// A null point throws NullReferenceException when its native pointer is read. Pass
			// back the point returned by the previous call.
			mootools.CUVWPoint* next = (mootools.CUVWPoint*) ( Module1.CUVWPointList___native_GetNext(m_native, point.getNative()));
			if ((IntPtr) ( next) == IntPtr.Zero)
			{
				return null;
			}
			return new CUVWPoint(next, false);
		} // CUVWPointList::GetNext(DalnoRo.Framework.Mootools.CUVWPoint point)

		// CUVWPointList::ElementAt
		public unsafe CUVWPoint ElementAt(int p_index)
		{
			// Each call builds a new wrapper, so comparing two results for the same index by
			// reference gives false.
			mootools.CUVWPoint* element = (mootools.CUVWPoint*) ( Module1.CUVWPointList___native_ElementAt(m_native, p_index));
			if ((IntPtr) ( element) == IntPtr.Zero)
			{
				return null;
			}
			return new CUVWPoint(element, false);
		} // CUVWPointList::ElementAt(int p_index)

		// The class constructor
		internal unsafe CUVWPointList(mootools.CUVWPointList* p_list, [MarshalAs(UnmanagedType.I1)] bool p_ownsNativeObject)
		{
			m_ownsNativeObject = p_ownsNativeObject;
			m_native = p_list;
		} // CUVWPointList::CUVWPointList(CUVWPointList* p_list, System.Boolean p_ownsNativeObject)

		internal unsafe mootools.CUVWPointList* getNative()
		{
			return m_native;
		} // CUVWPointList::getNative()

		// The class destructor
		protected virtual void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
		{
			if (disposing)
			{
				__dispose();
			}
		} // CUVWPointList::~CUVWPointList()

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		} // CUVWPointList::Dispose()
	} // CUVWPointList
} // DalnoRo.Framework.Mootools
