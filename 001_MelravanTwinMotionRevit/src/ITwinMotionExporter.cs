using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Attributes;
using System.Diagnostics;
using System.Security;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Diagnostics.Contracts;

namespace Melravan.TwinMotion.Revit
{
    /// <summary>
    /// Enumeration of API result of export
    /// </summary>
    public enum ExportResult
    {
        /// <summary>
        /// N/A
        /// </summary>
        None = 0,

        /// <summary>
        /// All done (OK)
        /// </summary>
        AllDone,

        /// <summary>
        /// Nothing done
        /// </summary>
        NothingDone,

        /// <summary>
        /// Error
        /// </summary>
        ErrorReturned,

        /// <summary>
        /// Twinmotion Application not found
        /// </summary>
        ViewerNotAvailable,

        /// <summary>
        /// Twinmotion error occured
        /// </summary>
        ViewerError,

        /// <summary>
        /// Process cancelled by Twinmotion
        /// </summary>
        ViewerCancel,

        /// <summary>
        /// Twinmotion is busy, cannot process
        /// </summary>
        ViewerBusy,

        /// <summary>
        /// Twinmotion is starting
        /// </summary>
        ViewerStarting,
    };

    /// <summary>
    /// Contract for the object that drives one export to Twinmotion and reports the outcome as an
    /// ExportResult value.
    /// </summary>
    public interface ITwinMotionExporter
    {
        /// <summary>
        /// Runs an export to the given path with the given settings; a failure is reported through
        /// one of the ExportResult values rather than a bool.
        /// </summary>
        ExportResult StartExport(string path, ExportSettings exportData);

        string GetSceneName();

        /// <summary>
        /// The Revit UI document that the export works on.
        /// </summary>
        UIDocument UIDocument { get; }
    }
}
