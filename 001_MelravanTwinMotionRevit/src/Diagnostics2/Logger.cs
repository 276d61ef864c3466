/*
 * Appends one line per message to RevitExporter.log under the user's local application data
 * folder, stamped with the local time in sortable form and tagged with the caller's context. The
 * folder is created before every write. LogException turns the exception into text and goes
 * through Log. Any error while writing is swallowed, so logging does not throw into the caller.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Diagnostics2
{
    /// <summary>
    /// Writes the add-in's messages and exceptions, with their context, to a log file in its default folder.
    /// </summary>
    internal static class Logger
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetDefaultFolder()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Twinmotion", "RevitExporter");
            // CreateDirectory does nothing when the folder already exists, so calling it before
            // each write is harmless.
            Directory.CreateDirectory(folder);
            return folder;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Log(string context, string message)
        {
            try
            {
                // GetDefaultFolder is called inside the try, so a failure to create the folder is
                // dropped along with the message.
                File.AppendAllText(Path.Combine(GetDefaultFolder(), "RevitExporter.log"), DateTime.Now.ToString("s") + " [" + context + "] " + message + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void LogException(string context, Exception exception)
        {
            // A null exception still writes a line, with placeholder text in place of the details.
            Log(context, exception == null ? "(no exception)" : exception.ToString());
        }
    }
}
