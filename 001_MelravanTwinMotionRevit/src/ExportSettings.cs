/*
 * Holds the export options as private fields, each reached through either a property or a Get/Set
 * method pair, and every accessor only reads or overwrites its field with no validation,
 * conversion or link between options. Options are independent, so changing one never changes
 * another, and nothing forces any order of calls. A value stays as last set until overwritten
 * again.
 */
using System.Runtime.CompilerServices;

using Autodesk.Revit.DB;

namespace Melravan.TwinMotion.Revit
{
    public partial class ExportSettings
    {
        /// <summary>
        /// Explicitly false, which matches the default; every other field starts at its type
        /// default until set: 0 for the float, the int and the enum fields, and false for the
        /// flags.
        /// </summary>
        private bool excludeSmallObjects = false;
        /// <summary>
        /// Stored exactly as given, so negative or zero sizes are kept, and it is not tied to
        /// excludeSmallObjects: setting a size does not turn the exclusion on, nor does turning it
        /// off clear the size.
        /// </summary>
        private float minimalSize;
        private ExportContentMode exportContent;
        private TextureExportMode exportTextures;
        private CollapseOption collapseMode;
        private bool includeLinkedFiles;
        private bool exportVegetation;
        private DetailLevel exportDetail;
        private ExportFormat exportFormat;
        private bool syncTMMaterial;
        private bool syncTMObject;
        private bool bimInfo;
        private bool useFullUV;
        /// <summary>
        /// Kept as a plain int with no range check, so a value such as 70000 or -1 is stored
        /// unchanged.
        /// </summary>
        private int synchPort;
        private bool excludeMEP;

        internal bool ExcludeSmallObjects
        {
            get { return excludeSmallObjects; }
            set { excludeSmallObjects = value; }
        }

		/// <summary>
		/// NoInlining tells the JIT to keep this accessor a real call instead of inlining it at
		/// call sites; the value returned is the same either way.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal float GetMinimalSize()
        {
            return minimalSize;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetMinimalSize(float value)
        {
            minimalSize = value;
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
		internal bool GetIncludeLinkedFiles()
        {
            return includeLinkedFiles;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetIncludeLinkedFiles(bool value)
        {
            includeLinkedFiles = value;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal bool GetExportVegetation()
        {
            return exportVegetation;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetExportVegetation(bool value)
        {
            exportVegetation = value;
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
		internal bool GetSyncTMMaterial()
        {
            return syncTMMaterial;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetSyncTMMaterial(bool value)
        {
            syncTMMaterial = value;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal bool GetSyncTMObject()
        {
            return syncTMObject;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetSyncTMObject(bool value)
        {
            syncTMObject = value;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal bool GetBimInfo()
        {
            return bimInfo;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetBimInfo(bool value)
        {
            bimInfo = value;
        }

        internal bool UseFullUV
        {
            get { return useFullUV; }
            set { useFullUV = value; }
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal int GetSynchPort()
        {
            return synchPort;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetSynchPort(int value)
        {
            synchPort = value;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal bool GetExcludeMEP()
        {
            return excludeMEP;
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetExcludeMEP(bool value)
        {
            excludeMEP = value;
        }
    }
}
