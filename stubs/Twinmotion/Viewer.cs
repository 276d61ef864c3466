// Stand-in for Twinmotion, the viewer at the other end of the Direct Link synch.
// When the environment variable TWINMOTION_STANDIN_DIR names a folder, it accepts
// synch sessions on any port and records there what each synch sends (synch-N.txt,
// and a line a call in log.txt); otherwise it is not available.
using System;
using System.Collections.Generic;
using System.IO;

namespace Twinmotion
{
    internal static class Viewer
    {
        internal const string FolderVariable = "TWINMOTION_STANDIN_DIR";
        static readonly Dictionary<long, int> synchCounts = new Dictionary<long, int>();

        static string Folder { get { return Environment.GetEnvironmentVariable(FolderVariable); } }

        static void Log(string line) { File.AppendAllText(Path.Combine(Folder, "log.txt"), line + Environment.NewLine); }

        // Status 3 asks the add-in for a full resynch: a new session, or a reset one.
        internal static bool Accept(int port, long session, bool reset, out int status)
        {
            status = 0;
            if (string.IsNullOrEmpty(Folder)) return false;
            Directory.CreateDirectory(Folder);
            if (reset) synchCounts.Remove(session);
            status = synchCounts.ContainsKey(session) ? 2 : 3;
            Log("begin port=" + port + " session=" + session + " reset=" + reset + " status=" + status);
            return true;
        }

        internal static int Receive(int port, long session, bool incremental, long[] deleted, string scene)
        {
            int count;
            synchCounts.TryGetValue(session, out count);
            synchCounts[session] = ++count;
            int index = Directory.GetFiles(Folder, "synch-*.txt").Length + 1;
            File.WriteAllText(Path.Combine(Folder, "synch-" + index + ".txt"),
                "port=" + port + "\nsession=" + session + "\nincremental=" + incremental + "\ndeleted=" + string.Join(",", deleted ?? new long[0]) + "\n" + scene);
            Log("synch " + index + " port=" + port + " incremental=" + incremental);
            return 1;
        }

        internal static void End(long session) { Log("end session=" + session); }

        internal static void Forget() { synchCounts.Clear(); }
    }
}
