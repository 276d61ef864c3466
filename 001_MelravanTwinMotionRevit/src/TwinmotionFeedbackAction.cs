/*
 * Opens the localized help link with the system's default handler when the string is not empty. A
 * failure to launch is only logged, and the command returns Succeeded in every case.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Diagnostics;
using Melravan.TwinMotion.Revit;
using Diagnostics2;
using Localization;

namespace Melravan.TwinMotion.Revit
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class TwinmotionFeedbackAction : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			Result result = Result.Succeeded;
			try
			{
				string text = Localizer.GetLocalizedString("HELPLINK");
				if (!string.IsNullOrEmpty(text))
				{
					Process.Start(text);
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("NotifyUpdateForm linkLabel", ex);
			}
			return result;
		}
	}
}
