/*
 * Tests the settings forms against the registry key under the current user. The tests cover the
 * settings command saving defaults, the form's size conversions and enabling rules, the export
 * dialog reloading saved defaults, and the change history kept for the document chosen in
 * SynchSettingsForm.Document. Find locates a control by name anywhere in a form's control tree,
 * and ClearRegistry deletes the key so a test starts from factory values.
 */
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Export;
using Melravan.TwinMotion.Revit;
using Microsoft.Win32;
using Xunit;

[Collection("Revit")]
public class SettingsTests
{
    /// <summary>
    /// Single throws when no control, or more than one, has that name, so a renamed control makes
    /// the test fail.
    /// </summary>
    static T Find<T>(Form form, string name) where T : Control { return (T)form.Controls.Find(name, true).Single(); }

    /// <summary>
    /// The false argument means a missing key is not treated as an error.
    /// </summary>
    static void ClearRegistry() { Registry.CurrentUser.DeleteSubKeyTree(@"Software\Twinmotion\RevitExporterv2", false); }

    [Fact]
    public void TheSettingsCommandSavesTheEditedSynchSettingsAsDefaults()
    {
        ClearRegistry();
        AddInHost host = new AddInHost();
        Document document = host.Application.OpenDocumentFile(AddInHost.Sample("house.txt"));
        Result result = Result.Failed;
        // The command's form is modal, so the edits are made in CloseDialogs' callback before the
        // form is closed; clicking SaveAsDefaults stores them.
        AddInHost.CloseDialogs(() => result = host.Run("Melravan.TwinMotion.Revit.TwinmotionSettings"), form =>
        {
            Find<CheckBox>(form, "OptimisecheckBox").Checked = false;
            Find<CheckBox>(form, "ExcludeSmallObjects").Checked = true;
            Find<TextBox>(form, "MinimalSizeMeter").Text = "0.5";
            // Index 2 of CollapseMode corresponds to AllPerParameter, as the assertion after the
            // run shows.
            Find<ComboBox>(form, "CollapseMode").SelectedIndex = 2;
            Find<CheckBox>(form, "ExportBimcheckBox").Checked = true;
            Find<TextBox>(form, "porttextBox").Text = "5123";
            Find<Button>(form, "SaveAsDefaultsbutton").PerformClick();
        });
        Assert.Equal(Result.Succeeded, result);

        // The stored values are read back through LoadSettings and GetCurrentSettings before being
        // checked.
        ExportSettingsStore.LoadSettings();
        ExportSettings saved = ExportSettingsStore.GetCurrentSettings();
        // Unchecking the optimise box leaves the detail level at something other than Optimized.
        Assert.NotEqual(ExportSettings.DetailLevel.Optimized, saved.ExportDetail);
        Assert.True(saved.ExcludeSmallObjects);
        Assert.Equal(0.5f, saved.GetMinimalSize());
        Assert.Equal(ExportSettings.CollapseOption.AllPerParameter, saved.CollapseMode);
        Assert.True(saved.GetBimInfo());
        Assert.Equal(5123, saved.GetSynchPort());
        document.Close(false);
    }

    [Fact]
    public void TheFormConvertsSizesEnablesItsBoxesKeepsAValidPortAndResetsToFactory()
    {
        ClearRegistry();
        AddInHost host = new AddInHost();
        Document document = host.Application.OpenDocumentFile(AddInHost.Sample("house.txt"));
        SynchSettingsForm form = new SynchSettingsForm(document);
        form.Show();
        // After the registry is cleared, the collapse box starts at index 0, and the size boxes
        // stay disabled until ExcludeSmallObjects is checked.
        Assert.Equal(0, Find<ComboBox>(form, "CollapseMode").SelectedIndex);
        Assert.False(Find<TextBox>(form, "MinimalSizeMeter").Enabled);
        Find<CheckBox>(form, "ExcludeSmallObjects").Checked = true;
        Assert.True(Find<TextBox>(form, "MinimalSizeInch").Enabled);
        Find<TextBox>(form, "MinimalSizeMeter").Text = "1";
        // Sizes convert both ways at 39.3701 inches per meter, shown to four decimals: 1 m gives
        // 39.3701 in, and 10 in gives 0.2540 m.
        Assert.Equal("39.3701", Find<TextBox>(form, "MinimalSizeInch").Text);
        Find<TextBox>(form, "MinimalSizeInch").Text = "10";
        Assert.Equal("0.2540", Find<TextBox>(form, "MinimalSizeMeter").Text);

        // The BIM box is enabled for collapse index 2 and disabled for indexes 0 and 3.
        Assert.False(Find<CheckBox>(form, "ExportBimcheckBox").Enabled);
        Find<ComboBox>(form, "CollapseMode").SelectedIndex = 2;
        Assert.True(Find<CheckBox>(form, "ExportBimcheckBox").Enabled);
        Find<ComboBox>(form, "CollapseMode").SelectedIndex = 3;
        Assert.False(Find<CheckBox>(form, "ExportBimcheckBox").Enabled);

        Find<TextBox>(form, "porttextBox").Text = "4800";
        Find<Button>(form, "SaveAsDefaultsbutton").PerformClick();
        // An invalid port is not stored, so after the second click the registry still holds 4800.
        Find<TextBox>(form, "porttextBox").Text = "not a port";
        Find<Button>(form, "SaveAsDefaultsbutton").PerformClick();
        Assert.Equal(4800, (int)Registry.CurrentUser.OpenSubKey(@"Software\Twinmotion\RevitExporterv2").GetValue("SynchPort"));

        Find<Button>(form, "ResetToFactorybutton").PerformClick();
        // Reset to factory selects index 3, clears ExcludeSmallObjects and shows port -1 only on
        // the form; after the form closes, the registry still holds 4800.
        Assert.Equal(3, Find<ComboBox>(form, "CollapseMode").SelectedIndex);
        Assert.False(Find<CheckBox>(form, "ExcludeSmallObjects").Checked);
        Assert.Equal("-1", Find<TextBox>(form, "porttextBox").Text);
        form.Close();
        Assert.Equal(4800, (int)Registry.CurrentUser.OpenSubKey(@"Software\Twinmotion\RevitExporterv2").GetValue("SynchPort"));
        document.Close(false);
    }

    [Fact]
    public void TheExportDialogChoicesComeBackOnTheNextStart()
    {
        ClearRegistry();
        AddInHost host = new AddInHost();
        // The object returned by GetDefaultSettings is edited and then stored by
        // SaveDefaultSettings, and the new host's dialog picks those values up.
        ExportSettings defaults = ExportSettingsStore.GetDefaultSettings();
        defaults.CollapseMode = ExportSettings.CollapseOption.AllByObject;
        defaults.ExportTextures = ExportSettings.TextureExportMode.AbsolutePath;
        defaults.ExportDetail = ExportSettings.DetailLevel.High;
        defaults.SetIncludeLinkedFiles(false);
        defaults.SetExcludeMEP(false);
        defaults.SetMinimalSize(0.3f);
        ExportSettingsStore.SaveDefaultSettings();

        host = new AddInHost();
        Document document = host.Application.OpenDocumentFile(AddInHost.Sample("house.txt"));
        ExportSettingsDialog dialog = new ExportSettingsDialog(new UIDocument(document));
        // Each combo index matches the saved choice: AllByObject at 1, AbsolutePath at 2 and High
        // at 2.
        Assert.Equal(1, Find<ComboBox>(dialog, "CollapseMode").SelectedIndex);
        Assert.Equal(2, Find<ComboBox>(dialog, "ExportTextures").SelectedIndex);
        Assert.Equal(2, Find<ComboBox>(dialog, "ExportDetail").SelectedIndex);
        Assert.False(Find<CheckBox>(dialog, "IncludeLinkedFiles").Checked);
        Assert.False(Find<CheckBox>(dialog, "ExcludeMEPcheckBox").Checked);
        // The saved minimum size of 0.3 is kept in the defaults, while the current settings still
        // hold 0.05.
        Assert.Equal(new[] { 0.3f, 0.05f }, new[] { ExportSettingsStore.GetDefaultSettings().GetMinimalSize(), ExportSettingsStore.GetCurrentSettings().GetMinimalSize() });
        // Item 3 of the collapse box, the one reset to factory selects, is the mode that keeps the
        // hierarchy.
        Assert.Equal("Keep the hierarchy", Find<ComboBox>(dialog, "CollapseMode").Items[3]);
        dialog.Dispose();
        document.Close(false);
    }

    [Fact]
    public void TheHistoryLabelAndDetailedHistoryListTheChangesOfTheSynchDocument()
    {
        AddInHost host = new AddInHost();
        Document document = host.Application.OpenDocumentFile(AddInHost.Sample("house.txt"));
        // SynchSettingsForm.Document chooses which document's changes are recorded; loading the
        // changed sample then gives one addition, one modification and one deletion.
        SynchSettingsForm.Document = document;
        host.Application.ApplyModelFile(document, AddInHost.Sample("house-changed.txt"));
        SynchSettingsForm form = new SynchSettingsForm(document);
        Assert.Equal("Added: 1     Modified: 1     Deleted: 1", Find<Label>(form, "historylabel").Text);
        DetailedHistoryForm history = new DetailedHistoryForm(document);
        Assert.StartsWith("Wall_North [ElmtID=303  /  GUID=1301911961600] : Walls", Find<TextBox>(history, "AddedtextBox").Text);
        // A deleted element's name can no longer be read, so it is listed as "#missing??" with its
        // element id.
        Assert.StartsWith("#missing?? [ElmtID=301", Find<TextBox>(history, "DeletedtextBox").Text);
        form.Close();
        document.Close(false);
        // Closing the document clears its recorded history.
        Assert.Equal(0, EventManager.GetDocumentHistoryCount(document));
    }
}
