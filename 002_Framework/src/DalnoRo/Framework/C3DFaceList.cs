/*
 * Wraps a native face list and reaches it mostly through CFaceList entry points by casting
 * m_native. SetSize resizes the list and sets a channel, SetPolySize sets up one polygon, and
 * GetFace passes a caller-supplied C3DFace to the native face lookup. Native memory is freed on
 * Dispose only when the wrapper was built as its owner.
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
	// The class C3DFaceList
	public class C3DFaceList : IDisposable
	{
		private bool m_ownsNativeObject;
		private unsafe mootools.C3DFaceList* m_native;

		private unsafe void __dispose()
		{
			bool owner = true;
			if (m_ownsNativeObject == owner)
			{
				void* memory = (void*) ( Module1.C3DFaceList___native_vector_dtor_0(m_native));
				Module1.C3DFaceList___native_destructor(m_native);
				Module1.@delete(memory);
				// Clearing the flag makes any later Dispose skip the free, so the native list is
				// released at most once.
				m_ownsNativeObject = false;
			}
		} // C3DFaceList::__dispose()

		public unsafe int GetSize()
		{
			return (int) ( Module1.CFaceList___native_GetSize((CFaceList*) ( m_native)));
		} // C3DFaceList::GetSize()

		// The class constructor
		internal unsafe C3DFaceList(mootools.C3DFaceList* p_list, [MarshalAs(UnmanagedType.I1)] bool p_ownsNativeObject)
		{
			m_ownsNativeObject = p_ownsNativeObject;
			m_native = p_list;
		} // C3DFaceList::C3DFaceList(C3DFaceList* p_list, System.Boolean p_ownsNativeObject)

		// C3DFaceList::GetFace
		[return: MarshalAs(UnmanagedType.I1)]
		public unsafe bool GetFace(int p_index, C3DFace p_face)
		{
			// A negative p_index wraps when cast to uint; for example, -1 becomes 4294967295. The
			// caller's C3DFace is passed by its native pointer, so the native call works on that
			// existing face rather than on a new one.
			return (bool) ( Module1.CFaceList___native_GetFace((CFaceList*) ( m_native), (uint) ( p_index), (mootools.CFace*) ( p_face.getNative())));
		} // C3DFaceList::GetFace(int p_index, DalnoRo.Framework.Mootools.C3DFace p_face)

		public unsafe void SetSize(int p_size, int defaultSize)
		{
			// The resize always uses normal mode and -1 as its final argument.
			Module1.CFaceList___native_SetSize((CFaceList*) ( m_native), p_size, defaultSize, CFaceList.SetSizeMode.SET_SIZE_NORMAL, -1);
			// Each resize through this method is followed by this channel call with channel 1 and
			// true, so the two always happen together.
			Module1.CFaceList___native_SetChannel((CFaceList*) ( m_native), 1, true);
		} // C3DFaceList::SetSize(int p_size, int defaultSize)

		public unsafe void SetPolySize(int p_index, int p_size, int[] p_indices, int p_materialId)
		{
			Module1.CFaceList___native_SetPolySize((CFaceList*) ( m_native), p_index, p_size, p_indices, p_materialId);
		} // C3DFaceList::SetPolySize(int p_index, int p_size, int[] p_indices, int p_materialId)

		internal unsafe mootools.C3DFaceList* getNative()
		{
			return m_native;
		} // C3DFaceList::getNative()

		// The class destructor
		protected virtual void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
		{
			if (disposing)
			{
				__dispose();
			}
		} // C3DFaceList::~C3DFaceList()

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		} // C3DFaceList::Dispose()
	} // C3DFaceList
} // DalnoRo.Framework.Mootools
