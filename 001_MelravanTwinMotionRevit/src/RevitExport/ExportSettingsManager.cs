/*
 * Keeps two independent sets of exporter options, one for live sync and one for file export, in
 * static fields and round-trips them through a single per-user registry key. Each Load method
 * builds a fresh instance, applies hard-coded defaults through its Configure method, then
 * overwrites individual fields with any values found in the key. The matching Save method writes
 * the current fields back under different value names for each set, so the two sets never
 * overwrite each other. Load must run before the getters or Save methods are used.
 */
namespace RevitExport {
    using System;
    using System.Windows;
    using Melravan.TwinMotion.Revit;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.DB.Analysis;
    using Autodesk.Revit.UI.Events;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using Diagnostics;

    internal class ExportSettingsManager {
        private static readonly string RegistryKeyPath = "Software\\Twinmotion\\RevitExporterv2";
        /// <summary>
        /// Each Load call replaces these with a new instance, so any unsaved changes to the
        /// previous one are dropped.
        /// </summary>
        private static ExportSettings syncSettings;
        private static ExportSettings exportSettings;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static ExportSettings GetSyncSettings() {
            return syncSettings;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static ExportSettings GetExportSettings() {
            return exportSettings;
        }

        /// <summary>
        /// Export settings are loaded before sync settings, but neither load reads the other's
        /// fields, so this order has no effect on the results.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void LoadAllSettings() {

            LoadExportSettings();
            LoadSyncSettings();
        }

        /// <summary>
        /// This writes into whatever instance syncSettings holds, so it must run after that field
        /// is assigned. Inside LoadSyncSettings it runs right after construction. The registry
        /// values read next then override most of these defaults.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ConfigureSyncSettings() {


            syncSettings.ExportContent = ExportSettings.ExportContentMode.CurrentView;

            syncSettings.ExportTextures = ExportSettings.ExportTexturesMode.High;
            syncSettings.SetIncludeLinkedFiles(true);
            syncSettings.SetExportVegetation(true);
            syncSettings.SetMinimalSize(0.05f);

            syncSettings.ExportDetail = ExportSettings.ExportDetailLevel.Low;
            syncSettings.ExcludeSmallObjects = false;
            syncSettings.SetSyncTMMaterial(true);
            syncSettings.SetSyncTMObject(true);
            syncSettings.SetBimInfo(false);
            syncSettings.UseFullUV = false;

            syncSettings.CollapseMode = ExportSettings.CollapseModeType.ByFamily;
            syncSettings.SetExcludeMEP(true);
            syncSettings.SetSynchPort(-1);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool LoadSyncSettings() {
            RegistryKey key;

            syncSettings = new ExportSettings();

            ConfigureSyncSettings();

            // CreateSubKey creates the key if it is absent. That is what lets the later OpenSubKey
            // calls in the Save methods find it on a first run.
            key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath);
            try {

                // The saved detail level collapses to two choices: 0 gives Low and any other
                // integer gives High. When the value is missing, the fallback is Medium's integer,
                // which therefore also gives High unless that integer is 0.
                if ((int)key.GetValue("SynchDetail", (int)ExportSettings.ExportDetailLevel.Medium) == 0) {
                    syncSettings.ExportDetail = ExportSettings.ExportDetailLevel.Low;
                } else {
                    syncSettings.ExportDetail = ExportSettings.ExportDetailLevel.High;
                }

                // These casts expect DWORD values. If a value has another type, the cast throws
                // and the exception jumps to the catch. Fields not yet read keep the defaults from
                // ConfigureSyncSettings.
                syncSettings.ExcludeSmallObjects = (int)key.GetValue("ExcludeSmallObjects", 0) == 1;
                syncSettings.SetSyncTMMaterial((int)key.GetValue("SynchTMMaterial", 1) == 1);
                syncSettings.SetSyncTMObject((int)key.GetValue("SynchTMObject", 1) == 1);
                syncSettings.SetBimInfo((int)key.GetValue("SynchBimInfo", 0) == 1);

                syncSettings.UseFullUV = (int)key.GetValue("UseFullUV", 0) == 1;

                // Unlike ReadExportSettings, this stores and reads the enum integer with no
                // offset.
                syncSettings.CollapseMode = (ExportSettings.CollapseModeType)key.GetValue("SynchCollapseMode", (int)ExportSettings.CollapseModeType.ByObject);

                syncSettings.SetExcludeMEP((int)key.GetValue("SynchExcludeMEP", 1) == 1);

                int port;
                // The port is saved as an int and read back through its string form. A missing
                // value gives "", so TryParse fails and port stays 0. Example: 8080 is kept, while
                // 0, a negative number or a missing value all become -1.
                int.TryParse(key.GetValue("SynchPort", "").ToString(), out port);

                if (port > 0) {
                    syncSettings.SetSynchPort(port);
                } else
                    syncSettings.SetSynchPort(-1);

                object minSizeValue = key.GetValue("MinimalSize");
                if (minSizeValue != null) {

                    // A float passed to SetValue is stored as a string in the current culture's
                    // format, for example "0,05". Swapping the comma for a dot lets the invariant
                    // parse read it as 0.05.
                    float minSize = Convert.ToSingle(minSizeValue.ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                    syncSettings.SetMinimalSize(minSize);
                }

            } catch (Exception ex) {
                ErrorLogger.LogException("LoadSettings", ex);
            }

            // This is reached even after a logged exception, so the key is closed on both paths.
            key.Close();

            return true;
        }

        /// <summary>
        /// OpenSubKey returns null if the key does not exist, and then nothing is written. True is
        /// returned in every case. Export content, textures, linked files and vegetation are not
        /// persisted for sync.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool SaveSyncSettings() {
            RegistryKey key;

            key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath, true);

            if (key != null) {

                key.SetValue("SynchDetail", (int)syncSettings.ExportDetail);

                key.SetValue("SynchTMMaterial", Convert.ToInt32(syncSettings.GetSyncTMMaterial()));

                key.SetValue("SynchTMObject", Convert.ToInt32(syncSettings.GetSyncTMObject()));

                key.SetValue("SynchBimInfo", Convert.ToInt32(syncSettings.GetBimInfo()));
                key.SetValue("UseFullUV", Convert.ToInt32(syncSettings.UseFullUV));
                key.SetValue("ExcludeSmallObjects", Convert.ToInt32(syncSettings.ExcludeSmallObjects));
                key.SetValue("SynchCollapseMode", (int)syncSettings.CollapseMode);
                key.SetValue("SynchExcludeMEP", Convert.ToInt32(syncSettings.GetExcludeMEP()));
                key.SetValue("SynchPort", syncSettings.GetSynchPort());
                // The float is stored as a culture-formatted string, which is why the loader
                // normalises the decimal comma.
                key.SetValue("MinimalSize", syncSettings.GetMinimalSize());

                key.Close();
            }

            return true;
        }

        /// <summary>
        /// These are the export defaults. Any field not overridden by ReadExportSettings keeps the
        /// value set here, such as textures 0.2 minimal size when the registry has no value.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ConfigureExportSettings() {

            exportSettings.ExportContent = ExportSettings.ExportContentMode.CurrentView;
            exportSettings.SetMinimalSize(0.2f);
            exportSettings.ExportTextures = ExportSettings.ExportTexturesMode.Low;
            exportSettings.SetExportVegetation(true);
            exportSettings.SetIncludeLinkedFiles(true);
            exportSettings.ExportDetail = ExportSettings.ExportDetailLevel.Medium;
            exportSettings.ExcludeSmallObjects = true;
            exportSettings.SetSyncTMMaterial(true);
            exportSettings.SetSyncTMObject(true);
            exportSettings.UseFullUV = false;
            exportSettings.SetBimInfo(false);
            exportSettings.CollapseMode = ExportSettings.CollapseModeType.ByMaterial;
            exportSettings.SetExcludeMEP(true);
            exportSettings.SetSynchPort(-1);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool ReadExportSettings() {
            RegistryKey key;

            exportSettings = new ExportSettings();

            ConfigureExportSettings();

            key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath);

            // None of these casts is inside a try block. A value of an unexpected registry type
            // throws out of ReadExportSettings instead of being logged.
            int value = (int)key.GetValue("ExportContent", (int)ExportSettings.ExportContentMode.CurrentView);
            exportSettings.ExportContent = (ExportSettings.ExportContentMode)value;
            exportSettings.ExportTextures = (ExportSettings.ExportTexturesMode)key.GetValue("ExportTextures", (int)ExportSettings.ExportTexturesMode.Low);

            // The collapse mode is stored one higher than the enum integer and is decremented
            // here, with 0 as the floor. Example: enum 2 is saved as 3 and read back as 2. A
            // missing value falls back to ByFamily's integer minus 1, clamped at 0.
            value = (int)key.GetValue("CollapseMode", (int)ExportSettings.CollapseModeType.ByFamily) - 1;
            if (value < 0)
                value = 0;

            exportSettings.CollapseMode = (ExportSettings.CollapseModeType)value;

            exportSettings.ExportDetail = (ExportSettings.ExportDetailLevel)key.GetValue("ExportDetail", (int)ExportSettings.ExportDetailLevel.Medium);


            exportSettings.SetExcludeMEP((int)key.GetValue("ExportExcludeMEP", 1) == 1);

            // Bools given to SetValue are stored as "True" or "False" strings, which
            // Convert.ToBoolean parses. A missing value keeps the default.
            object includeLinked = key.GetValue("IncludeLinkedFiles");
            if (includeLinked != null)
                exportSettings.SetIncludeLinkedFiles(Convert.ToBoolean(includeLinked));

            object vegetation = key.GetValue("exportVegetation");
            if (vegetation != null) {
                exportSettings.SetExportVegetation(Convert.ToBoolean(vegetation));
            }

            // If the stored text cannot be parsed, the exception is swallowed and the 0.2 default
            // stays.
            try {
                object minSizeValue = key.GetValue("ExportMinimalSize");
                if (minSizeValue != null) {
                    exportSettings.SetMinimalSize(Convert.ToSingle(minSizeValue.ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture));
                }
            } catch (Exception) {
            }

            key.Close();

            return true;
        }

        /// <summary>
        /// This uses the same null-key behaviour and always returns true as SaveSyncSettings. Only
        /// the fields listed here are persisted for export.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool SaveExportSettings() {
            RegistryKey key;

            key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath, true);

            if (key != null) {
                key.SetValue("ExportContent", (int)exportSettings.ExportContent);

                key.SetValue("ExportTextures", (int)exportSettings.ExportTextures);

                key.SetValue("ExportDetail", (int)exportSettings.ExportDetail);

                key.SetValue("exportVegetation", exportSettings.GetExportVegetation());
                // The +1 here mirrors the -1 applied in ReadExportSettings.
                key.SetValue("CollapseMode", (int)exportSettings.CollapseMode + 1);
                key.SetValue("IncludeLinkedFiles", exportSettings.GetIncludeLinkedFiles());

                key.SetValue("ExportMinimalSize", exportSettings.GetMinimalSize());
                key.SetValue("ExportExcludeMEP", Convert.ToInt32(exportSettings.GetExcludeMEP()));

                key.Close();
            }

            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool LoadExportSettings() {
            return ReadExportSettings();
        }

        /// <summary>
        /// Both flags are constants and do not depend on any loaded setting.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsEnabled() {
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsDisabled() {
            return false;
        }
    }
}
