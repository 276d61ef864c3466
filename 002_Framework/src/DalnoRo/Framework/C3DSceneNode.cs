/*
 * Wraps a native scene node handed out by C3DScene. It forwards hide and select marks, the name,
 * the local transform, GUIDs, the collapse key, JSON, parameters and the substitution key to the
 * node. The Create3D methods attach a new native object of a given kind to the node and wrap it in
 * the matching managed type. GetGeomObject reads that object back and wraps it only when it is
 * geometry. C3DScene passes nodes into its own native calls through getNative.
 */
#pragma warning disable

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NativeStandard;
using mootools;

using DalnoRo.Framework.MathLib;

namespace DalnoRo.Framework.Mootools
{
	// The class C3DSceneNode
	public class C3DSceneNode
	{
		/// <summary>
		/// Set once by the constructor and never checked for null.
		/// </summary>
		private unsafe mootools.C3DSceneNode* m_native;

		// The class constructor
		internal unsafe C3DSceneNode(mootools.C3DSceneNode* p_node)
		{
			m_native = p_node;
		} // C3DSceneNode::C3DSceneNode(C3DSceneNode* p_node)

		internal unsafe mootools.C3DSceneNode* getNative()
		{
			return m_native;
		} // C3DSceneNode::getNative()

		public unsafe void MarkAsHidden([MarshalAs(UnmanagedType.I1)] bool p_hidden)
		{
			Module1.C3DSceneNode___native_MarkAsHidden(m_native, p_hidden);
		} // C3DSceneNode::MarkAsHidden(System.Boolean p_hidden)

		public unsafe void MarkAsSelected([MarshalAs(UnmanagedType.I1)] bool p_selected)
		{
			Module1.C3DSceneNode___native_MarkAsSelected(m_native, p_selected);
		} // C3DSceneNode::MarkAsSelected(System.Boolean p_selected)

		public unsafe void SetNodeLocalTM(int p_frame, Matrix p_matrix)
		{
			// The matrix goes over as 16 floats in column order (see Matrix.ToArray), so element i
			// is column i / 4, row i % 4. For example, element 13 is the Y component of column 3.
			Module1.C3DSceneNode___native_SetLocalTM(m_native, p_frame, p_matrix.ToArray());
		} // C3DSceneNode::SetNodeLocalTM(int p_frame, Matrix p_matrix)

		public unsafe void SetName(string p_name)
		{
			Module1.C3DSceneNode___native_SetName(m_native, p_name);
		} // C3DSceneNode::SetName(string p_name)

		public unsafe void SetCollapseKey(string p_name, long p_guid)
		{
			// The name and the GUID are stored as one key, and the two getters below read them
			// back separately.
			Module1.C3DSceneNode___native_SetCollapseKey(m_native, p_name, p_guid);
		} // C3DSceneNode::SetCollapseKey(string p_name, long p_guid)

		public unsafe string GetCollapseKeyName()
		{
			return Module1.C3DSceneNode___native_GetCollapseKeyName(m_native);
		} // C3DSceneNode::GetCollapseKeyName()

		public unsafe long GetCollapseKeyGuid()
		{
			return Module1.C3DSceneNode___native_GetCollapseKeyGuid(m_native);
		} // C3DSceneNode::GetCollapseKeyGuid()

		public unsafe long GetObjectGUID()
		{
			return Module1.C3DSceneNode___native_GetObjectGUID(m_native);
		} // C3DSceneNode::GetObjectGUID()

		public unsafe void SetObjectGUID(long p_parentGuid, long p_guid, [MarshalAs(UnmanagedType.I1)] bool p_primary)
		{
			Module1.C3DSceneNode___native_SetObjectGUID(m_native, p_parentGuid, p_guid, p_primary);
		} // C3DSceneNode::SetObjectGUID(long p_parentGuid, long p_guid, System.Boolean p_primary)

		public unsafe void SetInstanceGUID(long p_guid)
		{
			Module1.C3DSceneNode___native_SetInstanceGUID(m_native, p_guid);
		} // C3DSceneNode::SetInstanceGUID(long p_guid)

		public unsafe void SetJsonData(string p_json)
		{
			Module1.C3DSceneNode___native_SetJsonData(m_native, p_json);
		} // C3DSceneNode::SetJsonData(string p_json)

		public unsafe void SetParametersInfos(Dictionary<string, string[]> p_parameters)
		{
			// The dictionary is passed to the native call as it is, with each key mapping to an
			// array of strings.
			Module1.C3DSceneNode___native_SetParametersInfos(m_native, p_parameters);
		} // C3DSceneNode::SetParametersInfos(Dictionary<string, string[]> p_parameters)

		public unsafe void SetSubstitutionKey(string p_key)
		{
			Module1.C3DSceneNode___native_SetSubstitutionKey(m_native, p_key);
		} // C3DSceneNode::SetSubstitutionKey(string p_key)

		public unsafe C3DGeomObject Create3DGeomObject()
		{
			// All the Create3D methods use one native call that takes a kind code and a label
			// string. The result is wrapped with false as its ownership flag.
			return new C3DGeomObject(Module1.C3DSceneNode___native_CreateObject(m_native, (int) ( C3DBaseObject.OBJECT_KINDOF.OBJECT_MESH), "mesh"), false);
		} // C3DSceneNode::Create3DGeomObject()

		public unsafe C3DBaseObject Create3DGroupObject()
		{
			return new C3DBaseObject(Module1.C3DSceneNode___native_CreateObject(m_native, (int) ( C3DBaseObject.OBJECT_KINDOF.OBJECT_GROUP), "group"), false);
		} // C3DSceneNode::Create3DGroupObject()

		public unsafe C3DDummyObject Create3DDummyObject()
		{
			// The dummy and camera creators both send OBJECT_UNKNOWN and differ only in their
			// label. The base pointer that comes back is cast to the dummy or camera type here
			// without any check.
			return new C3DDummyObject((C3DDummy*) ( Module1.C3DSceneNode___native_CreateObject(m_native, (int) ( C3DBaseObject.OBJECT_KINDOF.OBJECT_UNKNOWN), "dummy")), false);
		} // C3DSceneNode::Create3DDummyObject()

		public unsafe C3DCameraObject Create3DCameraObject()
		{
			return new C3DCameraObject((C3DCamera*) ( Module1.C3DSceneNode___native_CreateObject(m_native, (int) ( C3DBaseObject.OBJECT_KINDOF.OBJECT_UNKNOWN), "camera")), false);
		} // C3DSceneNode::Create3DCameraObject()

		public unsafe C3DGeomObject Create3DCubeObject(double p_width, double p_height, double p_depth)
		{
			return new C3DGeomObject(Module1.C3DSceneNode___native_CreateCube(m_native, p_width, p_height, p_depth), false);
		} // C3DSceneNode::Create3DCubeObject(double p_width, double p_height, double p_depth)

		// C3DSceneNode::GetGeomObject
		public unsafe C3DGeomObject GetGeomObject(int p_index)
		{
			mootools.C3DBaseObject* geomObject = Module1.C3DSceneNode___native_GetObject(m_native);
			// Null covers two cases, no object at all and an object that is not geometry, and the
			// caller cannot tell them apart.
			if ((IntPtr) ( geomObject) == IntPtr.Zero || !Module1.C3DBaseObject___native_IsGeomObject(geomObject))
			{
				return null;
			}
			return new C3DGeomObject(geomObject, false);
		} // C3DSceneNode::GetGeomObject(int p_index)
	} // C3DSceneNode
} // DalnoRo.Framework.Mootools
