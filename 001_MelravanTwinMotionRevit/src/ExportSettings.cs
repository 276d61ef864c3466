using System.Runtime.CompilerServices;

using Autodesk.Revit.DB;

namespace Melravan.TwinMotion.Revit
{
    public partial class ExportSettings
    {
        private bool excludeSmallObjects = false;
        private float scale;
        private ExportContentMode exportContent;
        private TextureExportMode exportTextures;
        private CollapseOption collapseMode;
        private bool exportHiddenObjects;
        private bool exportMaterials;
        private DetailLevel exportDetail;
        private ExportFormat exportFormat;
        private bool exportLights;
        private bool exportCameras;
        private bool exportGroups;
        private bool useFullUV;
        private int decimalPlaces;
        private bool flipTextures;

        internal bool ExcludeSmallObjects
        {
            get { return excludeSmallObjects; }
            set { excludeSmallObjects = value; }
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal float GetScale()
        {
            return scale;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetScale(float value)
        {
            scale = value;
        }

        internal ExportContentMode ExportContent
        {
            get { return exportContent; }
            set { exportContent = value; }
        }

        internal TextureExportMode ExportTextures
        {
            get { return exportTextures; }
            set { exportTextures = value; }
        }

        internal CollapseOption CollapseMode
        {
            get { return collapseMode; }
            set { collapseMode = value; }
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal bool GetExportHiddenObjects()
        {
            return exportHiddenObjects;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetExportHiddenObjects(bool value)
        {
            exportHiddenObjects = value;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal bool GetExportMaterials()
        {
            return exportMaterials;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetExportMaterials(bool value)
        {
            exportMaterials = value;
        }

        internal DetailLevel ExportDetail
        {
            get { return exportDetail; }
            set { exportDetail = value; }
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal ExportFormat GetExportFormat()
        {
            return exportFormat;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetExportFormat(ExportFormat value)
        {
            exportFormat = value;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal bool GetExportLights()
        {
            return exportLights;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetExportLights(bool value)
        {
            exportLights = value;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal bool GetExportCameras()
        {
            return exportCameras;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetExportCameras(bool value)
        {
            exportCameras = value;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal bool GetExportGroups()
        {
            return exportGroups;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetExportGroups(bool value)
        {
            exportGroups = value;
        }

        internal bool UseFullUV
        {
            get { return useFullUV; }
            set { useFullUV = value; }
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal int GetDecimalPlaces()
        {
            return decimalPlaces;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetDecimalPlaces(int value)
        {
            decimalPlaces = value;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal bool GetFlipTextures()
        {
            return flipTextures;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetFlipTextures(bool value)
        {
            flipTextures = value;
        }
    }
}
