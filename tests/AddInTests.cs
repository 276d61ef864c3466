using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Export;
using Melravan.TwinMotion.Revit;
using Xunit;

[Collection("Revit")]
public class AddInTests
{
    [Fact]
    public void StartingThroughTheManifestLoadsTheSettingsAndRegistersTheEventHandler()
    {
        AddInHost host = new AddInHost();
        Assert.NotNull(ExportSettingsStore.GetDefaultSettings());
        Assert.NotNull(ExportSettingsStore.GetCurrentSettings());
        Assert.NotNull(Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Twinmotion\RevitExporterv2"));

        Document document = host.Application.OpenDocumentFile(AddInHost.Sample("house.txt"));
        SynchSettingsForm.Document = document;
        EventManager.FlushDocumentHistory(document, true);
        host.Application.ApplyModelFile(document, AddInHost.Sample("house-changed.txt"));
        Assert.Equal(new[] { 303 }, EventManager.GetAddedElements(document));
        Assert.Equal(new[] { 302 }, EventManager.GetModifiedElements(document));
        Assert.Equal(new[] { 301 }, EventManager.GetDeletedElements(document));

        Assert.Equal(Result.Succeeded, host.Run("Melravan.TwinMotion.Revit.TwinmotionNoAction"));
        Assert.Equal(Result.Succeeded, host.AddIn.OnShutdown(host.Controlled));
        document.Close(false);
    }
}
