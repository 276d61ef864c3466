#pragma warning disable

using System;
using System.Runtime.InteropServices;
using NativeStandard;
using mootools;


namespace DalnoRo.Framework.Mootools
{
	// The class C3DIo: reads and writes scene files, and synchronises a scene with the viewer.
	public class C3DIo : IDisposable
	{
		// Declaration of the C3DIo custom-types
		[Flags]
		public enum FileParserFlags
		{
			PARSER_DEFAULT = 0
		}

		public enum ExchangeError
		{
			EXCHANGE_OK = 0,
			EXCHANGE_NOT_AVAILABLE = 1,
			EXCHANGE_ERROR = 2,
			EXCHANGE_CANCELLED = 3,
			EXCHANGE_BUSY = 4,
			EXCHANGE_STARTING = 5
		}

		private unsafe mootools.C3DIo* m_native;

		// The class constructor
		public unsafe C3DIo(string p_path, FileParserFlags p_flags)
		{
			m_native = Module1.C3DIo___native_constructor(p_path, (int) ( p_flags));
		} // C3DIo::C3DIo(string p_path, FileParserFlags p_flags)

		// C3DIo::Save: 1 when the file is written
		public unsafe int Save(C3DScene p_scene, CSceneExportOptions p_options)
		{
			return Module1.C3DIo___native_Save(m_native, p_scene.getNative(), p_options.getNative());
		} // C3DIo::Save(DalnoRo.Framework.Mootools.C3DScene p_scene, DalnoRo.Framework.Mootools.CSceneExportOptions p_options)

		// C3DIo::BeginSynch: opens a synch session with the viewer listening on the port
		public unsafe ExchangeError BeginSynch(long p_sessionId, [MarshalAs(UnmanagedType.I1)] bool p_reset, ref long[] p_knownIds, ref long[] p_removedIds, int p_collapseMode, int p_version, ref int p_status, int p_port, [MarshalAs(UnmanagedType.I1)] bool p_extended)
		{
			return (ExchangeError) ( Module1.C3DIo___native_BeginSynch(m_native, p_sessionId, p_reset, ref p_knownIds, ref p_removedIds, p_collapseMode, p_version, ref p_status, p_port, p_extended));
		} // C3DIo::BeginSynch(...)

		// C3DIo::Synch: sends the scene and the deleted ids; 1 when the viewer took it
		public unsafe int Synch(C3DScene p_scene, [MarshalAs(UnmanagedType.I1)] bool p_incremental, [MarshalAs(UnmanagedType.I1)] bool p_force, long[] p_deletedIds)
		{
			return Module1.C3DIo___native_Synch(m_native, p_scene.getNative(), p_incremental, p_force, p_deletedIds);
		} // C3DIo::Synch(...)

		public unsafe ExchangeError EndSynch()
		{
			return (ExchangeError) ( Module1.C3DIo___native_EndSynch(m_native));
		} // C3DIo::EndSynch()

		public unsafe void Dispose()
		{
			Module1.C3DIo___native_destructor(m_native);
		} // C3DIo::Dispose()
	} // C3DIo
} // DalnoRo.Framework.Mootools
