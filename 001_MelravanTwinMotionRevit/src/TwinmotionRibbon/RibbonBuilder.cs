/*
 * Builds the Twinmotion tab in the Revit ribbon at startup. It picks the UI language from the
 * thread culture and falls back to English, then adds one panel with three push buttons. Each
 * button runs a command class in the add-in assembly and shows a PNG icon loaded from the assembly
 * folder. The created items are kept in static fields so that a handler on
 * Localizer.LanguageChanged can relabel the export button later. Any failure is shown in a message
 * box and the method returns false.
 */
using System;
using System.Text;

using Autodesk;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.IO;
using System.Resources;
using System.Security.Permissions;
using System.Windows.Media.Imaging;
using System.Windows;
using Melravan.TwinMotion.Revit;
using Melravan.TwinMotion.Revit.Properties;
using System.Threading;
using Localization;

namespace TwinmotionRibbon
{
    class RibbonBuilder
    {
        public static RibbonItem VisualizeItem;
        public static RibbonItem SettingsItem;
        public static RibbonItem ExportItem;

        internal static bool CreateRibbon(UIControlledApplication a)
        {
            try
            {
                // select language
                var locale = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToUpper();
                // The culture's two-letter code is uppercased before lookup, so "fr" is tried as
                // "FR"; if that code is not accepted, the UI falls back to "EN".
                if (!Localizer.SwitchLanguage(locale))
                {
                    Localizer.SwitchLanguage("EN");
                }

                a.CreateRibbonTab("Twinmotion");
                GetString("RIBBON_CATEGORY");

                RibbonPanel ribbonPanel = a.CreateRibbonPanel("Twinmotion", "TwinmotionPanel");

                // The last argument is the full class name that Revit loads from
                // ExporterApp.AssemblyPath and runs when the button is clicked.
                PushButtonData pushButtonData = new PushButtonData("VisualizeButton", GetString("TOOLBAR_VISUALIZE"), ExporterApp.AssemblyPath, "Melravan.TwinMotion.Revit.TwinmotionVisualize");
                pushButtonData.LargeImage = new BitmapImage(new Uri(Path.Combine(ExporterApp.AssemblyDirectory, "ICONE_VISUALIZE.png"), UriKind.Absolute));
                pushButtonData.Image = new BitmapImage(new Uri(Path.Combine(ExporterApp.AssemblyDirectory, "ICONE_VISUALIZE.png"), UriKind.Absolute));

                RibbonItem ribbonItem = ribbonPanel.AddItem(pushButtonData) as RibbonItem;
                RibbonBuilder.VisualizeItem = ribbonItem;
                string link = GetString("HELPLINK");

                // The help target is a localized string, so F1 on this button can open a different
                // page for each language.
                ribbonItem.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, link));

                pushButtonData = new PushButtonData("SettingsButton", GetString("TOOLBAR_SETTINGS"), ExporterApp.AssemblyPath, "Melravan.TwinMotion.Revit.TwinmotionSettings");
                pushButtonData.LargeImage = new BitmapImage(new Uri((Path.Combine(ExporterApp.AssemblyDirectory, "ICONE_SETTINGS.png")), UriKind.Absolute));
                pushButtonData.Image = new BitmapImage(new Uri(Path.Combine(ExporterApp.AssemblyDirectory, "ICONE_SETTINGS.png"), UriKind.Absolute));

                RibbonBuilder.SettingsItem = ribbonPanel.AddItem(pushButtonData);

                pushButtonData = new PushButtonData("ExportButton", GetString("TOOLBAR_EXPORT"), ExporterApp.AssemblyPath, "Melravan.TwinMotion.Revit.TwinmotionExporter");
                pushButtonData.LargeImage = new BitmapImage(new Uri(Path.Combine(ExporterApp.AssemblyDirectory, "ICONE_EXPORT.png"), UriKind.Absolute));
                pushButtonData.Image = new BitmapImage(new Uri(Path.Combine(ExporterApp.AssemblyDirectory, "ICONE_EXPORT.png"), UriKind.Absolute));

                RibbonBuilder.ExportItem = ribbonPanel.AddItem(pushButtonData);

                // The handler is attached only after all three items exist, so OnLanguageChanged
                // can use ExportItem. If any earlier step throws, no handler is attached.
                Localizer.LanguageChanged += OnLanguageChanged;

                return true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString(), GetString("RIBBON_CATEGORY"));
            }
            return false;
        }

        private static void OnLanguageChanged()
        {
            // Of the three buttons, only the export label is refreshed when the language changes.
            RibbonBuilder.ExportItem.ItemText = GetString("ExportButton.Text");
        }

        internal static string GetString(string key)
        {
            return Localizer.GetLocalizedString(key);
        }
    }
}
