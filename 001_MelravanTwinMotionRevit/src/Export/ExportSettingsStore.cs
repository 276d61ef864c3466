/*
 * Keeps two export settings objects, a default set and a current set, in static fields and
 * persists them under one per-user registry key. LoadSettings must run before anything else,
 * because it creates both objects and the getters, reset methods and save methods use the fields,
 * which are null until then. Each load builds a fresh object, applies hard-coded baseline values
 * through its reset method, then overwrites them with whatever the registry holds. The two sets
 * share the key but use different value names, for example "ExportDetail" for the default set and
 * "SynchDetail" for the current set. The many one-line helpers only forward to the registry key or
 * to members of the settings object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security;

namespace Export
{
    internal class ExportSettingsStore
    {
        /// <summary>
        /// Loads the default set and then the current set; each load replaces its field with a new
        /// object, so references obtained earlier keep their old values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void LoadSettings()
        {
            LoadDefaultSettings();
            LoadCurrentSettings();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool LoadDefaultSettings()
        {
            Microsoft.Win32.RegistryKey key;
            defaultSettings = new Melravan.TwinMotion.Revit.ExportSettings();
            // Applies the baseline first, so any value missing from the registry keeps its reset
            // value.
            ResetDefaultSettings();

            // CreateSubKey opens the key or creates it, so on a fresh profile the key exists but
            // is empty and every GetValue below falls back to its default.
            key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryPath);
            // A stored DWORD unboxes directly to the enum; a missing value gives 0, which is the
            // enum member whose value is 0.
            defaultSettings.ExportContent = (Melravan.TwinMotion.Revit.ExportSettings.ExportContentMode)key.GetValue("ExportContent", 0);
            defaultSettings.ExportTextures = (Melravan.TwinMotion.Revit.ExportSettings.TextureExportMode)key.GetValue("ExportTextures", Melravan.TwinMotion.Revit.ExportSettings.TextureExportMode.Standard);
            // Unboxed as int so it can be range-checked; a missing value yields Complete, which
            // overrides Instances from ResetDefaultSettings.
            var collapseMode = (int)GetRegistryValueOrDefault(key, "CollapseMode", Melravan.TwinMotion.Revit.ExportSettings.CollapseOption.Complete);

            // Only the lower bound is enforced, so a stored -3 becomes 0, while a large value is
            // cast unchanged.
            if (collapseMode < 0)
            {
                collapseMode = 0;
            }
            defaultSettings.CollapseMode = (Melravan.TwinMotion.Revit.ExportSettings.CollapseOption)collapseMode;
            defaultSettings.ExportDetail = (Melravan.TwinMotion.Revit.ExportSettings.DetailLevel)key.GetValue("ExportDetail", Melravan.TwinMotion.Revit.ExportSettings.DetailLevel.Medium);

            // Only a stored 1 means true, and a missing value defaults to 1; a stored 0 or 2 gives
            // false.
            SetExcludeMEP(defaultSettings, (int)key.GetValue("ExportExcludeMEP", 1) == 1);

            // SaveDefaultSettings writes this bool as the text "True" or "False", which
            // Convert.ToBoolean parses back; when the value is missing, the reset value true
            // stays.
            var includeLinkedFiles = key.GetValue("IncludeLinkedFiles");
            if (includeLinkedFiles != null)
                SetIncludeLinkedFiles(defaultSettings, System.Convert.ToBoolean(includeLinkedFiles));

            var vegetation = key.GetValue("exportVegetation");
            if (vegetation != null)
                SetExportVegetation(defaultSettings, ConvertToBool(vegetation));

            // Only the minimal size is guarded, so unreadable text leaves the reset value 0.2
            // while every setting read above is kept.
            try
            {
                var minimalSize = key.GetValue("ExportMinimalSize");
                // A float written through SetValue is stored as text in the current culture;
                // swapping the comma lets "0,25" parse as 0.25 under the invariant culture.
                if (minimalSize != null)
                    SetMinimalSize(defaultSettings, ParseFloatInvariant(minimalSize.ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture));
            }
            catch (Exception) { }
            key.Close();
            return true;
        }

        /// <summary>
        /// Writes the default set under the same value names LoadDefaultSettings reads; if the key
        /// does not exist, nothing is written and the result is still true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool SaveDefaultSettings()
        {
            Microsoft.Win32.RegistryKey key = null;
            key = OpenRegistrySubKey(Microsoft.Win32.Registry.CurrentUser, RegistryPath, true);
            if (key == null)
                return true;

            key.SetValue("ExportContent", (int)defaultSettings.ExportContent);
            key.SetValue("CollapseMode", (int)defaultSettings.CollapseMode);
            // A bool is stored as text, which is why the loader converts it with
            // Convert.ToBoolean.
            key.SetValue("IncludeLinkedFiles", defaultSettings.GetIncludeLinkedFiles());
            key.SetValue("ExportTextures", (int)defaultSettings.ExportTextures);
            key.SetValue("ExportDetail", (int)defaultSettings.ExportDetail);
            key.SetValue("ExportMinimalSize", GetMinimalSize(defaultSettings));
            // Stored as 1 or 0 to match the "== 1" test used when loading.
            key.SetValue("ExportExcludeMEP", BoolToInt(defaultSettings.GetExcludeMEP()));
            key.SetValue("exportVegetation", defaultSettings.GetExportVegetation());

            CloseRegistryKey(key);
            return true;
        }

        /// <summary>
        /// Loads the current set; a failure is logged and does not propagate, so the key is still
        /// closed afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool LoadCurrentSettings()
        {
            Microsoft.Win32.RegistryKey key = null;
            currentSettings = new Melravan.TwinMotion.Revit.ExportSettings();
            ResetCurrentSettings();

            key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryPath);
            try
            {
                // Any nonzero stored value gives High and 0 gives Low, so a saved Medium reads
                // back as High unless its numeric value is 0. When the value is missing, Medium's
                // numeric value decides.
                if ((int)GetRegistryValueOrDefault(key, "SynchDetail", Melravan.TwinMotion.Revit.ExportSettings.DetailLevel.Medium) != 0)
                {
                    currentSettings.ExportDetail = Melravan.TwinMotion.Revit.ExportSettings.DetailLevel.High;
                }
                else
                {
                    currentSettings.ExportDetail = Melravan.TwinMotion.Revit.ExportSettings.DetailLevel.Low;
                }

                // Both a missing value (default 0) and any stored value other than 1 give false.
                currentSettings.ExcludeSmallObjects = (int)GetRegistryValueOrDefault(key, "ExcludeSmallObjects", 0) == 1;

                currentSettings.SetSyncTMMaterial((int)GetRegistryValueOrDefault(key, "SynchTMMaterial", 1) == 1);
                currentSettings.SetSyncTMObject((int)key.GetValue("SynchTMObject", 1) == 1);
                SetBimInfo(currentSettings, (int)GetRegistryValueOrDefault(key, "SynchBimInfo", 0) == 1);
                SetUseFullUV(currentSettings, (int)key.GetValue("UseFullUV", 0) == 1);
                // A missing value yields ByMaterial, which overrides Complete from
                // ResetCurrentSettings.
                SetCollapseMode(currentSettings, (Melravan.TwinMotion.Revit.ExportSettings.CollapseOption)key.GetValue("SynchCollapseMode", Melravan.TwinMotion.Revit.ExportSettings.CollapseOption.ByMaterial));
                currentSettings.SetExcludeMEP((int)key.GetValue("SynchExcludeMEP", 1) == 1);

                // TryParse sets i to 0 when parsing fails, so the missing-value default "" gives 0
                // and then -1; a stored 9000 gives port 9000, and 0 or a negative number gives -1.
                int i = -1;
                int.TryParse(GetRegistryValueOrDefault(key, "SynchPort", "").ToString(), out i);
                if (i > 0)
                    currentSettings.SetSynchPort(i);
                else
                    currentSettings.SetSynchPort(-1);

                // No default is passed, so a missing value leaves 0.05 from ResetCurrentSettings.
                object minimalSizeValue = GetRegistryValue(key, "MinimalSize");
                if (minimalSizeValue != null)
                {
                    var minimalSize = ParseFloatInvariant(minimalSizeValue.ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                    currentSettings.SetMinimalSize(minimalSize);
                }
            }
            catch (Exception ex)
            {
                Diagnostics2.Logger.LogException("LoadSettings", ex);
            }

            key.Close();
            return true;
        }

        /// <summary>
        /// Writes the current set with the key opened writable; if the key does not exist, nothing
        /// is written and the result is still true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool SaveCurrentSettings()
        {
            Microsoft.Win32.RegistryKey key = null;

            key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryPath, true);
            if (key == null)
                return true;

            // Saves the enum as an int; on load only 0 maps back to Low and every other value to
            // High.
            key.SetValue("SynchDetail", (int)currentSettings.ExportDetail);
            key.SetValue("SynchTMMaterial", System.Convert.ToInt32(currentSettings.GetSyncTMMaterial()));
            key.SetValue("SynchTMObject", BoolToInt(currentSettings.GetSyncTMObject()));
            key.SetValue("SynchBimInfo", System.Convert.ToInt32(currentSettings.GetBimInfo()));
            key.SetValue("UseFullUV", BoolToInt(GetUseFullUV(currentSettings)));
            SetRegistryValue(key, "ExcludeSmallObjects", BoolToInt(currentSettings.ExcludeSmallObjects));
            key.SetValue("SynchCollapseMode", (int)GetCollapseMode(currentSettings));
            SetRegistryValue(key, "SynchExcludeMEP", System.Convert.ToInt32(currentSettings.GetExcludeMEP()));
            // -1 stands for "no port" and round-trips, because the loader maps every non-positive
            // value to -1.
            key.SetValue("SynchPort", currentSettings.GetSynchPort());
            // Stored as culture-formatted text, matching the comma swap in LoadCurrentSettings.
            key.SetValue("MinimalSize", GetMinimalSize(currentSettings));
            CloseRegistryKey(key);
            return true;
        }

        /// <summary>
        /// Both fields are null until LoadSettings runs; the save, reset and getter methods
        /// dereference them directly or hand them back to callers.
        /// </summary>
        static Melravan.TwinMotion.Revit.ExportSettings currentSettings;
        static Melravan.TwinMotion.Revit.ExportSettings defaultSettings;

        /// <summary>
        /// RegistryKey.GetValue returns defaultValue only when the name is absent, not when the
        /// stored type differs from the type the caller expects.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetRegistryValueOrDefault(Microsoft.Win32.RegistryKey key, string name, object defaultValue)
        {
            return key.GetValue(name, defaultValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetRegistryValue(Microsoft.Win32.RegistryKey key, string name)
        {
            return key.GetValue(name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetRegistryValue(Microsoft.Win32.RegistryKey key, string name, object value)
        {
            key.SetValue(name, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Microsoft.Win32.RegistryKey OpenRegistrySubKey(Microsoft.Win32.RegistryKey key, string name, bool writable)
        {
            return key.OpenSubKey(name, writable);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CloseRegistryKey(Microsoft.Win32.RegistryKey key)
        {
            key.Close();
        }

        /// <summary>
        /// Convert.ToSingle throws FormatException for text it cannot parse, which the two loaders
        /// catch in different ways.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ParseFloatInvariant(string text, System.IFormatProvider provider)
        {
            return System.Convert.ToSingle(text, provider);
        }

        /// <summary>
        /// true gives 1 and false gives 0, the form the loaders test with "== 1".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int BoolToInt(bool value)
        {
            return System.Convert.ToInt32(value);
        }

        /// <summary>
        /// Accepts a bool, a number (nonzero is true) or the text "True"/"False" in any case; other
        /// text throws FormatException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ConvertToBool(object value)
        {
            return System.Convert.ToBoolean(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetBimInfo(Melravan.TwinMotion.Revit.ExportSettings settings, bool value)
        {
            settings.SetBimInfo(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetUseFullUV(Melravan.TwinMotion.Revit.ExportSettings settings, bool value)
        {
            settings.UseFullUV = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool GetUseFullUV(Melravan.TwinMotion.Revit.ExportSettings settings)
        {
            return settings.UseFullUV;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetCollapseMode(Melravan.TwinMotion.Revit.ExportSettings settings, Melravan.TwinMotion.Revit.ExportSettings.CollapseOption value)
        {
            settings.CollapseMode = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Melravan.TwinMotion.Revit.ExportSettings.CollapseOption GetCollapseMode(Melravan.TwinMotion.Revit.ExportSettings settings)
        {
            return settings.CollapseMode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetSyncTMObject(Melravan.TwinMotion.Revit.ExportSettings settings, bool value)
        {
            settings.SetSyncTMObject(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetExcludeSmallObjects(Melravan.TwinMotion.Revit.ExportSettings settings, bool value)
        {
            settings.ExcludeSmallObjects = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetExportDetail(Melravan.TwinMotion.Revit.ExportSettings settings, Melravan.TwinMotion.Revit.ExportSettings.DetailLevel value)
        {
            settings.ExportDetail = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetMinimalSize(Melravan.TwinMotion.Revit.ExportSettings settings)
        {
            return settings.GetMinimalSize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMinimalSize(Melravan.TwinMotion.Revit.ExportSettings settings, float value)
        {
            settings.SetMinimalSize(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetExportContent(Melravan.TwinMotion.Revit.ExportSettings settings, Melravan.TwinMotion.Revit.ExportSettings.ExportContentMode value)
        {
            settings.ExportContent = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetExportTextures(Melravan.TwinMotion.Revit.ExportSettings settings, Melravan.TwinMotion.Revit.ExportSettings.TextureExportMode value)
        {
            settings.ExportTextures = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetExportVegetation(Melravan.TwinMotion.Revit.ExportSettings settings, bool value)
        {
            settings.SetExportVegetation(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetExcludeMEP(Melravan.TwinMotion.Revit.ExportSettings settings, bool value)
        {
            settings.SetExcludeMEP(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetIncludeLinkedFiles(Melravan.TwinMotion.Revit.ExportSettings settings, bool value)
        {
            settings.SetIncludeLinkedFiles(value);
        }

        /// <summary>
        /// Returns null if LoadSettings has not run yet.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Melravan.TwinMotion.Revit.ExportSettings GetCurrentSettings()
        {
            return currentSettings;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Melravan.TwinMotion.Revit.ExportSettings GetDefaultSettings()
        {
            return defaultSettings;
        }

        /// <summary>
        /// Baseline for the current set; it differs from the default set in texture mode (Full),
        /// minimal size (0.05), detail (Low), small objects (not excluded) and collapse mode
        /// (Complete). It needs currentSettings to be non-null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ResetCurrentSettings()
        {
            currentSettings.ExportContent = Melravan.TwinMotion.Revit.ExportSettings.ExportContentMode.All;
            currentSettings.ExportTextures = Melravan.TwinMotion.Revit.ExportSettings.TextureExportMode.Full;
            currentSettings.SetExportVegetation(true);
            currentSettings.SetMinimalSize(0.05f);
            currentSettings.SetIncludeLinkedFiles(true);
            SetExportDetail(currentSettings, Melravan.TwinMotion.Revit.ExportSettings.DetailLevel.Low);
            SetExcludeSmallObjects(currentSettings, false);
            currentSettings.SetSyncTMMaterial(true);
            SetSyncTMObject(currentSettings, true);
            currentSettings.SetBimInfo(false);
            SetUseFullUV(currentSettings, false);
            SetCollapseMode(currentSettings, Melravan.TwinMotion.Revit.ExportSettings.CollapseOption.Complete);
            currentSettings.SetExcludeMEP(true);
            currentSettings.SetSynchPort(-1);
        }

        /// <summary>
        /// Baseline for the default set. ExcludeSmallObjects, the sync flags, BIM info, full UV and
        /// the port are not read back by LoadDefaultSettings, so they always keep these values
        /// after a load.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ResetDefaultSettings()
        {
            SetExportContent(defaultSettings, Melravan.TwinMotion.Revit.ExportSettings.ExportContentMode.All);
            SetExportTextures(defaultSettings, Melravan.TwinMotion.Revit.ExportSettings.TextureExportMode.Standard);
            SetExportVegetation(defaultSettings, true);
            SetMinimalSize(defaultSettings, 0.2f);
            defaultSettings.ExcludeSmallObjects = true;
            defaultSettings.SetIncludeLinkedFiles(true);
            defaultSettings.ExportDetail = Melravan.TwinMotion.Revit.ExportSettings.DetailLevel.Medium;
            defaultSettings.SetSyncTMMaterial(true);
            SetSyncTMObject(defaultSettings, true);
            defaultSettings.SetBimInfo(false);
            SetUseFullUV(defaultSettings, false);
            defaultSettings.CollapseMode = Melravan.TwinMotion.Revit.ExportSettings.CollapseOption.Instances;
            defaultSettings.SetExcludeMEP(true);
            defaultSettings.SetSynchPort(-1);
        }

        /// <summary>
        /// Relative to HKEY_CURRENT_USER and shared by all four load and save methods; the two sets
        /// are told apart only by their value names.
        /// </summary>
        static readonly string RegistryPath = @"Software\Twinmotion\RevitExporterv2";
    }
}
