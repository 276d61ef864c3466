/*
 * Revit external application that sets up the native library and event handling at startup, loads
 * stored export settings, builds the ribbon, and then checks a remote text file for a version
 * string. OnStartup's order matters: the library is initialized and a process-exit handler
 * registered before anything else, so shutdown runs when the process ends even if later steps
 * fail. OnShutdown does no cleanup; Library.Shutdown is reached only through the ProcessExit
 * handler.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;

using DalnoRo.Framework.Mootools;

using Export;
using TwinmotionRibbon;

namespace Melravan.TwinMotion.Revit
{
    [Journaling(JournalingMode.NoCommandData), Regeneration(RegenerationOption.Manual)]
    public class ExporterApp : IExternalApplication
    {
        /// <summary>
        /// Static initializers run in textual order, so AssemblyPath must stay above
        /// AssemblyDirectory, which is derived from it.
        /// </summary>
        internal static string AssemblyPath = typeof(ExporterApp).Assembly.Location;
        internal static string AssemblyDirectory = Path.GetDirectoryName(AssemblyPath);
        private ExternalEvent m_ExternalEvent;

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
		{
			// Detaches itself before shutting the library down.
			AppDomain.CurrentDomain.ProcessExit -= new EventHandler(CurrentDomain_ProcessExit);
			ShutdownLibrary();
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string CheckForUpdate(string url)
        {
            // Any failure, such as an invalid URL, a timeout after 3000 ms or a non-OK status,
            // leaves the result empty, which the caller treats as "no update info".
            string result = String.Empty;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = 3000;
                request.ReadWriteTimeout = 3000;
                request.Method = "GET";
                if (request != null)
                {
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {

                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            using (Stream stream = response.GetResponseStream())
                            {
                                result = new StreamReader(stream, System.Text.Encoding.UTF8).ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string GetCurrentVersion()
        {
            string currentVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            return "v" + currentVersion;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Result OnStartup(UIControlledApplication application)
        {
            string result = string.Empty;
            // Library.Initialize runs before the exit handler is attached, so ShutdownLibrary is
            // only registered once the library has been started.
            Library.Initialize();
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);
            EventManager eventManager = new EventManager();
            m_ExternalEvent = ExternalEvent.Create(eventManager);
            // Raising right away asks Revit to run the EventManager handler at its next
            // opportunity, outside this startup call.
            m_ExternalEvent.Raise();

            ExportSettingsStore.LoadSettings();
            // On failure the library, exit handler and raised event set up above stay in place;
            // only the update check is skipped.
            if (!RibbonBuilder.CreateRibbon(application))
            {
                return Result.Failed;
            }

            result = CheckForUpdate("https://updates.example/DirectLinkRevit2019.txt");
            if (result != String.Empty && result.CompareTo(GetCurrentVersion()) != 0)
            {
                NotifyUpdateForm form = new NotifyUpdateForm();
                form.ApplyUpdateInfo("DLG_NOTIFY_VERSION_LABEL", "", "https://updates.example/plugins");
                // ShowDialog blocks startup until the user closes the form, which is then
                // disposed.
                form.ShowDialog();
                form.Dispose();
            }
			return Result.Succeeded;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ShutdownLibrary()
		{
			Library.Shutdown();
		}
    }
}
