/*
 * A command whose Execute does nothing and always returns Succeeded, leaving the document
 * unchanged.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Melravan.TwinMotion.Revit;

namespace Melravan.TwinMotion.Revit
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class TwinmotionNoAction : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			return Result.Succeeded;
		}
	}
}
