/*
 * Revit command that opens the localized store URL through the shell; any exception is logged and
 * the command still returns Succeeded.
 */
using System;
using System.Diagnostics;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Diagnostics2;
using Localization;

namespace Melravan.TwinMotion.Revit
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class TwinmotionStoreAction : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			Result result = Result.Succeeded;
			try
			{
				string text = Localizer.GetLocalizedString("TOOLBAR_STORE_URL");
				// A missing or empty localized URL skips the launch without error.
				if (!string.IsNullOrEmpty(text))
				{
					Process.Start(text);
				}
			}
			catch (System.Exception ex)
			{
				// Failures from Process.Start end up here.
				Logger.LogException("NotifyUpdateForm linkLabel", ex);
			}
			return result;
		}
	}
}
