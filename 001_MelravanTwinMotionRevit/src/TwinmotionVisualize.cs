/*
 * A Revit command that checks that a 3D view is active, synchronizes it with the viewer and
 * reports any result other than AllDone in a localized message box. Synchronize opens a synch
 * session, runs two CustomExporter passes over the view (a pre-pass, then the model export) into
 * one SceneExporter, then sends the scene with the handles of deleted elements. The document's
 * history is cleared only when the viewer accepts the scene. The exchange is closed on every path,
 * including after an exception.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Windows.Forms;
using DalnoRo.Framework.Mootools;
using Diagnostics2;
using Localization;
using ObjectHandles;
using RevitMaterialExport;

namespace Melravan.TwinMotion.Revit
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class TwinmotionVisualize : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			UIDocument uiDocument = commandData.Application.ActiveUIDocument;
			if (!MaterialLibraryHelper.IsThreeDViewActive(commandData.Application, null, true))
			{
				// With no active document the user is asked to open one, otherwise to open a 3D
				// view; the title key is the message key with _TITLE appended.
				string key = uiDocument == null ? "DLG_OPEN_DOCUMENT" : "DLG_OPEN_3DVIEW";
				MessageBox.Show(Localizer.GetLocalizedString(key), Localizer.GetLocalizedString(key + "_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return Result.Cancelled;
			}
			SynchSettingsForm.Document = uiDocument.Document;
			ExportResult result = Synchronize(commandData.Application.Application, uiDocument, Export.ExportSettingsStore.GetCurrentSettings());
			if (result != ExportResult.AllDone)
			{
				// The message key comes from the enum name, so ViewerNotAvailable gives
				// DLG_VISUALIZE_VIEWERNOTAVAILABLE.
				MessageBox.Show(Localizer.GetLocalizedString("DLG_VISUALIZE_" + result.ToString().ToUpper()), Localizer.GetLocalizedString("DLG_VISUALIZE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			return result == ExportResult.AllDone ? Result.Succeeded : Result.Failed;
		}

		/// <summary>
		/// Sends the active 3D view to Twinmotion: all of it when Twinmotion asks for a full
		/// resynch, else what the history of the document holds since the last synch.
		/// </summary>
		internal static ExportResult Synchronize(Autodesk.Revit.ApplicationServices.Application application, UIDocument uiDocument, ExportSettings settings)
		{
			Document document = uiDocument.Document;
			View3D view = (View3D)document.ActiveView;
			DocumentModel.SceneExporter sceneExporter = new DocumentModel.SceneExporter("");
			int status = 0;
			long[] knownIds = null;
			long[] removedIds = null;
			// A document without history asks for a reset, that is a full resynch; the session id
			// is the hash of the document path, so reopening the same file gives the same session.
			C3DIo.ExchangeError error = sceneExporter.BeginSync(!EventManager.DocumentHasHistory(document), ref status, ref knownIds, ref removedIds, document.PathName.GetHashCode(), settings.CollapseMode, settings.GetSynchPort(), settings.GetBimInfo());
			if (error != C3DIo.ExchangeError.EXCHANGE_OK)
			{
				sceneExporter.CloseExchange();
				// ExchangeError lists the viewer's answers in the order of ExportResult's Viewer* values.
				return ExportResult.ViewerNotAvailable + (int)error - 1;
			}
			// Stays ErrorReturned unless RunSync returns 1, so an exception and a rejected scene
			// both report an error.
			ExportResult result = ExportResult.ErrorReturned;
			try
			{
				EventManager.LoadTrackedElements(document);
				MaterialLibraryHelper.FillExcludedCategories(view, settings.GetExcludeMEP());
				// The pre-pass runs to completion before the model export begins, and both passes
				// write into the same sceneExporter.
				using (CustomExporter prePass = new CustomExporter(document, new RevitTwinMotionExport.PrePassExportContext(uiDocument, document, sceneExporter, settings)))
					prePass.Export(view);
				using (CustomExporter export = new CustomExporter(document, new RevitModelExport.ModelExportContext(application, sceneExporter, uiDocument, sceneExporter.GetDocument(), document, settings)))
					export.Export(view);
				// Deleted element ids are turned into mesh handles, the form in which RunSync
				// receives them for removal.
				long[] deletedIds = EventManager.GetDeletedElements(document).Select(id => GuidFactory.GetInstance().BuildMeshHandle(id)).ToArray();
				bool incremental = sceneExporter.GetSyncState() == DocumentModel.SceneExporter.SyncState.ONLY_MODIFIED;
				if (sceneExporter.RunSync(false, incremental, false, deletedIds) == 1)
				{
					result = ExportResult.AllDone;
					// History is flushed only after success, so a failed synch leaves the changes
					// for the next incremental one.
					EventManager.FlushDocumentHistory(document);
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("Synchronize", ex);
			}
			sceneExporter.EndSync();
			sceneExporter.CloseExchange();
			return result;
		}
	}
}
