/*
 * Revit command that opens the modal Twinmotion sync settings dialog, but only when a 3D view is
 * active. Otherwise it shows a localized warning, asking for a 3D view if a document is open or
 * for a document if none is, and returns Cancelled.
 */
using System.Diagnostics;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Localization;
using RevitMaterialExport;

namespace Melravan.TwinMotion.Revit
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class TwinmotionSettings : IExternalCommand
	{
		private Autodesk.Revit.ApplicationServices.Application _application;

		private Document _document;

		private UIDocument _uiDocument;

		private SynchSettingsForm _synchSettingsForm;

		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			Result result = Result.Failed;
			IWin32Window owner = null;
			_application = commandData.Application.Application;
			_uiDocument = commandData.Application.ActiveUIDocument;
			// With no open project ActiveUIDocument is null, so _document stays null and the
			// second warning branch below is reached.
			_document = _uiDocument != null ? _uiDocument.Document : null;
			if (MaterialLibraryHelper.IsThreeDViewActive(commandData.Application, null, false))
			{
				// Owning the dialog by Revit's main window keeps it modal to and in front of
				// Revit.
				owner = Control.FromHandle(Process.GetCurrentProcess().MainWindowHandle);
				_synchSettingsForm = new SynchSettingsForm(_document);
				_synchSettingsForm.ShowDialog(owner);
				// ShowDialog does not dispose the form when it closes, so it is disposed here.
				_synchSettingsForm.Dispose();
				result = Result.Succeeded;
			}
			else if (_uiDocument != null)
			{
				MessageBox.Show(Localizer.GetLocalizedString("DLG_OPEN_3DVIEW"), Localizer.GetLocalizedString("DLG_OPEN_3DVIEW_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				result = Result.Cancelled;
			}
			else
			{
				MessageBox.Show(Localizer.GetLocalizedString("DLG_OPEN_DOCUMENT"), Localizer.GetLocalizedString("DLG_OPEN_DOCUMENT_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				result = Result.Cancelled;
			}
			return result;
		}
	}
}
