/*
 * Drives the exporter end to end without its dialog's button. Each test opens a model through
 * AddInHost, builds export settings, calls StartExport and reads the text file written at the .fbx
 * path. The helpers parse that file's format: node lines carry space-separated key=value fields,
 * and geometry and material lines are matched by their text. The tests cover the collapse modes,
 * the filtering of links, MEP and small objects, the result codes for a missing 3D view, an empty
 * view and a bad output folder, and texture lookup through the registry.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Export;
using Melravan.TwinMotion.Revit;
using Microsoft.Win32;
using Xunit;

[Collection("Revit")]
public class ExportTests
{
    // The sample model copied to a folder of its own, where the export is written.
    static string CopySample(out string folder)
    {
        // The whole sample folder is copied so linked files and textures stay beside house.txt,
        // and so the export and its textures folder are written outside the shared sample folder.
        folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        foreach (string file in Directory.GetFiles(Path.Combine(AddInHost.Folder, "sample")))
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        return Path.Combine(folder, "house.txt");
    }

    static ExportSettings Settings(ExportSettings.CollapseOption collapse, bool links, bool excludeMep, float minimalSize)
    {
        // Starts from the defaults and overrides the options the assertions rely on.
        // ExcludeSmallObjects is always on, so minimalSize alone decides which small elements are
        // dropped: 0.2 keeps the tables and the window, while 5 drops them.
        ExportSettings settings = ExportSettingsStore.GetDefaultSettings();
        settings.ExportContent = ExportSettings.ExportContentMode.All;
        settings.ExportTextures = ExportSettings.TextureExportMode.Standard;
        settings.CollapseMode = collapse;
        settings.ExportDetail = ExportSettings.DetailLevel.Medium;
        settings.SetIncludeLinkedFiles(links);
        settings.SetExcludeMEP(excludeMep);
        settings.ExcludeSmallObjects = true;
        settings.SetMinimalSize(minimalSize);
        settings.SetExportVegetation(true);
        return settings;
    }

    // Runs the export as the dialog's Export button does, and reads the written file.
    static string[] Export(ExportSettings.CollapseOption collapse, bool links, bool excludeMep, float minimalSize, out string folder, out ExportResult result)
    {
        // A new host for each export runs the add-in's startup again before every run.
        AddInHost host = new AddInHost();
        ExportSettings settings = Settings(collapse, links, excludeMep, minimalSize);
        Document document = host.Application.OpenDocumentFile(CopySample(out folder));
        ExportSettingsDialog dialog = new ExportSettingsDialog(new UIDocument(document));
        // Reading Handle creates the dialog's native window without showing it, so the exporter
        // receives a dialog that already has one.
        IntPtr handle = dialog.Handle;
        TwinmotionExporter exporter = new TwinmotionExporter(dialog, new UIDocument(document));
        string path = Path.Combine(folder, "house.fbx");
        result = exporter.StartExport(path, settings);
        document.Close(false);
        dialog.Dispose();
        // A missing output file gives an empty array instead of an exception, so a failed export
        // shows up as failed assertions on the lines.
        return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
    }

    /// <summary>
    /// Single needs exactly one node line with that quoted name, so a missing or duplicated element
    /// throws instead of matching the wrong node.
    /// </summary>
    static string Node(string[] lines, string name) { return lines.Single(l => l.StartsWith("node ") && l.Contains(" name=\"" + name + "\"")); }
    /// <summary>
    /// Substring skips the key and its '=': for the key geometry and the word geometry=3 it returns
    /// 3. Single throws if no word, or more than one word, starts with the key.
    /// </summary>
    static string Field(string line, string key) { return line.Split(' ').Single(w => w.StartsWith(key + "=")).Substring(key.Length + 1); }
    /// <summary>
    /// The word after "node" is the node's id, which parent= fields refer to.
    /// </summary>
    static string Id(string line) { return line.Split(' ')[1]; }
    /// <summary>
    /// Names are sorted, so the comparison does not depend on the order in which the exporter
    /// writes nodes; the quotes around each name are trimmed.
    /// </summary>
    static string[] MeshNames(string[] lines) { return lines.Where(l => l.StartsWith("node ") && l.Contains("object=mesh")).Select(l => Field(l, "name").Trim('"')).OrderBy(n => n).ToArray(); }

    [Fact]
    public void ExportWritesElementsCamerasLightLinkMaterialsTexturesAndSharedInstances()
    {
        string folder;
        ExportResult result;
        string[] lines = Export(ExportSettings.CollapseOption.Instances, true, false, 0.2f, out folder, out result);

        Assert.Equal(ExportResult.AllDone, result);
        foreach (string element in new[] { "Wall_South_300", "Wall_East_301", "Window_302", "Table_401", "Table_402" })
            Assert.Contains("geometry " + Field(Node(lines, element), "geometry") + " points=24 faces=12 uvs=24", lines);
        // The two tables share one geometry record, and the second table's node is marked with a
        // nonzero instance field.
        Assert.Equal(Field(Node(lines, "Table_401"), "geometry"), Field(Node(lines, "Table_402"), "geometry"));
        Assert.NotEqual("0", Field(Node(lines, "Table_402"), "instance"));
        // The {3D} view node has the value 1 in this custom field and the Garden node has 0; no
        // line mentions the template view.
        Assert.Contains("custom=1128353869:1", Node(lines, "{3D}"));
        Assert.Contains("custom=1128353869:0", Node(lines, "Garden"));
        Assert.DoesNotContain(lines, l => l.Contains("Template3D"));
        // In the tm layout checked by FrameworkTests, the last four values are the translation
        // column, so the lamp is placed at 10,7,9.
        Assert.EndsWith(",10,7,9,1", Field(Node(lines, "Ceiling_Lamp_500"), "tm"));
        // Elements from the linked garage file are parented under the node named after the link
        // file with a -1 suffix.
        Assert.Equal(Id(Node(lines, "garage.txt-1")), Field(Node(lines, "Garage_Slab_710"), "parent"));
        Assert.Contains(lines, l => l.StartsWith("material ") && l.Contains("name=\"Glass\" diffuse=120,180,220 transparency=0.6 map=\"\""));
        string brick = lines.Single(l => l.StartsWith("material ") && l.Contains("name=\"Brick\" diffuse=180,90,60 transparency=0 "));
        // The map path is written with doubled backslashes inside its quotes, and the texture
        // itself is copied into a textures folder beside the export.
        Assert.EndsWith("\\\\textures\\\\brick.png\"", Field(brick, "map"));
        Assert.True(File.Exists(folder + "\\textures\\brick.png"));
    }

    [Fact]
    public void EachCollapseModeGivesItsOwnGrouping()
    {
        string folder;
        ExportResult result;
        // AllByMaterial gives one mesh per material and AllByObject one per category.
        // AllPerParameter gives one mesh per element, named without its id, so Table appears
        // twice.
        Assert.Equal(new[] { "Brick", "Concrete", "Glass" }, MeshNames(Export(ExportSettings.CollapseOption.AllByMaterial, true, false, 0.2f, out folder, out result)));
        Assert.Equal(new[] { "Floors", "Furniture", "Walls", "Windows" }, MeshNames(Export(ExportSettings.CollapseOption.AllByObject, true, false, 0.2f, out folder, out result)));
        string[] lines = Export(ExportSettings.CollapseOption.AllPerParameter, true, false, 0.2f, out folder, out result);
        Assert.Equal(new[] { "Garage_Slab", "Table", "Table", "Wall_East", "Wall_South", "Window" }, MeshNames(lines));
        // In AllPerParameter mode, element meshes hang under their category's node.
        Assert.Equal(Id(Node(lines, "Walls")), Field(Node(lines, "Wall_East"), "parent"));
    }

    [Fact]
    public void LinksExcludedCategoriesAndSmallObjectsAreLeftOut()
    {
        string folder;
        ExportResult result;
        // With links off and MEP excluded, the linked slab and the lamp disappear, while the
        // window stays in at the 0.2 size limit.
        string[] lines = Export(ExportSettings.CollapseOption.Instances, false, true, 0.2f, out folder, out result);
        Assert.DoesNotContain(lines, l => l.Contains("Garage_Slab"));
        Assert.DoesNotContain(lines, l => l.Contains("Ceiling_Lamp"));
        Assert.Contains(lines, l => l.Contains("Window_302"));

        // Raising the size limit to 5 drops the window and both tables but keeps the wall.
        lines = Export(ExportSettings.CollapseOption.Instances, true, false, 5f, out folder, out result);
        Assert.Contains(lines, l => l.Contains("Wall_South_300"));
        Assert.DoesNotContain(lines, l => l.Contains("Window_302") || l.Contains("Table_40"));
    }

    [Fact]
    public void WithoutA3DViewExportCancelsAnEmptyViewExportsNothingAndAFailedExportIsAnError()
    {
        AddInHost host = new AddInHost();
        Document document = host.Application.OpenDocumentFile(AddInHost.Model("element id=1 name=Wall category=-2000011 categoryname=Walls", "box min=0,0,0 max=10,1,3"));
        Result result = Result.Failed;
        // The model has an element but no view, so the command shows a single "No 3D view" dialog,
        // which CloseDialogs dismisses, and then returns Cancelled.
        Assert.Equal(new[] { "No 3D view" }, AddInHost.CloseDialogs(() => result = host.Run("Melravan.TwinMotion.Revit.TwinmotionExporter")));
        Assert.Equal(Result.Cancelled, result);
        document.Close(false);

        document = host.Application.OpenDocumentFile(AddInHost.Model("view id=1 name={3D} eye=10,10,10 forward=-1,-1,-1 up=0,0,1 active"));
        ExportSettingsDialog dialog = new ExportSettingsDialog(new UIDocument(document));
        IntPtr handle = dialog.Handle;
        string path = Path.Combine(Path.GetDirectoryName(document.PathName), "empty.fbx");
        ExportSettings settings = Settings(ExportSettings.CollapseOption.Instances, true, true, 0.2f);
        // A model with a view but no elements gives NothingDone and writes no file.
        Assert.Equal(ExportResult.NothingDone, new TwinmotionExporter(dialog, new UIDocument(document)).StartExport(path, settings));
        Assert.False(File.Exists(path));
        settings.ExportTextures = ExportSettings.TextureExportMode.None;
        // With textures turned off, an output path inside a folder that does not exist gives
        // ErrorReturned.
        Assert.Equal(ExportResult.ErrorReturned, new TwinmotionExporter(dialog, new UIDocument(document)).StartExport(Path.Combine(Path.GetDirectoryName(document.PathName), "missing", "empty.fbx"), settings));
        document.Close(false);
    }

    [Fact]
    public void ATextureIsFoundInTheTextureLibraryWithoutAnAssetLibrary()
    {
        // The library folder is joined with '\', which Mono keeps as part of a name.
        string library = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        // No directory is created for library; the texture is written under the joined name that
        // the existing comment describes.
        File.Copy(AddInHost.Sample("brick.png"), library + "\\stone.png");
        // The key is named after the random folder, so each run registers a new library, and it is
        // written to the 32-bit view under Wow6432Node.
        string key = @"SOFTWARE\Wow6432Node\Autodesk\ADSKTextureLibrary\" + Path.GetFileName(library);
        RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        // LibraryPaths points to a library.xml that is never written, so the texture must be found
        // from the folder part of that path alone.
        machine.CreateSubKey(key).SetValue("LibraryPaths", Path.Combine(library, "library.xml"));
        try
        {
            AddInHost host = new AddInHost();
            Document document = host.Application.OpenDocumentFile(AddInHost.Model("material id=10 name=Stone color=128,128,128 transparency=0 texture=stone.png",
                "view id=1 name={3D} eye=10,10,10 forward=-1,-1,-1 up=0,0,1 active", "element id=1 name=Wall category=-2000011 categoryname=Walls", "box min=0,0,0 max=10,1,3 material=10"));
            ExportSettingsDialog dialog = new ExportSettingsDialog(new UIDocument(document));
            IntPtr handle = dialog.Handle;
            string path = Path.Combine(Path.GetDirectoryName(document.PathName), "stone.fbx");
            Assert.Equal(ExportResult.AllDone, new TwinmotionExporter(dialog, new UIDocument(document)).StartExport(path, Settings(ExportSettings.CollapseOption.Instances, true, true, 0.2f)));
            Assert.EndsWith("\\\\stone.png\"", Field(File.ReadAllLines(path).Single(l => l.StartsWith("material ") && l.Contains("name=\"Stone\"")), "map"));
            document.Close(false);
            dialog.Dispose();
        }
        finally
        {
            // The machine-wide key and the texture are removed in finally, so they do not carry
            // into later runs when an assertion fails.
            machine.DeleteSubKeyTree(key);
            File.Delete(library + "\\stone.png");
        }
    }
}
