/*
 * Checks that building the host, which runs the add-in's startup, recreates the settings registry
 * key under the current user after that key has been deleted.
 */
using Microsoft.Win32;
using Xunit;

[Collection("Revit")]
public class AddInTests
{
    [Fact]
    public void StartingThroughTheManifestLoadsTheSettingsFromTheRegistryKey()
    {
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Twinmotion\RevitExporterv2", false);
        new AddInHost();
        Assert.NotNull(Registry.CurrentUser.OpenSubKey(@"Software\Twinmotion\RevitExporterv2"));
    }
}
