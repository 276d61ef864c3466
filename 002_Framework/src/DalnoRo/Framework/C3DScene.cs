/*
 * Wraps a native scene. CreateScene makes a scene, and the scene then hands out its root, child
 * nodes, geometry instances and materials, each as a new wrapper around the pointer the native
 * call returns. The collapse, optimisation and hidden-node calls change the native scene in place.
 * Delete releases the native scene and clears the pointer. C3DIo.Save and Synch reach the scene
 * through getNative.
 */
#pragma warning disable

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NativeStandard;
using mootools;


namespace DalnoRo.Framework.Mootools
{
	// The class C3DScene
	public class C3DScene
	{
		/// <summary>
		/// Null after Delete. No method checks it, so later calls pass a null pointer to native
		/// code.
		/// </summary>
		private unsafe mootools.C3DScene* m_native;

		// The class constructor
		internal unsafe C3DScene(mootools.C3DScene* p_scene)
		{
			m_native = p_scene;
		} // C3DScene::C3DScene(C3DScene* p_scene)

		public static unsafe C3DScene CreateScene()
		{
			return new C3DScene(Module1.C3DScene___native_Create());
		} // C3DScene::CreateScene()

		public unsafe void SetScaleFactor(float p_scale)
		{
			Module1.C3DScene___native_SetScaleFactor(m_native, p_scale);
		} // C3DScene::SetScaleFactor(float p_scale)

		public unsafe C3DSceneNode GetRoot()
		{
			return new C3DSceneNode(Module1.C3DScene___native_GetRoot(m_native));
		} // C3DScene::GetRoot()

		public unsafe C3DSceneNode CreateChildNode(C3DSceneNode p_parent)
		{
			// A null parent goes over as a null pointer instead of throwing.
			return new C3DSceneNode(Module1.C3DScene___native_CreateChildNode(m_native, p_parent == null ? null : p_parent.getNative()));
		} // C3DScene::CreateChildNode(DalnoRo.Framework.Mootools.C3DSceneNode p_parent)

		public unsafe C3DGeomObject CreateObjectInstance(C3DGeomObject p_object, C3DSceneNode p_node)
		{
			// Neither argument is checked, so a null object or node throws NullReferenceException
			// on the getNative call.
			return new C3DGeomObject(Module1.C3DScene___native_CreateObjectInstance(m_native, p_object.getNative(), p_node.getNative()), false);
		} // C3DScene::CreateObjectInstance(DalnoRo.Framework.Mootools.C3DGeomObject p_object, DalnoRo.Framework.Mootools.C3DSceneNode p_node)

		public unsafe C3DMaterial CreateMaterial()
		{
			return new C3DMaterial(Module1.C3DScene___native_CreateMaterial(m_native));
		} // C3DScene::CreateMaterial()

		public unsafe void DoOptimisation()
		{
			Module1.C3DScene___native_DoOptimisation(m_native);
		} // C3DScene::DoOptimisation()

		public unsafe void CollapseByMaterial()
		{
			Module1.C3DScene___native_CollapseByMaterial(m_native);
		} // C3DScene::CollapseByMaterial()

		/// <summary>
		/// Both arrays are passed on as they are, and their lengths are not compared here.
		/// </summary>
		public unsafe void CollapseSceneByFilter(uint p_filterId, int[] p_ids, string[] p_names)
		{
			Module1.C3DScene___native_CollapseSceneByFilter(m_native, p_filterId, p_ids, p_names);
		} // C3DScene::CollapseSceneByFilter(uint p_filterId, int[] p_ids, string[] p_names)

		// C3DScene::CollapseNode
		public unsafe C3DSceneNode CollapseNode(C3DSceneNode p_node, [MarshalAs(UnmanagedType.I1)] bool p_local, uint p_filterId)
		{
			mootools.C3DSceneNode* node = Module1.C3DScene___native_CollapseNode(m_native, p_node.getNative(), p_local, p_filterId);
			// A null node from the native side becomes a null result instead of a wrapper around a
			// null pointer, so callers must check for null.
			if ((IntPtr) ( node) == IntPtr.Zero)
			{
				return null;
			}
			return new C3DSceneNode(node);
		} // C3DScene::CollapseNode(DalnoRo.Framework.Mootools.C3DSceneNode p_node, System.Boolean p_local, uint p_filterId)

		public unsafe void ShowHiddenNodes([MarshalAs(UnmanagedType.I1)] bool p_show)
		{
			Module1.C3DScene___native_ShowHiddenNodes(m_native, p_show);
		} // C3DScene::ShowHiddenNodes(System.Boolean p_show)

		[return: MarshalAs(UnmanagedType.I1)]
		public unsafe bool ShiftLocalTMToParent(C3DSceneNode p_node)
		{
			// The native success flag is marshalled back as a one-byte bool.
			return Module1.C3DScene___native_ShiftLocalTMToParent(m_native, p_node.getNative());
		} // C3DScene::ShiftLocalTMToParent(DalnoRo.Framework.Mootools.C3DSceneNode p_node)

		public unsafe void Delete()
		{
			Module1.C3DScene___native_Delete(m_native);
			// Clearing the pointer makes getNative return null afterwards. A second Delete passes
			// null to the native delete.
			m_native = null;
		} // C3DScene::Delete()

		internal unsafe mootools.C3DScene* getNative()
		{
			return m_native;
		} // C3DScene::getNative()
	} // C3DScene
} // DalnoRo.Framework.Mootools
