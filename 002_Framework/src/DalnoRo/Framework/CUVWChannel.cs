/*
 * Wraps a native UVW channel, which C3DGeomObject.CreateUVWChannel returns, and hands out its UVW
 * point list and face list. Each call makes a new wrapper, and the face-list wrapper reaches its
 * data through the generic face-list native calls.
 */
#pragma warning disable

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NativeStandard;
using mootools;


namespace DalnoRo.Framework.Mootools
{
	// The class CUVWChannel
	public class CUVWChannel : CChannel
	{
		// The class constructor
		internal unsafe CUVWChannel(mootools.CChannel* p_channel, [MarshalAs(UnmanagedType.I1)] bool p_ownsNativeObject): base(p_channel, p_ownsNativeObject)
		{
		} // CUVWChannel::CUVWChannel(CChannel* p_channel, System.Boolean p_ownsNativeObject)

		// CUVWChannel::GetUVWPointList
		public unsafe CUVWPointList GetUVWPointList()
		{
			return new CUVWPointList(Module1.CUVWChannel___native_GetPointList(m_native), false);
		} // CUVWChannel::GetUVWPointList()

		// CUVWChannel::GetUVWFaceList
		public unsafe CUVWFaceList GetUVWFaceList()
		{
			return new CUVWFaceList(Module1.CUVWChannel___native_GetFaceList(m_native), false);
		} // CUVWChannel::GetUVWFaceList()
	} // CUVWChannel
} // DalnoRo.Framework.Mootools
