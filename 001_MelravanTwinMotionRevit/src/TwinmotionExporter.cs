/*
 * Runs the Revit export command. Execute makes sure a 3D view is active, switching to one when it
 * can, and then opens a modal settings dialog that is given this exporter. StartExport prepares a
 * texture folder beside the destination, calls ExportView3D to walk the active 3D view with a
 * Revit CustomExporter, saves the scene and turns the outcome into an ExportResult. The dialog's
 * progress bar moves in fixed steps (10, 20, 90, 95, 100), and OnExportProgress fills the range
 * from 30 to 80 during the view walk. Before StartExport runs, Execute or the internal constructor
 * must set doc, UIDoc, uiApp and progressDialog.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Melravan.TwinMotion.Revit;
using Diagnostics2;
using Localization;
using RevitMaterialExport;

namespace Melravan.TwinMotion.Revit
{
	/// <summary>
	/// Manual transaction mode lets StartExport open and commit its own Transaction.
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class TwinmotionExporter : IExternalCommand, ITwinMotionExporter
	{
		private Autodesk.Revit.ApplicationServices.Application uiApp;

		private Autodesk.Revit.DB.Document doc;

		private UIDocument UIDoc;

		private ExportSettingsDialog progressDialog;

		/// <summary>
		/// Folder that receives textures for the current export; StartExport sets it to the
		/// destination directory plus "textures" or "tmp".
		/// </summary>
		internal string TexturesPath = "";

		public TwinmotionExporter()
		{
		}

		/// <summary>
		/// Binds the exporter to an existing dialog and document, so StartExport can run without
		/// Execute setting the fields.
		/// </summary>
		internal TwinmotionExporter(ExportSettingsDialog dialog, UIDocument uiDocument)
		{
			progressDialog = dialog;
			UIDoc = uiDocument;
			doc = uiDocument.Document;
			uiApp = doc.Application;
		}

		public UIDocument UIDocument
		{
			get { return UIDoc; }
		}

		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			uiApp = commandData.Application.Application;
			UIDoc = commandData.Application.ActiveUIDocument;
			doc = commandData.Application.ActiveUIDocument.Document;
			// When there is no active view or it is not 3D, switch to a 3D view from the document,
			// if one is found, before the check below.
			if (UIDoc.ActiveView == null || !(UIDoc.ActiveView is Autodesk.Revit.DB.View3D))
			{
				Autodesk.Revit.DB.View3D view3D = MaterialLibraryHelper.Find3DView(doc);
				if (view3D != null)
				{
					UIDoc.ActiveView = view3D;
				}
			}
			if (!MaterialLibraryHelper.IsThreeDViewActive(commandData.Application, null, true))
			{
				if (UIDoc == null)
				{
					MessageBox.Show(Localizer.GetLocalizedString("DLG_OPEN_DOCUMENT"), Localizer.GetLocalizedString("DLG_OPEN_DOCUMENT_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				else
				{
					MessageBox.Show(Localizer.GetLocalizedString("DLG_OPEN_3DVIEW"), Localizer.GetLocalizedString("DLG_OPEN_3DVIEW_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				return Result.Cancelled;
			}
			if (string.IsNullOrEmpty(GetSceneName()))
			{
				MessageBox.Show(Localizer.GetLocalizedString("DLG_SAVE_DOCUMENT"), Localizer.GetLocalizedString("DLG_SAVE_DOCUMENT_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			// Parenting the dialog to Revit's main window keeps it modal over that window.
			IWin32Window win = Control.FromHandle(Process.GetCurrentProcess().MainWindowHandle);
			progressDialog = new ExportSettingsDialog(this);
			progressDialog.ShowDialog(win);
			return Result.Cancelled;
		}

		public string GetSceneName()
		{
			// Returns the name the helper takes from the document path, or "scene" when the helper
			// yields none.
			if (MaterialLibraryHelper.TryGetFileNameWithoutExtension(doc.PathName, out var key))
			{
				return key;
			}
			return "scene";
		}

		public ExportResult StartExport(string destPath, ExportSettings exportData)
		{
			// Only an exactly empty path is rejected, and this happens before any transaction is
			// opened.
			if (string.Equals(destPath, string.Empty))
			{
				Logger.Log("ErrorReturned", "Invalid path");
				return ExportResult.NothingDone;
			}
			// One transaction covers the whole export, and it is committed after the catch block
			// whether the export succeeded or failed.
			Transaction transaction = new Transaction(doc);
			transaction.Start("Export");
			ExportResult exportResult = ExportResult.NothingDone;
			DocumentModel.SceneExporter sceneExporter = null;
			try
			{
				progressDialog.UpdateProgress(10);
				string directoryName = Path.GetDirectoryName(destPath);
				string texturesFolder = "textures";
				// Temp-only mode writes textures to "tmp" and deletes that folder after saving, so
				// a destination in folder D uses D\tmp instead of D\textures.
				if (exportData.ExportTextures == ExportSettings.TextureExportMode.SaveTexturesInTempFolderOnly)
				{
					texturesFolder = "tmp";
				}
				TexturesPath = directoryName + "\\" + texturesFolder;
				// Errors from creating the folder are only logged, and the export continues.
				try
				{
					// Every texture mode except the enum's zero value creates the folder and loads
					// the library paths.
					if (exportData.ExportTextures != 0)
					{
						Directory.CreateDirectory(TexturesPath);
						MaterialLibraryHelper.LoadLibraryPathsFromRegistry(directoryName);
					}
				}
				catch (Exception ex)
				{
					Logger.LogException("Texture CreateDirectory", ex);
				}
				MaterialLibraryHelper.FillExcludedCategories(doc.ActiveView, exportData.GetExcludeMEP());
				progressDialog.UpdateProgress(20);
				sceneExporter = new DocumentModel.SceneExporter(destPath);
				Autodesk.Revit.DB.View3D view3D = doc.ActiveView as Autodesk.Revit.DB.View3D;
				bool exported = false;
				if (view3D != null)
				{
					exported = ExportView3D(sceneExporter, sceneExporter.GetDocument(), doc, view3D, exportData);
				}
				else
				{
					Logger.Log("ErrorReturned", "No active 3D view found");
				}
				progressDialog.UpdateProgress(90);
				// Save code 1 gives AllDone. Any other code gives NothingDone when the scene
				// validates or the code is 0, and ErrorReturned otherwise. For example, code 2
				// with a scene that fails validation logs the code and returns ErrorReturned. If
				// the view walk failed, the result stays NothingDone.
				if (exported)
				{
					exported = false;
					int saveResult = sceneExporter.SaveScene(exportData.ExportTextures == ExportSettings.TextureExportMode.SaveTexturesInTempFolderOnly, exportData.CollapseMode, exportData.GetExportVegetation(), exportData.ExportDetail == ExportSettings.DetailLevel.ExportMinimalData);
					if (saveResult == 1)
					{
						exported = true;
					}
					if (!exported)
					{
						if ((sceneExporter.GetDocument() != null && sceneExporter.GetDocument().ValidateItems()) || saveResult == 0)
						{
							exportResult = ExportResult.NothingDone;
						}
						else
						{
							if (sceneExporter.GetDocument() == null)
							{
								Logger.Log("ErrorReturned", "Scene is null");
							}
							else
							{
								Logger.Log("ErrorReturned", "Save returned an error code " + saveResult);
							}
							exportResult = ExportResult.ErrorReturned;
						}
					}
					else
					{
						exportResult = ExportResult.AllDone;
					}
				}
				else
				{
					Logger.Log("ErrorReturned", "Export not completed");
				}
				progressDialog.UpdateProgress(95);
				// Attributes are reset to Normal first because Directory.Delete fails on read-only
				// files.
				if (exportData.ExportTextures == ExportSettings.TextureExportMode.SaveTexturesInTempFolderOnly && Directory.Exists(TexturesPath))
				{
					string[] files = Directory.GetFiles(TexturesPath);
					for (int i = 0; i < files.Length; i++)
					{
						FileInfo fileInfo = new FileInfo(files[i]);
						fileInfo.Attributes = FileAttributes.Normal;
					}
					Directory.Delete(TexturesPath, recursive: true);
				}
				sceneExporter.CloseExchange();
				// Setting the reference to null after closing stops the catch block from closing
				// the exporter a second time.
				sceneExporter = null;
				progressDialog.UpdateProgress(100);
			}
			catch (Exception exception)
			{
				// Any exception gives ErrorReturned, and the transaction below is still committed.
				Logger.LogException("StartExport", exception);
				exportResult = ExportResult.ErrorReturned;
				if (sceneExporter != null)
				{
					sceneExporter.CloseExchange();
				}
			}
			transaction.Commit();
			return exportResult;
		}

		/// <summary>
		/// Walks the given 3D view with a CustomExporter driven by ModelExportContext. Returns true
		/// only when Export completes without throwing.
		/// </summary>
		internal bool ExportView3D(DocumentModel.SceneExporter sceneExporter, SceneExport.SceneBuilder sceneBuilder, Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.View3D view3D, ExportSettings exportData)
		{
			RevitModelExport.ModelExportContext exportContext = new RevitModelExport.ModelExportContext(uiApp, sceneExporter, UIDoc, sceneBuilder, document, exportData);
			Autodesk.Revit.DB.CustomExporter customExporter = new Autodesk.Revit.DB.CustomExporter(document, exportContext);
			// Progress from the context goes to the dialog during the walk, and the handler is
			// removed on both the success path and the failure path.
			exportContext.progressCallback += OnExportProgress;
			try
			{
				exportContext.twinmotionExporter = this;
				// With ShouldStopOnError false, Revit keeps exporting past errors raised inside
				// the context.
				customExporter.ShouldStopOnError = false;
				customExporter.IncludeGeometricObjects = false;
				customExporter.Export(view3D);
				exportContext.progressCallback -= OnExportProgress;
				return true;
			}
			catch (Exception ex)
			{
				Logger.LogException("ExportView3D", ex);
			}
			finally
			{
				// The exporter is disposed whether Export succeeds or throws.
				customExporter.Dispose();
			}
			exportContext.progressCallback -= OnExportProgress;
			return false;
		}

		private void OnExportProgress(float percentage)
		{
			// Maps the walk's fraction from 0 to 1 onto 30 to 80 of the dialog's bar. For example,
			// 0.5 gives 30 + 25 = 55.
			progressDialog.UpdateProgress(30 + (int)(50f * percentage));
		}
	}
}
