/*
 * Forwards start-up and shut-down to the native library. Nothing here tracks whether Initialize
 * has run, so calling the two in order is left to the caller.
 */
#pragma warning disable

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NativeStandard;
using mootools;


namespace DalnoRo.Framework.Mootools
{
	// The class Library
	public static class Library
	{
		public static void Initialize()
		{
			Module1.Library___native_Initialize();
		} // Library::Initialize()

		public static void Shutdown()
		{
			Module1.Library___native_Shutdown();
		} // Library::Shutdown()
	} // Library
} // DalnoRo.Framework.Mootools
