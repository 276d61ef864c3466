/*
 * Covers what the add-in does around its commands: localized strings, the update check, and the
 * link and no-op commands. Logged notes the log file's length before an action and returns only
 * the text added after it, because the log keeps growing across runs. The update test serves one
 * response from a local HttpListener on a free port. The localization test scans the add-in's
 * source for string keys and checks each one against the English table.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Localization;
using Melravan.TwinMotion.Revit;
using Xunit;

[Collection("Revit")]
public class StartupTests
{
    // What the log gained while the action ran: the log outlives a run.
    static string Logged(Action action)
    {
        string file = Path.Combine(Diagnostics2.Logger.GetDefaultFolder(), "RevitExporter.log");
        // A log that does not exist yet is read from offset 0, but File.OpenRead still needs the
        // file to exist once the action has run.
        long start = File.Exists(file) ? new FileInfo(file).Length : 0;
        action();
        using (FileStream stream = File.OpenRead(file))
        {
            stream.Seek(start, SeekOrigin.Begin);
            return new StreamReader(stream).ReadToEnd();
        }
    }

    [Fact]
    public void EveryKeyTheCodeAsksForHasAnEnglishValueAMissingKeyIsShownAsItselfAndAValueKeepsItsEqualsSigns()
    {
        new AddInHost();
        // The source folder is reached by going four levels up from the test assembly, so it must
        // stay at that depth relative to the build output.
        string source = Path.Combine(AddInHost.Folder, "..", "..", "..", "..", "001_MelravanTwinMotionRevit", "src");
        string[] keys = Directory.GetFiles(source, "*.cs", SearchOption.AllDirectories)
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), "(?:GetLocalizedString\\(|FillList\\([^\"]*|Tag = |ApplyUpdateInfo\\()(\"[A-Z0-9_.]+\"(?:, \"[A-Z0-9_]+\")*)").Cast<Match>())
            .SelectMany(m => m.Groups[1].Value.Split(',').Select(k => k.Trim().Trim('"'))).Where(k => !k.EndsWith("_")).Distinct().ToArray();
        // A known key checks the scan itself, because if the regex matched nothing the check below
        // would pass with nothing tested.
        Assert.Contains("DLG_EXPORT_TEXTURES_EMBEDDED", keys);
        Assert.Contains("\r\n", Localizer.GetLocalizedString("DLG_OPEN_3DVIEW"));
        // Each key is looked up upper-cased.
        Assert.DoesNotContain(keys, k => !Localizer.LocStrings.ContainsKey(k.ToUpper()));

        // With no French file, switching fails, logs the FileNotFoundException under [SwitchTo:FR]
        // and keeps English.
        Assert.Contains("[SwitchTo:FR] System.IO.FileNotFoundException", Logged(() => Assert.False(Localizer.SwitchLanguage("FR"))));
        Assert.Equal("EN", Localizer.GetCurrentLanguage());
        string shown = null;
        Assert.Contains("[Missing GetLocString:NO_SUCH_KEY]", Logged(() => shown = Localizer.GetLocalizedString("NO_SUCH_KEY")));
        Assert.Equal("NO_SUCH_KEY", shown);

        // Only the first '=' in a line separates key from value, so the value keeps its later '='
        // signs, and '#' turns into a CR LF line break.
        File.WriteAllText(Path.Combine(AddInHost.Folder, "locDE.txt"), "DLG_RESULTS_TITLE=Export = Twinmotion#Direct Link\n");
        Assert.True(Localizer.SwitchLanguage("DE"));
        shown = Localizer.GetLocalizedString("DLG_RESULTS_TITLE");
        // The file is deleted and English restored before the assertion, so a failure does not
        // leave German active for later tests.
        File.Delete(Path.Combine(AddInHost.Folder, "locDE.txt"));
        Localizer.SwitchLanguage("EN");
        Assert.Equal("Export = Twinmotion\r\nDirect Link", shown);
    }

    [Fact]
    public void TheUpdateCheckReadsThePublishedVersionAndTheNoticeShowsItsLink()
    {
        // Starting a listener on port 0 and then stopping it finds a free port for the
        // HttpListener.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        HttpListener server = new HttpListener();
        server.Prefixes.Add("http://127.0.0.1:" + port + "/");
        server.Start();
        // The thread answers exactly one request, so the second CheckForUpdate call finds no
        // server and returns an empty string.
        Thread thread = new Thread(() =>
        {
            HttpListenerContext context = server.GetContext();
            byte[] body = Encoding.UTF8.GetBytes("v9.9.9.9");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        });
        thread.Start();
        string published = ExporterApp.CheckForUpdate("http://127.0.0.1:" + port + "/DirectLinkRevit2019.txt");
        thread.Join();
        server.Stop();
        Assert.Equal("v9.9.9.9", published);
        // The served version differs from the one GetCurrentVersion reports.
        Assert.NotEqual(ExporterApp.GetCurrentVersion(), published);
        Assert.Equal("", ExporterApp.CheckForUpdate("http://127.0.0.1:" + port + "/DirectLinkRevit2019.txt"));

        NotifyUpdateForm form = new NotifyUpdateForm();
        form.ApplyUpdateInfo("DLG_NOTIFY_VERSION_LABEL", published, "http://127.0.0.1/plugins");
        // The label shows the localized text for the key followed by the version.
        Assert.Equal("A new version of the Twinmotion Direct Link is available. v9.9.9.9", form.Controls.Find("messageLabel", true).Single().Text);
        Assert.Equal("http://127.0.0.1/plugins", form.Controls.Find("downloadLinkLabel", true).Single().Text);
        form.Dispose();
    }

    [Fact]
    public void TheLinkCommandsHandTheirUrlsOnAndTheTrivialCommandsSucceed()
    {
        AddInHost host = new AddInHost();
        foreach (string command in new[] { "TwinmotionFeedbackAction", "TwinmotionStoreAction" })
        {
            Result result = Result.Failed;
            // Opening each command's link fails here; the Win32Exception is logged under the
            // update form's linkLabel tag, and the command still returns Succeeded.
            Assert.Contains("[NotifyUpdateForm linkLabel] System.ComponentModel.Win32Exception", Logged(() => result = host.Run("Melravan.TwinMotion.Revit." + command)));
            Assert.Equal(Result.Succeeded, result);
        }
        Assert.Equal(Result.Succeeded, host.Run("Melravan.TwinMotion.Revit.TwinmotionNoAction"));
    }
}
