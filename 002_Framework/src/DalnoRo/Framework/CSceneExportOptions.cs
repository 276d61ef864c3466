/*
 * Creates a native export-options object from flags and lets the caller set whether custom data is
 * embedded in the output. C3DIo.Save reads it through getNative.
 */
#pragma warning disable

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NativeStandard;
using mootools;


namespace DalnoRo.Framework.Mootools
{
	// The class CSceneExportOptions
	public class CSceneExportOptions
	{
		// Declaration of the CSceneExportOptions custom-types
		[Flags]
		public enum SceneExportFlags
		{
			EXPORT_DEFAULT = 0
		}

		private unsafe mootools.CSceneExportOptions* m_native;

		// The class constructor
		public unsafe CSceneExportOptions(SceneExportFlags p_flags)
		{
			// The flags go over as their int value. EXPORT_DEFAULT is the only value defined, so
			// this is 0 unless some other value is cast to the enum.
			m_native = Module1.CSceneExportOptions___native_constructor((int) ( p_flags));
		} // CSceneExportOptions::CSceneExportOptions(SceneExportFlags p_flags)

		public unsafe void SetEmbeddedCustomData([MarshalAs(UnmanagedType.I1)] bool p_embed)
		{
			Module1.CSceneExportOptions___native_SetEmbeddedCustomData(m_native, p_embed);
		} // CSceneExportOptions::SetEmbeddedCustomData(System.Boolean p_embed)

		internal unsafe mootools.CSceneExportOptions* getNative()
		{
			return m_native;
		} // CSceneExportOptions::getNative()
	} // CSceneExportOptions
} // DalnoRo.Framework.Mootools
