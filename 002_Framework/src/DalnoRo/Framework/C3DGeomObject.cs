/*
 * Wraps a native geometry object and returns its point list, its face list and an indexed UVW
 * channel, each as a managed wrapper built on the pointer the native call returns. Clean is a
 * plain pass-through. Wrappers are not cached: each call builds a new one, so two calls never give
 * the same wrapper object, even when the native pointer is the same.
 */
#pragma warning disable

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NativeStandard;
using mootools;


namespace DalnoRo.Framework.Mootools
{
	// The class C3DGeomObject
	public class C3DGeomObject : C3DBaseObject
	{
		// The class constructor
		internal unsafe C3DGeomObject(mootools.C3DBaseObject* p_object, [MarshalAs(UnmanagedType.I1)] bool p_ownsNativeObject): base(p_object, p_ownsNativeObject)
		{
		} // C3DGeomObject::C3DGeomObject(C3DBaseObject* p_object, System.Boolean p_ownsNativeObject)

		// C3DGeomObject::GetPointList
		public unsafe C3DPointList GetPointList()
		{
			// The list wrapper gets false as its ownership flag, as do the face-list and channel
			// wrappers below.
			return new C3DPointList(Module1.C3DGeomObject___native_GetPointList(m_native), false);
		} // C3DGeomObject::GetPointList()

		// C3DGeomObject::GetFaceList
		public unsafe C3DFaceList GetFaceList()
		{
			return new C3DFaceList(Module1.C3DGeomObject___native_GetFaceList(m_native), false);
		} // C3DGeomObject::GetFaceList()

		// C3DGeomObject::CreateUVWChannel
		public unsafe CUVWChannel CreateUVWChannel(int p_index)
		{
			// p_index is passed on unchecked; the native side decides what an unknown index gives.
			return new CUVWChannel(Module1.C3DGeomObject___native_CreateUVWChannel(m_native, p_index), false);
		} // C3DGeomObject::CreateUVWChannel(int p_index)

		public unsafe void Clean()
		{
			Module1.C3DGeomObject___native_Clean(m_native);
		} // C3DGeomObject::Clean()
	} // C3DGeomObject
} // DalnoRo.Framework.Mootools
