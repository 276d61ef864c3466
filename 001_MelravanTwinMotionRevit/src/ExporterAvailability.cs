/*
 * Makes the command always available, whatever the document or selection, since IsCommandAvailable
 * returns true without checking its arguments.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Melravan.TwinMotion.Revit
{
    public class ExporterAvailability : IExternalCommandAvailability
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }
}
