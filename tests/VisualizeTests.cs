/*
 * Runs the visualize command, which writes each synchronisation as a numbered record file in the
 * folder named by an environment variable, and checks those records: the first is a full send, and
 * later ones hold only the changes. Record reads synch-N.txt, and Names takes the name field of
 * each node line. The tests also cover a host element placed after a link, selection-only sends,
 * the unavailable case and the per-document change history kept by EventManager.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Export;
using Melravan.TwinMotion.Revit;
using Xunit;

[Collection("Revit")]
public class VisualizeTests
{
    /// <summary>
    /// Record numbers start at 1 for the first run in a folder.
    /// </summary>
    static string[] Record(string folder, int synch) { return File.ReadAllLines(Path.Combine(folder, "synch-" + synch + ".txt")); }
    /// <summary>
    /// The name field is taken as the third space-separated word, the one after "node" and the node
    /// id.
    /// </summary>
    static string[] Names(string[] lines) { return lines.Where(l => l.StartsWith("node ")).Select(l => l.Split(' ')[2]).ToArray(); }

    [Fact]
    public void VisualizeSendsTheWholeViewThenWhatChangedOnTheSettingsPortAndGivesTheCultureBack()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        // A fresh folder keeps this test's records apart. The variable is cleared in finally,
        // because without it the command reports that it is unavailable, as a later test expects.
        Environment.SetEnvironmentVariable("TWINMOTION_STANDIN_DIR", folder);
        try
        {
            AddInHost host = new AddInHost();
            // The settings are changed on the current settings object in memory, which the command
            // then runs with.
            ExportSettings settings = ExportSettingsStore.GetCurrentSettings();
            settings.SetSynchPort(5123);
            settings.CollapseMode = ExportSettings.CollapseOption.AllPerParameter;
            settings.ExcludeSmallObjects = false;
            settings.SetBimInfo(true);
            Document document = host.Application.OpenDocumentFile(AddInHost.Sample("house.txt"));
            CultureInfo culture = CultureInfo.CurrentCulture;
            // fr-FR uses ',' as its decimal separator, and the check after the run shows that the
            // command hands back the culture it found.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            Assert.Equal(Result.Succeeded, host.Run("Melravan.TwinMotion.Revit.TwinmotionVisualize"));
            string separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            CultureInfo.CurrentCulture = culture;
            Assert.Equal(",", separator);
            // The changed sample adds, modifies and deletes one element each, so the second run
            // sends an incremental record.
            host.Application.ApplyModelFile(document, AddInHost.Sample("house-changed.txt"));
            settings.SetBimInfo(false);
            Assert.Equal(Result.Succeeded, host.Run("Melravan.TwinMotion.Revit.TwinmotionVisualize"));

            string[] full = Record(folder, 1);
            // The first record line is the port, the third the incremental flag and the fourth the
            // deleted ids, which are empty in a full send; the second line is not checked.
            Assert.Equal(new[] { "port=5123", "incremental=False", "deleted=" }, new[] { full[0], full[2], full[3] });
            Assert.Subset(Names(full).ToHashSet(), new[] { "name=\"Wall_South_300\"", "name=\"Wall_East_301\"", "name=\"Window_302\"", "name=\"Table_401\"", "name=\"Garage_Slab_710\"", "name=\"{3D}\"", "name=\"Garden\"" }.ToHashSet());
            // All five elements give 12-face geometry, the same box layout seen in the export
            // tests.
            Assert.Equal(5, full.Count(l => l.StartsWith("geometry ") && l.Contains(" faces=12 ")));
            // With BIM info on, parameters are written as group=name|value pairs, and an element
            // with none gets an empty parameters field.
            Assert.Equal(new[] { "Identity Data=Comments|Load bearing", "Identity Data=Cost|420.5", "" }, new[] { "Wall_South_300", "Window_302", "Wall_East_301" }.Select(n => Regex.Match(full.Single(l => l.Contains("name=\"" + n + "\"")), " parameters=\"(.*)\"$").Groups[1].Value));

            string[] changed = Record(folder, 2);
            Assert.Equal(new[] { "port=5123", "incremental=True", "deleted=1293322027008" }, new[] { changed[0], changed[2], changed[3] });
            // Among the names that end in an id, the incremental record holds only the modified
            // window and the new wall, in that order; with BIM info off, no parameters are
            // written.
            Assert.Equal(new[] { "name=\"Window_Wide_302\"", "name=\"Wall_North_303\"" }, Names(changed).Where(n => Regex.IsMatch(n, "_[0-9]+\"$")));
            Assert.DoesNotContain(changed, l => l.Contains(" parameters="));
            // A successful send leaves the document with no history entries.
            Assert.Equal(0, EventManager.GetDocumentHistoryCount(document));
            document.Close(false);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TWINMOTION_STANDIN_DIR", null);
        }
    }

    [Fact]
    public void AHostElementAfterALinkKeepsItsOwnNodeAndTheSelectionEndsWithEachSelectedElement()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Environment.SetEnvironmentVariable("TWINMOTION_STANDIN_DIR", folder);
        try
        {
            AddInHost host = new AddInHost();
            ExportSettings settings = ExportSettingsStore.GetCurrentSettings();
            settings.ExcludeSmallObjects = false;
            Document document = host.Application.OpenDocumentFile(AddInHost.Model("view id=1 name={3D} eye=40,-40,30 forward=-0.6,0.6,-0.5 up=0,0,1 active",
                "link id=600 file=" + AddInHost.Sample("garage.txt") + " origin=30,0,0", "element id=710 name=Shed category=-2000011 categoryname=Walls", "box min=40,0,0 max=42,2,3"));
            Assert.Equal(Result.Succeeded, host.Run("Melravan.TwinMotion.Revit.TwinmotionVisualize"));
            string[] lines = Record(folder, 1);
            Assert.Contains(lines, l => l.Contains("name=\"Shed_710\""));
            // Inside the link, the Floors group is parented to the node named garage.txt-1.
            Assert.Contains(lines, l => l.Contains("name=\"Floors\"") && l.Contains(" parent=" + lines.Single(n => n.Contains("name=\"garage.txt-1\"")).Split(' ')[1] + " "));
            document.Close(false);

            document = host.Application.OpenDocumentFile(AddInHost.Sample("house.txt"));
            // ExportContent is set back to All right after the run, so later runs send everything
            // again.
            settings.ExportContent = ExportSettings.ExportContentMode.Selection;
            Assert.Equal(Result.Succeeded, host.Run("Melravan.TwinMotion.Revit.TwinmotionVisualize"));
            settings.ExportContent = ExportSettings.ExportContentMode.All;
            // The cache is queried by handles built from the element kind, the element id and 0;
            // after the selection send it holds 300 but not 301.
            Assert.Equal(new[] { true, false }, new[] { 300, 301 }.Select(id => Application.DocumentCache.GetInstance().ContainsElementId(document, ObjectHandles.GuidFactory.GetInstance().BuildHandle(ObjectHandles.GuidFactory.GuidKind.Element, id, 0))));
            document.Close(false);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TWINMOTION_STANDIN_DIR", null);
        }
    }

    [Fact]
    public void WithoutTwinmotionVisualizeSaysItIsNotAvailableAndSendsNothing()
    {
        AddInHost host = new AddInHost();
        Document document = host.Application.OpenDocumentFile(AddInHost.Sample("house.txt"));
        Result result = Result.Succeeded;
        // Without the environment variable, the command shows exactly one dialog, returns Failed
        // and records no history.
        Assert.Equal(new[] { "Twinmotion Direct Link" }, AddInHost.CloseDialogs(() => result = host.Run("Melravan.TwinMotion.Revit.TwinmotionVisualize")));
        Assert.Equal(Result.Failed, result);
        Assert.False(EventManager.DocumentHasHistory(document));
        document.Close(false);
    }

    [Fact]
    public void TheHistoryRecordsChangesOfTheSynchDocumentOnlyAndIsFlushedOnOpenAndClose()
    {
        AddInHost host = new AddInHost();
        Document document = host.Application.OpenDocumentFile(AddInHost.Sample("house.txt"));
        Document other = host.Application.OpenDocumentFile(AddInHost.Sample("garage.txt"));
        SynchSettingsForm.Document = document;
        // Changes to a document other than the synch document are not recorded.
        host.Application.ApplyModelFile(other, AddInHost.Sample("house.txt"));
        Assert.False(EventManager.DocumentHasHistory(other));

        host.Application.ApplyModelFile(document, AddInHost.Sample("house-changed.txt"));
        host.Application.ApplyModelFile(document, AddInHost.Sample("house.txt"));
        // After going to the changed model and back, 301 is listed as added, 302 as modified and
        // 303 as deleted.
        Assert.Equal(new[] { 301 }, EventManager.GetAddedElements(document));
        Assert.Equal(new[] { 302 }, EventManager.GetModifiedElements(document));
        Assert.Equal(new[] { 303 }, EventManager.GetDeletedElements(document));
        EventManager.MarkElementAsDeleted(document, 302);
        // MarkElementAsDeleted appends to the deleted list, so 302 comes after 303, and
        // LoadTrackedElements returns the added ids.
        Assert.Equal(new[] { 303, 302 }, EventManager.GetDeletedElements(document));
        Assert.Equal(new[] { 301 }, EventManager.LoadTrackedElements(document));

        // Opening another document clears the synch document's history.
        host.Application.OpenDocumentFile(AddInHost.Sample("house.txt"));
        Assert.False(EventManager.DocumentHasHistory(document));
        SynchSettingsForm.Document = host.Application.OpenDocumentFile(AddInHost.Sample("house.txt"));
        host.Application.ApplyModelFile(SynchSettingsForm.Document, AddInHost.Sample("house-changed.txt"));
        // The new synch document gets three entries from the changed sample: one added, one
        // modified and one deleted element.
        Assert.Equal(3, EventManager.GetDocumentHistoryCount(SynchSettingsForm.Document));
        SynchSettingsForm.Document.Close(false);
        // Closing the synch document clears its history, and the first document still has none.
        Assert.False(EventManager.DocumentHasHistory(document));
    }
}
