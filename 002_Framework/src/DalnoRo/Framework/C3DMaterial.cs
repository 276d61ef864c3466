/*
 * Holds a pointer to a native material, which C3DScene.CreateMaterial produces, and forwards each
 * call to the matching native function together with that pointer. The wrapper keeps no other
 * state and has no dispose or free call of its own. Names, colours, GUIDs, JSON, substitution keys
 * and diffuse maps therefore live only on the native side.
 */
#pragma warning disable

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NativeStandard;
using mootools;


namespace DalnoRo.Framework.Mootools
{
	// The class C3DMaterial
	public class C3DMaterial
	{
		/// <summary>
		/// Set once by the constructor and never checked: every method passes it on as given.
		/// </summary>
		private unsafe mootools.C3DMaterial* m_native;

		// The class constructor
		internal unsafe C3DMaterial(mootools.C3DMaterial* p_material)
		{
			m_native = p_material;
		} // C3DMaterial::C3DMaterial(C3DMaterial* p_material)

		public unsafe int GetMaterialID()
		{
			return Module1.C3DMaterial___native_GetMaterialID(m_native);
		} // C3DMaterial::GetMaterialID()

		public unsafe void SetName(string p_name)
		{
			Module1.C3DMaterial___native_SetName(m_native, p_name);
		} // C3DMaterial::SetName(string p_name)

		/// <summary>
		/// The colour channels are floats passed on without any range check, and p_layer selects
		/// the layer as an unsigned index.
		/// </summary>
		public unsafe void SetDiffuseColor(uint p_layer, float p_red, float p_green, float p_blue)
		{
			Module1.C3DMaterial___native_SetDiffuseColor(m_native, p_layer, p_red, p_green, p_blue);
		} // C3DMaterial::SetDiffuseColor(uint p_layer, float p_red, float p_green, float p_blue)

		public unsafe void SetTransparencyFactor(uint p_layer, float p_factor)
		{
			Module1.C3DMaterial___native_SetTransparencyFactor(m_native, p_layer, p_factor);
		} // C3DMaterial::SetTransparencyFactor(uint p_layer, float p_factor)

		public unsafe void SetObjectGUID(long p_guid)
		{
			// The id is a 64-bit value, the same width as the GUIDs that C3DSceneNode sets.
			Module1.C3DMaterial___native_SetObjectGUID(m_native, p_guid);
		} // C3DMaterial::SetObjectGUID(long p_guid)

		public unsafe void SetJsonData(string p_json)
		{
			Module1.C3DMaterial___native_SetJsonData(m_native, p_json);
		} // C3DMaterial::SetJsonData(string p_json)

		public unsafe void SetSubstitutionKey(string p_key)
		{
			Module1.C3DMaterial___native_SetSubstitutionKey(m_native, p_key);
		} // C3DMaterial::SetSubstitutionKey(string p_key)

		/// <summary>
		/// The native result comes back as a one-byte bool. Here the layer is an int, while the
		/// colour and transparency setters take a uint.
		/// </summary>
		[return: MarshalAs(UnmanagedType.I1)]
		public unsafe bool SetDiffuseMaps(string p_maps, int p_layer)
		{
			return Module1.C3DMaterial___native_SetDiffuseMaps(m_native, p_maps, p_layer);
		} // C3DMaterial::SetDiffuseMaps(string p_maps, int p_layer)
	} // C3DMaterial
} // DalnoRo.Framework.Mootools
