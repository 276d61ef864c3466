/*
 * Implements Revit's model export context callbacks for a scene export. Start prepares the thread
 * culture and counts the exportable elements, while the per-node callbacks let traversal pass
 * through without change. Start reads the document on top of m_docStack and the current selection
 * from m_UIDocument, so both must be set before the export begins. Element, face, instance, link
 * and view nodes return Proceed, curves, polylines and points return Skip, and IsCanceled always
 * reports false. The stack fields hold the current document, element and node, which the Current
 * properties read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.IFC;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.PointClouds;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;

using Melravan.TwinMotion.Revit;
using Diagnostics2;
using DocumentModel;
using ExportBase;
using MeshExport;

namespace RevitSceneExport
{
    internal class SceneExportContext : IModelExportContext
    {
        #region Members & internal classes
        private ElementId m_primaryElementId;
        private ElementId m_secondaryElementId;
        private Dictionary<int, string> m_materialIdToName;
        private ElementId m_invalidId;
        private Stack<Document> m_docStack;
        private Stack<ElementId> m_elemIdStack;
        private Stack<SceneNode> m_nodeStack;
        private Stack<Transform> m_transformStack;
        private Stack<Dictionary<int, MeshExporter>> m_meshExporterStack;
        private Stack<ICollection<ElementId>> m_selectionSetStack;
        private int m_iLayerNdx;
        private UIDocument m_UIDocument;
        private Document m_rootDoc;
        private SceneExporter m_sceneExporter;
        private ExportSettings m_exportSettings;
        private Category m_dummyCategory;
        private Dictionary<string, Asset> m_mapMaterialNameToAssetInfo;
        private Dictionary<string, string> m_exportedMaterials;
        private HashSet<long> m_loadedAssets;
        /// <summary>
        /// Assigned only in Start, from the element count or the fallback value.
        /// </summary>
        private int _exportFilters;
        private HashSet<ElementId> m_entitiesToExportIds;
        /// <summary>
        /// Static, so this map is shared by every SceneExportContext instance and outlives a single
        /// export.
        /// </summary>
        private static Dictionary<Document, Dictionary<Document, int>> m_hashMapDocumentToElementIdSequences = new Dictionary<Document, Dictionary<Document, int>>();

        /// <summary>
        /// Returns InvalidElementId when no element has been pushed, so callers need no empty-stack
        /// check.
        /// </summary>
        private ElementId CurrentElementId
        {
            get
            {
                if (m_elemIdStack.Count <= 0)
                    return ElementId.InvalidElementId;

                return m_elemIdStack.Peek();
            }
        }

        /// <summary>
        /// Looks up CurrentElementId in the document on top of m_docStack; Peek throws if that
        /// stack is empty.
        /// </summary>
        private Element CurrentElement
        {
            get
            {
                return m_docStack.Peek().GetElement(CurrentElementId);
            }
        }

        /// <summary>
        /// Gives null rather than an exception when m_nodeStack is empty.
        /// </summary>
        private SceneNode CurrentNode
        {
            get
            {
                if (m_nodeStack.Count <= 0)
                    return null;

                return m_nodeStack.Peek();
            }
        }
        #endregion // Members & internal classes

        #region Init
        public bool Start()
        {
            // Clones the culture so that only the decimal separator changes: a culture that writes
            // 1,5 then formats the value as 1.5. The new culture stays set on the thread after
            // Start returns.
            CultureInfo exportCulture = (CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            exportCulture.NumberFormat.NumberDecimalSeparator = ".";
            System.Threading.Thread.CurrentThread.CurrentCulture = exportCulture;

            // A null ActiveView is taken as a family document, which has no view to filter by, so
            // the whole document is collected; otherwise only elements visible in the active view
            // are collected.
            bool isFamilyDocument = m_docStack.Peek().ActiveView == null;

            FilteredElementCollector coll;
            if (isFamilyDocument)
                coll = new FilteredElementCollector(m_docStack.Peek());
            else
                coll = new FilteredElementCollector(m_docStack.Peek(), m_docStack.Peek().ActiveView.Id);
            // Keeps element instances and drops element types.
            coll.WhereElementIsNotElementType();

            try
            {
                ICollection<ElementId> selectedElements = m_UIDocument.Selection.GetElementIds();
                m_selectionSetStack.Push(selectedElements);
                IList<Element> elems = coll.ToElements();
                // ORing with 1 makes the value odd and never zero: 4 elements give 5, 7 give 7,
                // and 0 give 1.
                _exportFilters = elems.Count | 1;
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionDetails("MooExportContext:Start", ex);
                // If reading the selection or collecting elements fails, the error is logged and
                // the value falls back to 1, the same result as an empty collection.
                _exportFilters = 1;
            }
            // Returns true in both paths, so a failure above does not stop the export.
            return true;
        }
        #endregion // Init

        #region Export

        public void Finish()
        {
        }

        public void OnPolymesh(PolymeshTopology node)
        {
        }

        public void OnMaterial(Autodesk.Revit.DB.MaterialNode node)
        {
        }

        public RenderNodeAction OnViewBegin(Autodesk.Revit.DB.ViewNode node)
        {
            return RenderNodeAction.Proceed;
        }

        public void OnViewEnd(ElementId elementId) { }

        /// <summary>
        /// Gives the current element's name, or an empty string when the lookup yields null.
        /// </summary>
        private string getMATName()
        {
            Element elem = CurrentElement;

            if (elem != null)
                return elem.Name;

            return string.Empty;
        }

        public RenderNodeAction OnElementBegin(ElementId elementId)
        {
            return RenderNodeAction.Proceed;
        }
        public void OnElementEnd(ElementId elementId) { }

        public RenderNodeAction OnFaceBegin(FaceNode node)
        {
            return RenderNodeAction.Proceed;
        }
        public void OnFaceEnd(FaceNode node) { }

        public RenderNodeAction OnInstanceBegin(InstanceNode node)
        {
            return RenderNodeAction.Proceed;
        }
        public void OnInstanceEnd(InstanceNode node) { }

        public RenderNodeAction OnLinkBegin(LinkNode node)
        {
            return RenderNodeAction.Proceed;
        }
        public void OnLinkEnd(LinkNode node) { }

        public void OnLight(LightNode node)
        {
        }

        public void OnRPC(RPCNode node)
        {
        }

        public RenderNodeAction OnCurve(CurveNode node)
        {
            // Skip keeps curve geometry out of the export; polylines and points below are treated
            // the same way.
            return RenderNodeAction.Skip;
        }

        public RenderNodeAction OnPolyline(PolylineNode node)
        {
            return RenderNodeAction.Skip;
        }

        public RenderNodeAction OnPoint(PointNode node)
        {
            return RenderNodeAction.Skip;
        }

        public void OnLineSegment(LineSegment node)
        {
        }

        public void OnPolylineSegments(PolylineSegments node)
        {
        }

        public void OnText(TextNode node)
        {
        }

        public bool IsCanceled()
        {
            // Always false, so the export is never cancelled from here.
            return false;
        }

        #endregion // Export
    }
}
