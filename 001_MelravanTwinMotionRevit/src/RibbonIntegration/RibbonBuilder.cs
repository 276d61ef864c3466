/*
 * Builds a Twinmotion ribbon tab and panel with visualize, settings and export buttons, each bound
 * by class name to a command in this assembly and to an icon file next to it. The UI language is
 * loaded first so the button labels and help link come out localized. The created items are kept
 * in static fields, and OnLanguageChanged is added to Localizer.LanguageChanged so the export
 * label follows a later language switch. Any exception is shown in a message box and the method
 * returns false; success returns true.
 */
using System;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using System.Threading;
using Autodesk.Revit.UI;
using System.IO;
using System.Runtime.CompilerServices;
using Melravan.TwinMotion.Revit;

namespace RibbonIntegration
{
  internal class RibbonBuilder
  {
    public static RibbonItem VisualizeItem;

    public static RibbonItem SettingsItem;

    public static RibbonItem ExportItem;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool CreateRibbon(UIControlledApplication application)
    {
      try
      {
        // Same culture-then-EN fallback as the Localizer; once a language is set, later
        // GetLocalizedString calls do not reload it.
        if (!Localization.Localizer.SwitchLanguage((Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName).ToUpper()))
        {
          Localization.Localizer.SwitchLanguage("EN");
        }
        application.CreateRibbonTab("Twinmotion");
        Localization.Localizer.GetLocalizedString("RIBBON_CATEGORY");
        RibbonPanel ribbonPanel = application.CreateRibbonPanel("Twinmotion", "TwinmotionPanel");
        // Revit loads the named class from AssemblyPath and runs it when the button is clicked.
        PushButtonData pushButtonData = new PushButtonData("VisualizeButton", Localization.Localizer.GetLocalizedString("TOOLBAR_VISUALIZE"), ExporterApp.AssemblyPath, "Melravan.TwinMotion.Revit.TwinmotionVisualize")
        {
          LargeImage = new BitmapImage(new Uri(Path.Combine(ExporterApp.AssemblyDirectory, "ICONE_VISUALIZE.png"), UriKind.Absolute))
        };
        pushButtonData.Image = new BitmapImage(new Uri(Path.Combine(ExporterApp.AssemblyDirectory, "ICONE_VISUALIZE.png"), UriKind.Absolute));
        RibbonItem ribbonItem = ribbonPanel.AddItem(pushButtonData);
        RibbonBuilder.VisualizeItem = ribbonItem;
        // The help URL comes from the language file, so each language can point to its own page.
        string url = Localization.Localizer.GetLocalizedString("HELPLINK");
        ribbonItem.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, url));
        pushButtonData = new PushButtonData("SettingsButton", Localization.Localizer.GetLocalizedString("TOOLBAR_SETTINGS"), ExporterApp.AssemblyPath, "Melravan.TwinMotion.Revit.TwinmotionSettings");
        pushButtonData.LargeImage = new BitmapImage(new Uri(Path.Combine(ExporterApp.AssemblyDirectory, "ICONE_SETTINGS.png"), UriKind.Absolute));
        pushButtonData.Image = new BitmapImage(new Uri(Path.Combine(ExporterApp.AssemblyDirectory, "ICONE_SETTINGS.png"), UriKind.Absolute));
        RibbonBuilder.SettingsItem = ribbonPanel.AddItem(pushButtonData);
        pushButtonData = new PushButtonData("ExportButton", Localization.Localizer.GetLocalizedString("TOOLBAR_EXPORT"), ExporterApp.AssemblyPath, "Melravan.TwinMotion.Revit.TwinmotionExporter");
        pushButtonData.LargeImage = new BitmapImage(new Uri(Path.Combine(ExporterApp.AssemblyDirectory, "ICONE_EXPORT.png"), UriKind.Absolute));
        pushButtonData.Image = new BitmapImage(new Uri(Path.Combine(ExporterApp.AssemblyDirectory, "ICONE_EXPORT.png"), UriKind.Absolute));
        RibbonBuilder.ExportItem = ribbonPanel.AddItem(pushButtonData);
        // The handler is added to any existing subscribers rather than replacing them, and only
        // after ExportItem is set.
        Localization.Localizer.LanguageChanged = (Action)Delegate.Combine(Localization.Localizer.LanguageChanged, new Action(RibbonBuilder.OnLanguageChanged));
        return true;
      }
      catch (Exception ex)
      {
        // The caption is localized when a language loaded; otherwise the raw key is shown.
        MessageBox.Show(ex.ToString(), Localization.Localizer.GetLocalizedString("RIBBON_CATEGORY"));
      }
      return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void OnLanguageChanged()
    {
      // Only the export button is relabelled; the visualize and settings labels keep the language
      // they were created with. A missing key shows the key text itself.
      RibbonBuilder.ExportItem.ItemText = Localization.Localizer.GetLocalizedString("ExportButton.Text");
    }
  }
}
