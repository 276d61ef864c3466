using System;
using System.Runtime.CompilerServices;
using System.Security;

namespace Export
{
    internal class ExportSettingsStore
    {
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
            ResetDefaultSettings();

            key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryPath);
            defaultSettings.ExportContent = (Melravan.TwinMotion.Revit.ExportSettings.ExportContentMode)key.GetValue("ExportContent", 0);
            defaultSettings.ExportTextures = (Melravan.TwinMotion.Revit.ExportSettings.TextureExportMode)key.GetValue("ExportTextures", Melravan.TwinMotion.Revit.ExportSettings.TextureExportMode.Standard);
            var collapseMode = (int)GetRegistryValueOrDefault(key, "CollapseMode", Melravan.TwinMotion.Revit.ExportSettings.CollapseOption.Complete);

            if (collapseMode < 0)
            {
                collapseMode = 0;
            }
            defaultSettings.CollapseMode = (Melravan.TwinMotion.Revit.ExportSettings.CollapseOption)collapseMode;
            defaultSettings.ExportDetail = (Melravan.TwinMotion.Revit.ExportSettings.DetailLevel)key.GetValue("ExportDetail", Melravan.TwinMotion.Revit.ExportSettings.DetailLevel.Medium);

            SetExcludeMep(defaultSettings, (int)key.GetValue("ExportExcludeMEP", 1) == 1);

            var includeLinkedFiles = key.GetValue("IncludeLinkedFiles");
            if (includeLinkedFiles != null)
                SetIncludeLinkedFiles(defaultSettings, System.Convert.ToBoolean(includeLinkedFiles));

            var vegetation = key.GetValue("exportVegetation");
            if (vegetation != null)
                SetExportVegetation(defaultSettings, ConvertToBool(vegetation));

            try
            {
                var minimalSize = key.GetValue("ExportMinimalSize");
                if (minimalSize != null)
                    SetMinimalSize(defaultSettings, ParseFloatInvariant(minimalSize.ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture));
            }
            catch (Exception) { }
            key.Close();
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool SaveDefaultSettings()
        {
            Microsoft.Win32.RegistryKey key = null;
            key = (Microsoft.Win32.RegistryKey)OpenRegistrySubKey(Microsoft.Win32.Registry.CurrentUser, RegistryPath, true);
            if (key == null)
                return true;

            key.SetValue("ExportContent", (int)defaultSettings.ExportContent);
            key.SetValue("CollapseMode", (int)defaultSettings.CollapseMode);
            key.SetValue("IncludeLinkedFiles", defaultSettings.GetIncludeLinkedFiles());
            key.SetValue("ExportTextures", (int)defaultSettings.ExportTextures);
            key.SetValue("ExportDetail", (int)defaultSettings.ExportDetail);
            key.SetValue("ExportMinimalSize", GetMinimalSize(defaultSettings));
            key.SetValue("ExportExcludeMEP", BoolToInt(defaultSettings.GetExcludeMEP()));
            key.SetValue("exportVegetation", defaultSettings.GetExportVegetation());

            CloseRegistryKey(key);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool LoadCurrentSettings()
        {
            Microsoft.Win32.RegistryKey key = null;
            currentSettings = new Melravan.TwinMotion.Revit.ExportSettings();
            ResetCurrentSettings();

            key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryPath);
            try
            {
                if ((int)GetRegistryValueOrDefault(key, "SynchDetail", Melravan.TwinMotion.Revit.ExportSettings.DetailLevel.Medium) != 0)
                {
                    currentSettings.ExportDetail = Melravan.TwinMotion.Revit.ExportSettings.DetailLevel.High;
                }
                else
                {
                    currentSettings.ExportDetail = Melravan.TwinMotion.Revit.ExportSettings.DetailLevel.Low;
                }

                currentSettings.ExcludeSmallObjects = (int)GetRegistryValueOrDefault(key, "ExcludeSmallObjects", 0) == 1;

                currentSettings.SetSyncTMMaterial((int)GetRegistryValueOrDefault(key, "SynchTMMaterial", 1) == 1);
                currentSettings.SetSyncTMObject((int)key.GetValue("SynchTMObject", 1) == 1);
                SetBimInfo(currentSettings, (int)GetRegistryValueOrDefault(key, "SynchBimInfo", 0) == 1);
                SetUseFullUV(currentSettings, (int)key.GetValue("UseFullUV", 0) == 1);
                SetCollapseMode(currentSettings, (Melravan.TwinMotion.Revit.ExportSettings.CollapseOption)key.GetValue("SynchCollapseMode", Melravan.TwinMotion.Revit.ExportSettings.CollapseOption.ByMaterial));
                currentSettings.SetExcludeMEP((int)key.GetValue("SynchExcludeMEP", 1) == 1);

                int i = -1;
                int.TryParse(GetRegistryValueOrDefault(key, "SynchPort", "").ToString(), out i);
                if (i > 0)
                    currentSettings.SetSynchPort(i);
                else
                    currentSettings.SetSynchPort(-1);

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

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool SaveCurrentSettings()
        {
            Microsoft.Win32.RegistryKey key = null;

            key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryPath, true);
            if (key == null)
                return true;

            key.SetValue("SynchDetail", (int)currentSettings.ExportDetail);
            key.SetValue("SynchTMMaterial", System.Convert.ToInt32(currentSettings.GetSyncTMMaterial()));
            key.SetValue("SynchTMObject", BoolToInt(currentSettings.GetSyncTMObject()));
            key.SetValue("SynchBimInfo", System.Convert.ToInt32(currentSettings.GetBimInfo()));
            key.SetValue("UseFullUV", BoolToInt(GetUseFullUV(currentSettings)));
            SetRegistryValue(key, "ExcludeSmallObjects", BoolToInt(currentSettings.ExcludeSmallObjects));
            key.SetValue("SynchCollapseMode", (int)GetCollapseMode(currentSettings));
            SetRegistryValue(key, "SynchExcludeMEP", System.Convert.ToInt32(currentSettings.GetExcludeMEP()));
            key.SetValue("SynchPort", currentSettings.GetSynchPort());
            key.SetValue("MinimalSize", GetMinimalSize(currentSettings));
            CloseRegistryKey(key);
            return true;
        }

        static Melravan.TwinMotion.Revit.ExportSettings currentSettings;
        static Melravan.TwinMotion.Revit.ExportSettings defaultSettings;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetRegistryValueOrDefault(object a, object d, object f)
        {
            return ((Microsoft.Win32.RegistryKey)a).GetValue((string)d, f);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetRegistryValue(object a, object d)
        {
            return ((Microsoft.Win32.RegistryKey)a).GetValue((string)d);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetRegistryValue(object a, object d, object f)
        {
            ((Microsoft.Win32.RegistryKey)a).SetValue((string)d, f);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object OpenRegistrySubKey(object a, object d, bool f)
        {
            return ((Microsoft.Win32.RegistryKey)a).OpenSubKey((string)d, f);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CloseRegistryKey(object a)
        {
            ((Microsoft.Win32.RegistryKey)a).Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ParseFloatInvariant(object a, object d)
        {
            return System.Convert.ToSingle((string)a, (System.IFormatProvider)d);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int BoolToInt(bool a)
        {
            return System.Convert.ToInt32(a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ConvertToBool(object a)
        {
            return System.Convert.ToBoolean(a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetBimInfo(object a, bool value)
        {
            ((Melravan.TwinMotion.Revit.ExportSettings)a).SetBimInfo(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetUseFullUV(object a, bool value)
        {
            ((Melravan.TwinMotion.Revit.ExportSettings)a).UseFullUV = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool GetUseFullUV(object a)
        {
            return ((Melravan.TwinMotion.Revit.ExportSettings)a).UseFullUV;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetCollapseMode(object a, Melravan.TwinMotion.Revit.ExportSettings.CollapseOption value)
        {
            ((Melravan.TwinMotion.Revit.ExportSettings)a).CollapseMode = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Melravan.TwinMotion.Revit.ExportSettings.CollapseOption GetCollapseMode(object a)
        {
            return ((Melravan.TwinMotion.Revit.ExportSettings)a).CollapseMode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetSynchTmObject(object a, bool value)
        {
            ((Melravan.TwinMotion.Revit.ExportSettings)a).SetSyncTMObject(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetExcludeSmallObjects(object a, bool value)
        {
            ((Melravan.TwinMotion.Revit.ExportSettings)a).ExcludeSmallObjects = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetExportDetail(object a, Melravan.TwinMotion.Revit.ExportSettings.DetailLevel value)
        {
            ((Melravan.TwinMotion.Revit.ExportSettings)a).ExportDetail = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetMinimalSize(object a)
        {
            return ((Melravan.TwinMotion.Revit.ExportSettings)a).GetMinimalSize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMinimalSize(object a, float value)
        {
            ((Melravan.TwinMotion.Revit.ExportSettings)a).SetMinimalSize(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetExportContent(object a, Melravan.TwinMotion.Revit.ExportSettings.ExportContentMode value)
        {
            ((Melravan.TwinMotion.Revit.ExportSettings)a).ExportContent = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetExportTextures(object a, Melravan.TwinMotion.Revit.ExportSettings.TextureExportMode value)
        {
            ((Melravan.TwinMotion.Revit.ExportSettings)a).ExportTextures = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetExportVegetation(object a, bool value)
        {
            ((Melravan.TwinMotion.Revit.ExportSettings)a).SetExportVegetation(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetExcludeMep(object a, bool value)
        {
            ((Melravan.TwinMotion.Revit.ExportSettings)a).SetExcludeMEP(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetIncludeLinkedFiles(object a, bool value)
        {
            ((Melravan.TwinMotion.Revit.ExportSettings)a).SetIncludeLinkedFiles(value);
        }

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
            SetSynchTmObject(currentSettings, true);
            currentSettings.SetBimInfo(false);
            SetUseFullUV(currentSettings, false);
            SetCollapseMode(currentSettings, Melravan.TwinMotion.Revit.ExportSettings.CollapseOption.Complete);
            currentSettings.SetExcludeMEP(true);
            currentSettings.SetSynchPort(-1);
        }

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
            SetSynchTmObject(defaultSettings, true);
            defaultSettings.SetBimInfo(false);
            SetUseFullUV(defaultSettings, false);
            defaultSettings.CollapseMode = Melravan.TwinMotion.Revit.ExportSettings.CollapseOption.Instances;
            defaultSettings.SetExcludeMEP(true);
            defaultSettings.SetSynchPort(-1);
        }

        static readonly string RegistryPath = @"Software\Twinmotion\RevitExporterv2";
    }
}
