namespace Melravan.TwinMotion.Revit
{
    public partial class ExportSettings
    {
        // The values are the indices of the dialogs' lists and the values in the registry.
        internal enum ExportContentMode
        {
            All = 0,
            Selection = 1,
        }

        internal enum TextureExportMode
        {
            None = 0,
            Standard = 1,
            Full = 1,
            AbsolutePath = 2,
            SaveTexturesInTempFolderOnly = 3,
        }

        // The dialogs list the modes from 1 on (list index + 1).
        internal enum CollapseOption
        {
            None = 0,
            AllByMaterial = 1,
            ByMaterial = 1,
            AllByObject = 2,
            ByType = 2,
            AllPerParameter = 3,
            Normal = 3,
            ByElement = 3,
            Instances = 4,
            Complete = 4,
            ByRoot = 4,
        }

        internal enum DetailLevel
        {
            Low = 0,
            Full = 0,
            Medium = 1,
            High = 2,
            Optimized = 2,
            ExportMinimalData = 3,
        }

        internal enum ExportFormat
        {
        }
    }
}
