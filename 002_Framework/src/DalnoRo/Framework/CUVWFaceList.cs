#pragma warning disable

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NativeStandard;
using mootools;


namespace DalnoRo.Framework.Mootools
{
	// The class CUVWFaceList
	public class CUVWFaceList
	{
		private unsafe mootools.CUVWFaceList* m_native;

		// The class constructor
		internal unsafe CUVWFaceList(mootools.CUVWFaceList* p_list, [MarshalAs(UnmanagedType.I1)] bool p_ownsNativeObject)
		{
			m_native = p_list;
		} // CUVWFaceList::CUVWFaceList(CUVWFaceList* p_list, System.Boolean p_ownsNativeObject)

		public unsafe void SetSize(int p_size, int defaultSize)
		{
			Module1.CFaceList___native_SetSize((CFaceList*) ( m_native), p_size, defaultSize, CFaceList.SetSizeMode.SET_SIZE_NORMAL, -1);
		} // CUVWFaceList::SetSize(int p_size, int defaultSize)

		public unsafe void SetPolySize(int p_index, int p_size, int[] p_indices)
		{
			Module1.CFaceList___native_SetPolySize((CFaceList*) ( m_native), p_index, p_size, p_indices, -1);
		} // CUVWFaceList::SetPolySize(int p_index, int p_size, int[] p_indices)
	} // CUVWFaceList
} // DalnoRo.Framework.Mootools
