#pragma warning disable

using System;
using System.Runtime.InteropServices;
using NativeStandard;
using mootools;


namespace DalnoRo.Framework.Mootools
{
	// The class ViewCleaner
	public static class ViewCleaner
	{
		// ViewCleaner::CleanUp: drops the synch sessions, so that the next synch starts anew
		public static void CleanUp()
		{
			Module1.ViewCleaner___native_CleanUp();
		} // ViewCleaner::CleanUp()
	} // ViewCleaner
} // DalnoRo.Framework.Mootools
