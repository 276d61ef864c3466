/*
 * Wraps a native list of normal faces and handles it through CFaceList entry points by casting
 * m_native. SetSize resizes the list and sets two channels, and GetFace passes a caller's
 * CNormalFace to the native face lookup. An owned list is freed once on Dispose.
 * CPointNormalChannel.GetNormalFaceList hands out non-owning instances, so disposing those frees
 * nothing.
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
	// The class CNormalFaceList
	public class CNormalFaceList : IDisposable
	{
		private bool m_ownsNativeObject;
		private unsafe mootools.CNormalFaceList* m_native;

		private unsafe void __dispose()
		{
			bool owner = true;
			if (m_ownsNativeObject == owner)
			{
				void* memory = (void*) ( Module1.CNormalFaceList___native_vector_dtor_0(m_native));
				Module1.CNormalFaceList___native_vector_destructor_1(m_native);
				Module1.@delete(memory);
				// Clearing the flag keeps later Dispose calls from freeing again.
				m_ownsNativeObject = false;
			}
		} // CNormalFaceList::__dispose()

		public unsafe int GetSize()
		{
			return (int) ( Module1.CFaceList___native_GetSize((CFaceList*) ( m_native)));
		} // CNormalFaceList::GetSize()

		// The class constructor
		internal unsafe CNormalFaceList(mootools.CNormalFaceList* p_list, [MarshalAs(UnmanagedType.I1)] bool p_ownsNativeObject)
		{
			m_ownsNativeObject = p_ownsNativeObject;
			m_native = p_list;
		} // CNormalFaceList::CNormalFaceList(CNormalFaceList* p_list, System.Boolean p_ownsNativeObject)

		// CNormalFaceList::GetFace
		[return: MarshalAs(UnmanagedType.I1)]
		public unsafe bool GetFace(int p_index, CNormalFace p_face)
		{
			// p_face.getNative() is the CFace pointer inherited from CFace, so no cast is needed
			// here. A negative p_index wraps; for example, -1 becomes 4294967295.
			return (bool) ( Module1.CFaceList___native_GetFace((CFaceList*) ( m_native), (uint) ( p_index), p_face.getNative()));
		} // CNormalFaceList::GetFace(int p_index, DalnoRo.Framework.Mootools.CNormalFace p_face)

		public unsafe void SetSize(int p_size, int defaultSize)
		{
			// Same resize call as C3DFaceList.SetSize: normal mode, with -1 as the final argument.
			Module1.CFaceList___native_SetSize((CFaceList*) ( m_native), p_size, defaultSize, CFaceList.SetSizeMode.SET_SIZE_NORMAL, -1);
			Module1.CFaceList___native_SetChannel((CFaceList*) ( m_native), 2, true);
			// C3DFaceList sets only channel 1, but this method sets channel 2 and then channel 1,
			// both with true.
			Module1.CFaceList___native_SetChannel((CFaceList*) ( m_native), 1, true);
		} // CNormalFaceList::SetSize(int p_size, int defaultSize)

		internal unsafe mootools.CNormalFaceList* getNative()
		{
			return m_native;
		} // CNormalFaceList::getNative()

		// The class destructor
		protected virtual void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
		{
			if (disposing)
			{
				__dispose();
			}
		} // CNormalFaceList::~CNormalFaceList()

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		} // CNormalFaceList::Dispose()
	} // CNormalFaceList
} // DalnoRo.Framework.Mootools
