/*
 * Collects texture search folders, finds and copies material textures, filters elements and
 * formats Revit data as text for an export. LoadLibraryPathsFromRegistry fills the shared list of
 * search folders. ExtractTexture walks a material's appearance asset, through
 * FindDiffuseTextureAsset and ReadTextureProperties, to pick a bitmap name, scale, offset and
 * diffuse colour. FindTexturePath then resolves that name against the folders, and ExtractTexture
 * copies the file into the output directory. FillExcludedCategories must run before
 * ShouldExcludeElement, since both use the same static set of category ids. The other helpers turn
 * parameters, asset properties and the project location into strings, and pick a 3D view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;
using DalnoRo.Framework.MathLib;
using Microsoft.Win32;
using Melravan.TwinMotion.Revit;

namespace RevitMaterialExport
{
    /// <summary>
    /// Material export methods.
    /// </summary>
    internal class MaterialLibraryHelper
    {
        /// <summary>
        /// Search folders for texture files, in priority order. FindTexturePath returns the first
        /// folder that holds the file, so the order items are added in matters.
        /// </summary>
        private static ICollection<string> libraryPaths = new List<string>();
        /// <summary>
        /// Maps a material id to a bitmap file name. The id is the thumbnail file name with dots
        /// replaced by underscores, for example "stone.png" becomes "stone_png". Both texture
        /// readers look a material up here.
        /// </summary>
        private static Dictionary<string, string> materialTextures = new Dictionary<string, string>();
        /// <summary>
        /// Per-material horizontal scale values, keyed like materialTextures. They are only read
        /// when the same id is also present in materialTextures.
        /// </summary>
        private static Dictionary<string, float> materialScalesX = new Dictionary<string, float>();
        /// <summary>
        /// Per-material vertical scale values, keyed and used like materialScalesX.
        /// </summary>
        private static Dictionary<string, float> materialScalesY = new Dictionary<string, float>();
        /// <summary>
        /// Integer category ids that ShouldExcludeElement rejects. FillExcludedCategories rebuilds
        /// the set, and until it runs the set is empty, so no element is rejected by category.
        /// </summary>
        private static HashSet<int> excludedCategoryIds = new HashSet<int>();


        /// <summary>
        /// Fills library lists.
        /// </summary>
        internal static void LoadLibraryPathsFromRegistry(string libraryPath)
        {
            // Reads the 32-bit view of HKLM, so the Wow6432Node paths below resolve the same way
            // on 64-bit Windows.
            var registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            string[] subKeyNames;
            // The list is replaced on each call rather than appended to, and the caller's path
            // always comes first, so it is searched before any registry folder.
            libraryPaths = new List<string>();
            libraryPaths.Add(libraryPath);
            registryKey = registryKey.OpenSubKey(@"SOFTWARE\Wow6432Node\Autodesk\ADSKAssetLibrary");
            // When the asset library key is missing, the empty array skips the loop, so no null
            // key is dereferenced.
            subKeyNames = registryKey != null ? registryKey.GetSubKeyNames() : new string[0];
            for (int i = 0; i < subKeyNames.Length; i++)
            {
                var registryKey2 = registryKey.OpenSubKey(subKeyNames[i]);
                var registryValue = (string)registryKey2.GetValue("LibraryPaths");
                if (registryValue != null)
                {
                    // Takes the folder holding the registered path and appends the base texture
                    // folder name. A registered path "D:\Lib\assets.adsklib" becomes
                    // "D:\Lib\assetlibrary_base.fbm".
                    var combine = Path.GetDirectoryName(registryValue) + "\\assetlibrary_base.fbm";
                    // Skips folders already listed, so several registry entries that point at the
                    // same library add one search folder.
                    if (!libraryPaths.Contains(combine))
                    {
                        libraryPaths.Add(combine);
                    }
                }
                registryKey2.Close();
            }
            if (registryKey != null)
            {
                registryKey.Close();
            }
            registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            registryKey = registryKey.OpenSubKey(@"SOFTWARE\Wow6432Node\Autodesk\ADSKTextureLibrary");
            // Texture libraries are optional. With no key, the list keeps only the caller's path
            // and any asset library folders.
            if (registryKey != null)
            {
                subKeyNames = registryKey.GetSubKeyNames();
                // Loops on SubKeyCount, which matches the length of the name array read just
                // above.
                for (int i = 0; i < registryKey.SubKeyCount; i++)
                {
                    var registryKey2 = registryKey.OpenSubKey(subKeyNames[i]);
                    var registryValue = (string)registryKey2.GetValue("LibraryPaths");
                    if (registryValue != null)
                    {
                        var directoryName = Path.GetDirectoryName(registryValue);
                        // The duplicate check looks only at the folder itself. Its "\1\Mats"
                        // subfolder is added alongside it, only the first time that folder
                        // appears.
                        if (!libraryPaths.Contains(directoryName))
                        {
                            libraryPaths.Add(directoryName);
                            libraryPaths.Add(directoryName + "\\1\\Mats");
                        }
                    }
                    registryKey2.Close();
                }
                registryKey.Close();
            }
        }

        /// <summary>
        /// Get full path asset file, search in library list.
        /// </summary>
        internal static string FindTexturePath(string assetFileName)
        {
            // Forward slashes become backslashes, so "Mats/wood.jpg" is tested as "Mats\wood.jpg".
            // This runs outside the try, so a null name throws here and is not caught.
            assetFileName = assetFileName.Replace("/", "\\");
            try
            {
                // The name is tried on its own first, which covers absolute paths and paths
                // relative to the working directory, before any library folder.
                if (File.Exists(assetFileName))
                {
                    return assetFileName;
                }
                // For a relative name, each search folder is tried in list order, and the first
                // one holding the file wins.
                foreach (var current in libraryPaths)
                {
                    if (File.Exists(current + "\\" + assetFileName))
                    {
                        return current + "\\" + assetFileName;
                    }
                }
            }
            catch (System.Exception)
            {
            }
            // An empty string means the file was not found, or a file-system check threw. Callers
            // treat empty as "no texture".
            return string.Empty;
        }

        /// <summary>
        /// Find asset asset diffuse.
        /// </summary>
        private static Asset FindDiffuseTextureAsset(AssetProperty property)
        {
            // For a reference property, the property itself is treated as an asset. If it is a
            // texture asset it is the answer; otherwise its children are searched depth first. Any
            // exception, such as a failed cast, falls through to the connected-property search
            // below.
            if (property.Type == AssetPropertyType.Reference)
            {
                try
                {
                    var asset = property as Asset;
                    if (IsTextureAsset(asset))
                    {
                        return asset;
                    }
                    for (int i = 0; i < asset.Size; i++)
                    {
                        var result = FindDiffuseTextureAsset(asset.Get(i));
                        if (result != null)
                        {
                            return result;
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            }
            // Branches whose names mention bump, pattern or "_map" are not searched further, so a
            // bump or pattern bitmap is never returned in place of the diffuse one.
            if ((property.Name.IndexOf("bump", StringComparison.OrdinalIgnoreCase) >= 0
                 || property.Name.IndexOf("pattern", StringComparison.OrdinalIgnoreCase) >= 0
                 || property.Name.IndexOf("_map", StringComparison.OrdinalIgnoreCase) >= 0)
                && property.Name != "generic_diffuse")
            {
                return null;
            }
            // Connected properties are searched in index order, and the first texture asset found
            // stops the search.
            for (int i = 0; i < property.NumberOfConnectedProperties; i++)
            {
                var result = FindDiffuseTextureAsset(property.GetConnectedProperty(i));
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        
        private static bool IsTextureAsset(Asset asset)
        {
            // Starts at -1 because the loop adds one before each search. After a match at index k,
            // the next search begins at k+1, so every "assettype" property is checked in turn and
            // the loop ends once none is left.
            var i = -1;
            while (true)
            {
                i++;
                var assetTypeProp = FindPropertyFrom(asset, "assettype", ref i);
                if (assetTypeProp == null)
                {
                    // With no "assettype" property saying "texture", the asset still counts as a
                    // texture if it holds a "unifiedbitmap_Bitmap" property.
                    return FindProperty(asset, "unifiedbitmap_Bitmap") != null;
                }
                if ((assetTypeProp as AssetPropertyString).Value == "texture")
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name. It returns the first match, or null when
        /// none exists.
        /// </summary>
        private static AssetProperty FindProperty(Asset asset, string name)
        {
            AssetProperty thumb = null;
            for (var i = 0; i < asset.Size; i++)
            {
                var prop = asset.Get(i);
                if (prop.Name == name)
                {
                    thumb = prop;
                    break;
                }
            }
            return thumb;
        }

        /// <summary>
        /// Searches from the index in counter onward and, on a hit, writes the match's index back
        /// into counter. The caller can then resume just past it.
        /// </summary>
        private static AssetProperty FindPropertyFrom(Asset root, string name, ref int counter)
        {
            for (int i = counter; i < root.Size; i++)
            {
                var prop = root.Get(i);
                if (prop.Name == name)
                {
                    counter = i;
                    return prop;
                }
            }
            return null;
        }

        /// <summary>
        /// Search texture asset and real world scale parameter.
        /// </summary>
        internal static string ExtractTexture(Asset asset, string directory, ref Color3 color, out float scaleX, out float scaleY,
                                         out float offsetX, out float offsetY)
        {
            // The defaults returned when nothing is found are scale 1 and offset 0, and color is
            // left unchanged.
            var bitmap = string.Empty;
            var texturePath = string.Empty;
            scaleX = 1;
            scaleY = 1;
            offsetX = 0;
            offsetY = 0;

            try
            {
                // "unifiedbitmap_Bitmap"
                if (bitmap == string.Empty)
                {
                    // A bitmap value may list several files joined by '|'. Only the first is used,
                    // so "a.jpg|b.jpg" gives "a.jpg".
                    var assetPropString = asset.FindByName("unifiedbitmap_Bitmap") as AssetPropertyString;
                    if (assetPropString != null)
                    {
                        var bitmaps = assetPropString.Value.Split(new [] { '|' });
                        if (bitmaps != null && bitmaps.Length > 0)
                            bitmap = bitmaps[0];
                        else
                            bitmap = assetPropString.Value;
                    }

                    var displayUnitType = asset.FindByName("texture_RealWorldScaleX") as AssetPropertyDistance;
                    if (displayUnitType == null)
                    {
                        displayUnitType = asset.FindByName("unifiedbitmap_RealWorldScaleX") as AssetPropertyDistance;
                    }
                    if (displayUnitType != null)
                    {
                        // Real-world scale is turned into a repeat factor by taking the reciprocal
                        // of the size in internal units. A size that converts to 2 gives scaleX =
                        // 0.5. A texture_ property is preferred over its unifiedbitmap_
                        // counterpart.
                        scaleX = (float)(1.0 / UnitUtils.ConvertToInternalUnits(displayUnitType.Value, displayUnitType.DisplayUnitType));
                    }

                    displayUnitType = asset.FindByName("texture_RealWorldScaleY") as AssetPropertyDistance;
                    if (displayUnitType == null)
                    {
                        displayUnitType = asset.FindByName("unifiedbitmap_RealWorldScaleY") as AssetPropertyDistance;
                    }
                    if (displayUnitType != null)
                    {
                        scaleY = (float)(1.0 / UnitUtils.ConvertToInternalUnits(displayUnitType.Value, displayUnitType.DisplayUnitType));
                    }


                    // Each top-level property is checked for connected assets, a diffuse colour,
                    // image-like strings and references. A later match overwrites the bitmap and
                    // scale set by an earlier one.
                    for (var i = 0; i < asset.Size; i++)
                    {
                        var prop = asset.Get(i);
                        var cps = prop.GetAllConnectedProperties();
                        if (cps != null && cps.Count > 0)
                        {
                            foreach (var cp in cps)
                            {
                                if (cp is Asset)
                                {
                                    var connectedAsset = cp as Asset;
                                    // When a connected asset nests a diffuse texture asset, that
                                    // inner asset is read instead of the connected one itself.
                                    var diffuseAsset = FindDiffuseTextureAsset(connectedAsset);
                                    if (diffuseAsset != null)
                                    {
                                        connectedAsset = diffuseAsset;
                                    }
                                    float tempScaleX = 1;
                                    float tempScaleY = 1;
                                    float tempOffsetX = 0;
                                    float tempOffsetY = 0;
                                    // Temporaries start at the neutral values. They are copied out
                                    // only when a texture name was found, so a connected asset
                                    // without a bitmap leaves earlier scale and offset values
                                    // untouched.
                                    var found = ReadTextureProperties(connectedAsset, ref tempScaleX, ref tempScaleY, ref tempOffsetX, ref tempOffsetY);
                                    if (found != string.Empty)
                                    {
                                        bitmap = found;
                                        scaleX = tempScaleX;
                                        scaleY = tempScaleY;
                                        offsetX = tempOffsetX;
                                        offsetY = tempOffsetY;
                                    }
                                }
                            }
                        }
                        if (prop is AssetPropertyDoubleArray4d)
                        {
                            var tempProp = prop as AssetPropertyDoubleArray4d;
                            if (tempProp != null && tempProp.Name == "generic_diffuse")
                            {
                                var tempIList = tempProp.GetValueAsDoubles();
                                // The fourth value is passed first, followed by the first three,
                                // matching the order the Color4 constructor takes its arguments
                                // in.
                                var fillColor = new Color4((float)tempIList[3], (float)tempIList[0], (float)tempIList[1], (float)tempIList[2]);
                                // The colour is copied only when the RGB channels are neither all
                                // 1 nor all 0. (0.5, 0.4, 0.3) is copied, while (1, 1, 1) and (0,
                                // 0, 0) leave color as it was.
                                if ((fillColor.Red != 1 || fillColor.Green != 1 || fillColor.Blue != 1) && (fillColor.Red != 0
                                    || fillColor.Green != 0 || fillColor.Blue != 0))
                                {
                                    color.Red = fillColor.Red;
                                    color.Green = fillColor.Green;
                                    color.Blue = fillColor.Blue;
                                }
                            }
                        }
                        else if (prop is AssetPropertyString)
                        {
                            var tempProp = prop as AssetPropertyString;
                            if (tempProp == null || tempProp.Value == string.Empty)
                                continue;

                            if (tempProp.Name == "thumbnail")
                            {
                                // The id is the thumbnail's file name. The last '/' is used, or
                                // else the last '\'. A value with neither slash is skipped.
                                var lastSlashIndex = tempProp.Value.LastIndexOf(@"/");
                                if (lastSlashIndex == -1)
                                    lastSlashIndex = tempProp.Value.LastIndexOf(@"\");
                                if (lastSlashIndex == -1)
                                    continue;
                                lastSlashIndex++;
                                var materialId = tempProp.Value.Substring(lastSlashIndex, tempProp.Value.Length - lastSlashIndex);
                                materialId = materialId.Replace(".", "_");
                                if (!materialTextures.ContainsKey(materialId))
                                    continue;

                                bitmap = materialTextures[materialId];

                                if (materialScalesX.ContainsKey(materialId))
                                {
                                    // Worked trace: a stored value of 39.37008 is divided by
                                    // 3.937008 to give 10, times 0.1 gives 1, and divided by
                                    // 0.30487806 gives about 3.28. scaleX = 1 then becomes about
                                    // 0.305.
                                    var inchToMeters = materialScalesX[materialId];
                                    inchToMeters /= 3.937008f;

                                    scaleX = scaleX / ((inchToMeters * 0.1f) / 0.30487806f);
                                }
                                // When there is no vertical entry, the rest of this property is
                                // skipped and scaleY keeps its earlier value.
                                if (!materialScalesY.ContainsKey(materialId))
                                    continue;

                                var inchToMeters2 = materialScalesY[materialId];
                                inchToMeters2 /= 3.937008f;
                                scaleY = scaleY / ((inchToMeters2 * 0.1f) / 0.30487806f);

                                continue;
                            }
                            // This check is case-sensitive, unlike the one in
                            // FindDiffuseTextureAsset. A value containing "Bump" in capitals still
                            // passes.
                            if (tempProp.Value.IndexOf("bump") == -1 &&
                                    tempProp.Value.IndexOf("_map") == -1 &&
                                        tempProp.Value.IndexOf("_pattern") == -1)
                            {
                                var lowerValue = tempProp.Value.ToLower();
                                if (lowerValue.EndsWith(".jpg", true, null))
                                {
                                    // The value is stored lower-cased, and break leaves the whole
                                    // property loop. The first plain image path found ends the
                                    // scan, and later properties are not read.
                                    bitmap = lowerValue;
                                    break;
                                }
                                if (lowerValue.EndsWith(".png", true, null))
                                {
                                    bitmap = lowerValue;
                                    break;
                                }
                                if (lowerValue.EndsWith(".bmp", true, null))
                                {
                                    bitmap = lowerValue;
                                    break;
                                }
                                if (lowerValue.EndsWith(".tga", true, null))
                                {
                                    bitmap = lowerValue;
                                    break;
                                }
                                if (lowerValue.EndsWith(".dds", true, null))
                                {
                                    bitmap = lowerValue;
                                    break;
                                }
                            }
                        }
                        else if (prop is AssetPropertyReference)
                        {
                            // A reference property's connected assets go through the same diffuse
                            // search and temporary-value handling as the connected properties
                            // handled above.
                            var tempProp = prop as AssetPropertyReference;
                            if (tempProp != null)
                            {
                                var connectedProps = tempProp.GetAllConnectedProperties();

                                if (connectedProps != null && connectedProps.Count > 0)
                                {
                                    foreach (var cp in connectedProps)
                                    {
                                        if (cp is Asset)
                                        {
                                            var cpTempAsset = cp as Asset;
                                            var result = FindDiffuseTextureAsset(cpTempAsset);
                                            if (result != null)
                                            {
                                                cpTempAsset = result;
                                            }
                                            float tempScaleX = 1;
                                            float tempScaleY = 1;
                                            float tempOffsetX = 0;
                                            float tempOffsetY = 0;
                                            var found = ReadTextureProperties(cpTempAsset, ref tempScaleX, ref tempScaleY, ref tempOffsetX, ref tempOffsetY);
                                            if (found != string.Empty)
                                            {
                                                bitmap = found;
                                                scaleX = tempScaleX;
                                                scaleY = tempScaleY;
                                                offsetX = tempOffsetX;
                                                offsetY = tempOffsetY;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Only a bitmap name that resolves to a real file is copied. An unresolved name
                // makes the method return empty, even when a scale was read.
                if (bitmap != string.Empty)
                {
                    texturePath = FindTexturePath(bitmap);
                    if (texturePath == string.Empty)
                    {
                        return string.Empty;
                    }
                    // Clears attributes such as read-only on an existing copy, so the overwriting
                    // File.Copy below does not fail on it.
                    if (File.Exists(directory + "\\" + Path.GetFileName(texturePath)))
                    {
                        new FileInfo(directory + "\\" + Path.GetFileName(texturePath)).Attributes = FileAttributes.Normal;
                    }
                    // Skips the copy when the source already is the destination file, since
                    // copying a file onto itself would throw.
                    if (texturePath.CompareTo(directory + "\\" + Path.GetFileName(texturePath)) != 0)
                    {
                        File.Copy(texturePath, directory + "\\" + Path.GetFileName(texturePath), true);
                    }
                }
            }
            catch (System.Exception)
            {
            }
            // Returns the resolved source path, not the copied one. If an exception occurs after
            // the path was resolved, for example in the copy, the path is still returned.
            return texturePath;
        }

        /// <summary>
        /// Scans every property, and a later texture name replaces an earlier one, so the last
        /// match wins. It returns an empty string when none matches. The scale and offset
        /// references are changed only by matching properties, so callers should pass neutral
        /// starting values.
        /// </summary>
        private static string ReadTextureProperties(Asset asset, ref float scaleX, ref float scaleY, ref float offsetX, ref float offsetY)
        {
            var text = string.Empty;
            for (var i = 0; i < asset.Size; i++)
            {
                var assetProperty = asset.Get(i);
                if (assetProperty.Type == AssetPropertyType.String)
                {
                    var assetPropertyString = assetProperty as AssetPropertyString;
                    if (assetPropertyString != null)
                    {
                        if (assetPropertyString.Value != string.Empty)
                        {
                            // Thumbnail lookup and scale adjustment follow the same steps and
                            // constants as in ExtractTexture, but here a missing vertical entry
                            // does not stop the horizontal one from being applied.
                            if (assetPropertyString.Name == "thumbnail")
                            {
                                var lastIndexOf = assetPropertyString.Value.LastIndexOf("/");
                                if (lastIndexOf == -1)
                                    lastIndexOf = assetPropertyString.Value.LastIndexOf("\\");
                                if (lastIndexOf != -1)
                                {
                                    lastIndexOf++;
                                    var materialId = assetPropertyString.Value.Substring(lastIndexOf, assetPropertyString.Value.Length - lastIndexOf);
                                    materialId = materialId.Replace(".", "_");
                                    if (materialTextures.ContainsKey(materialId))
                                    {
                                        text = materialTextures[materialId];
                                        if (materialScalesX.ContainsKey(materialId))
                                        {
                                            var inchToMeters = materialScalesX[materialId];
                                            inchToMeters /= 3.937008f;
                                            scaleX /= inchToMeters * 0.1f / 0.30487806f;
                                        }
                                        if (materialScalesY.ContainsKey(materialId))
                                        {
                                            var inchToMeters2 = materialScalesY[materialId];
                                            inchToMeters2 /= 3.937008f;
                                            scaleY /= inchToMeters2 * 0.1f / 0.30487806f;
                                        }
                                    }
                                }
                            }
                            else if (assetPropertyString.Value.IndexOf("bump") == -1 &&
                                     assetPropertyString.Value.IndexOf("_map") == -1 &&
                                     assetPropertyString.Value.IndexOf("_pattern") == -1)
                            {
                                // Only the first '|'-separated entry is tested. It is kept
                                // lower-cased, and only when it ends in one of the five image
                                // extensions.
                                var array = assetPropertyString.Value.Split(new [] { '|' });
                                if (array != null && array.Length > 0)
                                {
                                    var text2 = array[0].ToLower();
                                    if (text2.EndsWith(".jpg", true, null) ||
                                        text2.EndsWith(".png", true, null) ||
                                        text2.EndsWith(".bmp", true, null) ||
                                        text2.EndsWith(".tga", true, null) ||
                                        text2.EndsWith(".dds", true, null))
                                    {
                                        text = text2;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (assetProperty is AssetPropertyDistance)
                {
                    var assetPropertyDistance = assetProperty as AssetPropertyDistance;
                    var lowerName = assetPropertyDistance.Name.ToLower();
                    // The lower-cased name is a first filter, but only the exact texture_ or
                    // unifiedbitmap_ names set the scale. Any other distance with "scalex" in its
                    // name is ignored and is not tested as an offset.
                    if (lowerName.IndexOf("scalex") != -1)
                    {
                        if (assetPropertyDistance.Name == "texture_RealWorldScaleX" ||
                            assetPropertyDistance.Name == "unifiedbitmap_RealWorldScaleX")
                        {
                            scaleX = (float)(1.0 / UnitUtils.ConvertToInternalUnits(assetPropertyDistance.Value,
                                                                           assetPropertyDistance.DisplayUnitType));
                        }
                    }
                    else if (assetPropertyDistance.Name == "texture_RealWorldOffsetX")
                    {
                        // Offsets are converted to internal units as they are, not inverted like
                        // scales. A 0.5 offset in display units is stored as its internal-unit
                        // equivalent.
                        offsetX = (float)UnitUtils.ConvertToInternalUnits(assetPropertyDistance.Value,
                                                                       assetPropertyDistance.DisplayUnitType);
                    }
                    else if (lowerName.IndexOf("scaley") != -1)
                    {
                        if (assetPropertyDistance.Name == "texture_RealWorldScaleY" ||
                            assetPropertyDistance.Name == "unifiedbitmap_RealWorldScaleY")
                        {
                            scaleY = (float)(1.0 / UnitUtils.ConvertToInternalUnits(assetPropertyDistance.Value,
                                                                           assetPropertyDistance.DisplayUnitType));
                        }
                    }
                    else if (assetPropertyDistance.Name == "texture_RealWorldOffsetY")
                    {
                        offsetY = (float)UnitUtils.ConvertToInternalUnits(assetPropertyDistance.Value,
                                                                       assetPropertyDistance.DisplayUnitType);
                    }
                }
            }
            return text;
        }

        internal static bool IsThreeDViewActive(UIApplication _uiapp, CategorySet _selection, bool _viewSensitive = true)
        {
            // Without an open document there is nothing to export from, so the answer is false
            // before the view is checked.
            if (_uiapp == null || _uiapp.ActiveUIDocument == null || _uiapp.ActiveUIDocument.Document == null)
            {
                return false;
            }
            // When the export does not depend on the view, any open document is enough.
            if (!_viewSensitive)
            {
                return true;
            }
            var activeView = _uiapp.ActiveUIDocument.Document.ActiveView;
            return activeView != null && activeView.ViewType == ViewType.ThreeD;
        }

        internal static void FillExcludedCategories(View view, bool viewSensitive)
        {
            // The set is rebuilt on each call, so ids from an earlier call with viewSensitive true
            // do not carry over into a later call with false.
            excludedCategoryIds.Clear();
            if (viewSensitive)
            {
                excludedCategoryIds.Add(-2008050);
                excludedCategoryIds.Add(-2008055);
                excludedCategoryIds.Add(-2008049);
                excludedCategoryIds.Add(-2008122);
                excludedCategoryIds.Add(-2008161);
                excludedCategoryIds.Add(-2008044);
                excludedCategoryIds.Add(-2008043);
                excludedCategoryIds.Add(-2008101);
                excludedCategoryIds.Add(-2008039);
                excludedCategoryIds.Add(-2008126);
                excludedCategoryIds.Add(-2008150);
                excludedCategoryIds.Add(-2008130);
                excludedCategoryIds.Add(-2008128);
                excludedCategoryIds.Add(-2008149);
                excludedCategoryIds.Add(-2008132);
                excludedCategoryIds.Add(-2008037);
                excludedCategoryIds.Add(-2001060);
                excludedCategoryIds.Add(-2005003);
                excludedCategoryIds.Add(-2001040);
                excludedCategoryIds.Add(-2008020);
                excludedCategoryIds.Add(-2008107);
                excludedCategoryIds.Add(-2008013);
                excludedCategoryIds.Add(-2008016);
                excludedCategoryIds.Add(-2008010);
                excludedCategoryIds.Add(-2008123);
                excludedCategoryIds.Add(-2008124);
                excludedCategoryIds.Add(-2008160);
                excludedCategoryIds.Add(-2008015);
                excludedCategoryIds.Add(-2008000);
                excludedCategoryIds.Add(-2001140);
                excludedCategoryIds.Add(-2003600);
                excludedCategoryIds.Add(-2008099);
                excludedCategoryIds.Add(-2008081);
                excludedCategoryIds.Add(-2008083);
                excludedCategoryIds.Add(-2008085);
                excludedCategoryIds.Add(-2008077);
                excludedCategoryIds.Add(-2008075);
                excludedCategoryIds.Add(-2001160);
                excludedCategoryIds.Add(-2001120);
                excludedCategoryIds.Add(-2001121);
            }
            // These six ids are excluded whether or not the export is view sensitive.
            excludedCategoryIds.Add(-2005001);
            excludedCategoryIds.Add(-2000301);
            excludedCategoryIds.Add(-2000240);
            excludedCategoryIds.Add(-2009610);
            excludedCategoryIds.Add(-2009611);
            excludedCategoryIds.Add(-2009612);
        }

        /// <summary>
        /// Check if element should be left out of the export.
        /// </summary>
        internal static bool ShouldExcludeElement(Document document, Element element, View view, ExportSettings settings)
        {
            // A null element is always excluded, so callers can pass lookups that may fail without
            // checking first.
            if (element == null)
            {
                return true;
            }
            if (element.Category != null)
            {
                if (excludedCategoryIds != null && excludedCategoryIds.Contains(element.Category.Id.IntegerValue))
                {
                    return true;
                }
                // Elements in this single category are excluded only when the settings turn
                // vegetation export off.
                if (!settings.GetExportVegetation() && element.Category.Id.IntegerValue == -2001360)
                {
                    return true;
                }
            }
            if (settings.ExcludeSmallObjects)
            {
                // The bounding box is taken in the given view. Without one, the element is kept,
                // because the size test is the last test.
                var boundingBox = element.get_BoundingBox(view);
                if (boundingBox == null)
                {
                    return false;
                }
                var diagonal = boundingBox.Max - boundingBox.Min;
                // Squared lengths are compared to avoid a square root. A minimal size of 0.5 gives
                // (0.5 × 3.28)² ≈ 2.69. A box spanning (1, 1, 1) has a squared diagonal of 3, so
                // it is kept.
                if (diagonal.X * diagonal.X + diagonal.Y * diagonal.Y + diagonal.Z * diagonal.Z <
                    settings.GetMinimalSize() * 3.28d * settings.GetMinimalSize() * 3.28d)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Flip matrix.
        /// </summary>
        internal static DalnoRo.Framework.MathLib.Matrix ToMatrix(Transform _transform)
        {
            // Basis vectors become columns 0 to 2 with w = 0, and the origin becomes column 3 with
            // w = 1. Doubles are narrowed to float.
            var mat = new DalnoRo.Framework.MathLib.Matrix();
            mat.set_Columns(0, new Vector4((float)_transform.BasisX.X, (float)_transform.BasisX.Y, (float)_transform.BasisX.Z, 0));
            mat.set_Columns(1, new Vector4((float)_transform.BasisY.X, (float)_transform.BasisY.Y, (float)_transform.BasisY.Z, 0));
            mat.set_Columns(2, new Vector4((float)_transform.BasisZ.X, (float)_transform.BasisZ.Y, (float)_transform.BasisZ.Z, 0));
            mat.set_Columns(3, new Vector4((float)_transform.Origin.X, (float)_transform.Origin.Y, (float)_transform.Origin.Z, 1));
            return mat;
        }

        /// <summary>
        /// Get file name without extension from path.
        /// </summary>
        internal static bool TryGetFileNameWithoutExtension(string filePath, out string fileName)
        {
            // Null, empty or invalid-character paths return false with an empty name instead of
            // throwing. "C:\Models\house.rvt" gives "house".
            if (string.IsNullOrEmpty(filePath) || filePath.IndexOfAny(Path.GetInvalidPathChars()) != -1)
            {
                fileName = string.Empty;
                return false;
            }
            try
            {
                fileName = Path.GetFileNameWithoutExtension(filePath);
                return true;
            }
            catch (System.Exception)
            {
                fileName = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Get file name from path.
        /// </summary>
        internal static bool TryGetFileName(string filePath, out string fileName)
        {
            // Uses the same guards as TryGetFileNameWithoutExtension but keeps the extension, so
            // "C:\Models\house.rvt" gives "house.rvt".
            if (!string.IsNullOrEmpty(filePath) && filePath.IndexOfAny(Path.GetInvalidPathChars()) == -1)
            {
                try
                {
                    fileName = Path.GetFileName(filePath);
                    return true;
                }
                catch (System.Exception)
                {
                }
            }
            fileName = string.Empty;
            return false;
        }

        /// <summary>
        /// Get parameters values.
        /// </summary>
        public static Dictionary<string, string[]> GroupParametersByGroup(Document document,
         IList<Parameter> parameters)
        {
            // Each group's list holds alternating entries: parameter name, then value text.
            var dictionary = new Dictionary<BuiltInParameterGroup, List<string>>();

            foreach (var _parameter in parameters)
            {
                if (!dictionary.ContainsKey(_parameter.Definition.ParameterGroup))
                {
                    // A group is added as soon as any of its parameters is seen, so a group whose
                    // parameters all lack text still appears, with an empty array.
                    dictionary.Add(_parameter.Definition.ParameterGroup, new List<string>(15));
                }

                var text = string.Empty;

                if (_parameter.HasValue)
                {
                    text = GetParameterValueText(_parameter, document);
                }
                // Parameters with no value, or whose value text is empty, are left out, so names
                // and values stay paired in each list.
                if (text != string.Empty)
                {
                    dictionary[_parameter.Definition.ParameterGroup].Add(_parameter.Definition.Name);
                    dictionary[_parameter.Definition.ParameterGroup].Add(text);
                }
            }

            var dictionary2 = new Dictionary<string, string[]>();
            foreach (var current in dictionary)
            {
                // Group keys become display labels. Two groups with the same label would make Add
                // throw.
                dictionary2.Add(LabelUtils.GetLabelFor(current.Key), current.Value.ToArray<string>());
            }
            return dictionary2;
        }

        /// <summary>
        /// Get parameter value.
        /// </summary>
        public static string DescribeParameters(Document document, IList<Parameter> _parameters)
        {
            var stringBuilder = new StringBuilder();

            foreach (var _parameter in _parameters)
            {
                // Writes one line per parameter. A string parameter with no text gives an empty
                // line.
                stringBuilder.AppendLine(DescribeParameter(_parameter, document));
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Get parameter value.
        /// </summary>
        private static string DescribeParameter(Parameter _parameter, Document _doc)
        {
            // Builds "Name=value" text. A null definition name is treated as empty.
            var parameterValue = _parameter.Definition.Name ?? "";
            if (_parameter.StorageType != StorageType.ElementId)
            {
                if (_parameter.StorageType == StorageType.Integer)
                {
                    // Yes/No parameters print True for any nonzero integer and False for 0. Other
                    // integers print their number.
                    if (_parameter.Definition.ParameterType == ParameterType.YesNo)
                    {
                        if (_parameter.AsInteger() == 0)
                        {
                            parameterValue += "=False";
                        }
                        else
                        {
                            parameterValue += "=True";
                        }
                    }
                    else
                    {
                        parameterValue = parameterValue + "=" + _parameter.AsInteger().ToString();
                    }
                }
                else if (_parameter.StorageType == StorageType.Double)
                {
                    // Doubles use the document's formatted display string, not the raw internal
                    // value.
                    parameterValue = parameterValue + "=" + _parameter.AsValueString();
                }
                else if (_parameter.StorageType == StorageType.String)
                {
                    // An empty or unset string drops the whole entry, name included.
                    if (!_parameter.HasValue || _parameter.AsString() == string.Empty)
                    {
                        return "";
                    }
                    parameterValue = parameterValue + "=" + _parameter.AsString();
                }
                else
                {
                    // Other storage types replace the text with this fixed message, so the
                    // parameter name is not included.
                    parameterValue = "Unexposed parameter.";
                }
            }
            else
            {
                var asElementId = _parameter.AsElementId();
                // A non-negative id is resolved to its element's name. A negative id is printed as
                // a number, for example "Level=-1".
                if (asElementId.IntegerValue >= 0)
                {
                    parameterValue = parameterValue + "=" + _doc.GetElement(asElementId).Name;
                }
                else
                {
                    parameterValue = parameterValue + "=" + asElementId.IntegerValue.ToString();
                }
            }
            return parameterValue;
        }

        /// <summary>
        /// Uses the same value rules as DescribeParameter, without the "Name=" prefix, and an empty
        /// or unset string gives empty text. GroupParametersByGroup relies on empty text to skip a
        /// parameter.
        /// </summary>
        private static string GetParameterValueText(Parameter _parameter, Document _doc)
        {
            var parameterValue = string.Empty;
            if (_parameter.StorageType != StorageType.ElementId)
            {
                if (_parameter.StorageType != StorageType.Integer)
                {
                    if (_parameter.StorageType == StorageType.Double)
                    {
                        parameterValue += _parameter.AsValueString();
                    }
                    else if (_parameter.StorageType == StorageType.String)
                    {
                        parameterValue += _parameter.AsString();
                    }
                    else
                    {
                        parameterValue = "Unexposed parameter.";
                    }
                    return parameterValue;
                }
                else if (_parameter.Definition.ParameterType == ParameterType.YesNo)
                {
                    if (_parameter.AsInteger() == 0)
                    {
                        parameterValue += "False";
                        return parameterValue;
                    }
                    else
                    {
                        parameterValue += "True";
                        return parameterValue;
                    }
                }
                else
                {
                    parameterValue += _parameter.AsInteger().ToString();
                    return parameterValue;
                }
            }
            else
            {
                var asElementId = _parameter.AsElementId();
                if (asElementId.IntegerValue >= 0)
                {
                    parameterValue += _doc.GetElement(asElementId).Name;
                }
                else
                {
                    parameterValue += asElementId.IntegerValue.ToString();
                }
                return parameterValue;
            }
        }

        /// <summary>
        /// Walks every property of the asset in index order. Nested assets and connected properties
        /// are reached through VisitAssetProperty.
        /// </summary>
        public void VisitAssetProperties(Asset asset)
        {
            var aType = asset.AssetType;
            var name = asset.Name;
            var lib = asset.LibraryName;
            for (var i2 = 0; i2 < asset.Size; i2++)
            {
                var p = asset.Get(i2);
                VisitAssetProperty(p);
            }
        }

        /// <summary>
        /// Recursion goes into properties that are themselves assets, and into every connected
        /// property, so the whole asset tree is visited depth first.
        /// </summary>
        public void VisitAssetProperty(AssetProperty property)
        {
            var type = property.Type;
            if (type == AssetPropertyType.Reference && property is Asset)
            {
                VisitAssetProperties(property as Asset);
            }
            else if (type == AssetPropertyType.List)
            {
                var value2 = (property as AssetPropertyList).GetValue();
                if (value2.Count != 0 && value2[0].Type == AssetPropertyType.Integer)
                {
                    foreach (var item in value2)
                    {
                        var value3 = (item as AssetPropertyInteger).Value;
                    }
                }
            }
            else if (type == AssetPropertyType.Boolean)
            {
                var value = (property as AssetPropertyBoolean).Value;
            }
            else if (type == AssetPropertyType.Double44)
            {
                var valueAsDoubles = (property as AssetPropertyDoubleArray4d).GetValueAsDoubles();
            }
            if (property.NumberOfConnectedProperties != 0)
            {
                foreach (var connected in property.GetAllConnectedProperties())
                {
                    VisitAssetProperty(connected);
                }
            }
        }

        /// <summary>
        /// Produces a text dump of an asset's properties. When _propName is set, only lines for
        /// properties with that exact name are written; the name and library header lines are
        /// always included.
        /// </summary>
        public static string DumpAssetProperties(Asset asset, string _propName = "")
        {
            var stringBuilder = new StringBuilder();
            object value = null;
            var str = asset.Name;
            var text = asset.LibraryName;
            stringBuilder.AppendLine("AssetName = " + str);
            stringBuilder.AppendLine("AssetLib = " + text);
            // Flattens the top-level properties and their directly connected properties into one
            // list, kept in that order.
            var list = new List<AssetProperty>();
            for (var i = 0; i < asset.Size; i++)
            {
                var assetProperty = asset.Get(i);
                list.Add(assetProperty);
                if (assetProperty.NumberOfConnectedProperties > 0)
                {
                    foreach (var current in assetProperty.GetAllConnectedProperties())
                    {
                        list.Add(current);
                    }
                }
            }
            for (var j = 0; j < list.Count; j++)
            {
                var assetProperty2 = list[j];
                var type = assetProperty2.GetType();
                value = null;
                try
                {
                    // Reads each property's value through reflection on a property named "Value",
                    // so one path covers every property type that has one.
                    var property = type.GetProperty("Value");
                    if (property != null && property.GetIndexParameters().Length == 0)
                        value = property.GetValue(assetProperty2);
                    else if (assetProperty2 is Asset)
                    {
                        var a2 = assetProperty2 as Asset;
                        // A nested asset has no readable Value property, so its own dump is
                        // inserted, and its name line is then printed with an empty value.
                        stringBuilder.AppendLine(DumpAssetProperties(a2, _propName));
                    }
                    else
                        value = "<No Value Property>:" + type;
                }
                catch (System.Exception ex)
                {
                    // A failed read is recorded as the exception type and message, so one bad
                    // property does not stop the dump.
                    value = ex.GetType().Name + "-" + ex.Message;
                }
                if (value is DoubleArray)
                    value = (value as DoubleArray).Cast<double>().Aggregate("", (s, d) => s + Math.Round(d, 5) + ",");
                if (_propName == "" || _propName == assetProperty2.Name)
                    stringBuilder.AppendLine(assetProperty2.Name + " = " + value);
            }
            return stringBuilder.ToString();
        }

        public static string DescribeProjectLocation(Document document)
        {
            var stringBuilder = new StringBuilder();
            var projectLocation = document.ActiveProjectLocation;
            if (projectLocation != null)
            {
                // The position is taken at the internal origin (0, 0, 0). A missing position there
                // throws instead of returning partial text.
                var xYZ = new XYZ(0, 0, 0);
                var projectPosition = projectLocation.GetProjectPosition(xYZ);
                if (projectPosition == null)
                    throw new System.Exception("No project position in origin point.");
                stringBuilder.AppendLine("Current project location information:");
                stringBuilder.AppendLine("Origin point position:");
                stringBuilder.AppendLine("Angle: " + projectPosition.Angle);
                stringBuilder.AppendLine("East to West offset: " + projectPosition.EastWest);
                stringBuilder.AppendLine("Elevation: " + projectPosition.Elevation);
                stringBuilder.AppendLine("North to South offset: " + projectPosition.NorthSouth);
                var siteLocation = projectLocation.GetSiteLocation();
                stringBuilder.AppendLine("Site location:");
                // Latitude and longitude are divided by π/180, turning radians into degrees.
                stringBuilder.AppendLine("Latitude: " + siteLocation.Latitude / 0.017453292519943295 ?? "");
                stringBuilder.AppendLine("Longitude: " + siteLocation.Longitude / 0.017453292519943295 ?? "");
                stringBuilder.AppendLine("TimeZone: " + siteLocation.TimeZone);
                stringBuilder.AppendLine(DescribeParameters(document, projectLocation.GetOrderedParameters()));
            }
            // With no active project location, the result is an empty string.
            return stringBuilder.ToString();
        }

        internal static View3D Find3DView(Document document)
        {
            // Only non-template 3D views are considered. The one named "{3D}" is returned as soon
            // as it is found.
            var filteredElementCollector = new FilteredElementCollector(document).OfClass(typeof(View3D));
            View3D result = null;
            foreach (var v in filteredElementCollector)
            {
                var view = (View3D)v;
                if (view.IsTemplate)
                {
                    continue;
                }
                result = view;
                if (view.Name == "{3D}")
                {
                    return view;
                }
            }
            // Without a "{3D}" view, the last non-template 3D view seen is returned, or null when
            // the document has none.
            return result;
        }
    }
}
