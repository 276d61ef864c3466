// Stand-in for the Revit 2019 API: the custom export (CustomExporter, the export
// contexts and the render nodes). Export walks the view and calls the context in
// Revit's order.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.DB
{
    public interface IExportContext
    {
        bool Start();
        void Finish();
        bool IsCanceled();
        RenderNodeAction OnViewBegin(ViewNode node);
        void OnViewEnd(ElementId elementId);
        RenderNodeAction OnElementBegin(ElementId elementId);
        void OnElementEnd(ElementId elementId);
        RenderNodeAction OnInstanceBegin(InstanceNode node);
        void OnInstanceEnd(InstanceNode node);
        RenderNodeAction OnLinkBegin(LinkNode node);
        void OnLinkEnd(LinkNode node);
        RenderNodeAction OnFaceBegin(FaceNode node);
        void OnFaceEnd(FaceNode node);
        void OnRPC(RPCNode node);
        void OnLight(LightNode node);
        void OnMaterial(MaterialNode node);
        void OnPolymesh(PolymeshTopology node);
    }

    public interface IModelExportContext : IExportContext
    {
        RenderNodeAction OnCurve(CurveNode node);
        RenderNodeAction OnPolyline(PolylineNode node);
        RenderNodeAction OnPoint(PointNode node);
        void OnLineSegment(LineSegment segment);
        void OnPolylineSegments(PolylineSegments segments);
        void OnText(TextNode node);
    }

    public class RenderNode { public string NodeName { get; internal set; } = ""; }
    public class CameraInfo { }

    public class ViewNode : RenderNode
    {
        internal ViewNode(ElementId viewId) { ViewId = viewId; }
        public ElementId ViewId { get; }
        public int LevelOfDetail { get; set; }
        public CameraInfo GetCameraInfo() { return new CameraInfo(); }
    }

    public class GroupNode : RenderNode
    {
        internal ElementId SymbolId;
        internal Transform Transform;
        public ElementId GetSymbolId() { return SymbolId; }
        public Transform GetTransform() { return Transform; }
    }

    public class InstanceNode : GroupNode { }

    public class LinkNode : GroupNode
    {
        internal Document Document;
        public Document GetDocument() { return Document; }
    }

    public class ContentNode : RenderNode
    {
        internal Transform Transform;
        internal Asset Asset;
        public Transform GetTransform() { return Transform; }
        public Asset GetAsset() { return Asset; }
    }

    public class LightNode : ContentNode { }
    public class RPCNode : ContentNode { }
    public class MaterialNode : RenderNode { public ElementId MaterialId { get; internal set; } }
    public class FaceNode : RenderNode { }
    public class CurveNode : RenderNode { }
    public class PolylineNode : RenderNode { }
    public class PointNode : RenderNode { }
    public class TextNode : RenderNode { }
    public class LineSegment { }
    public class PolylineSegments { }

    public class PolymeshFacet
    {
        public PolymeshFacet(int v1, int v2, int v3) { V1 = v1; V2 = v2; V3 = v3; }
        public int V1 { get; }
        public int V2 { get; }
        public int V3 { get; }
    }

    public class PolymeshTopology
    {
        readonly IList<XYZ> points;
        readonly IList<UV> uvs;
        readonly IList<PolymeshFacet> facets;
        internal PolymeshTopology(IList<XYZ> points, IList<UV> uvs, IList<PolymeshFacet> facets) { this.points = points; this.uvs = uvs; this.facets = facets; }
        public int NumberOfPoints { get { return points.Count; } }
        public int NumberOfUVs { get { return uvs.Count; } }
        public int NumberOfFacets { get { return facets.Count; } }
        public IList<XYZ> GetPoints() { return points; }
        public IList<UV> GetUVs() { return uvs; }
        public IList<PolymeshFacet> GetFacets() { return facets; }
    }

    public class CustomExporter : IDisposable
    {
        readonly Document document;
        readonly IExportContext context;
        public CustomExporter(Document document, IExportContext context) { this.document = document; this.context = context; }
        /// <summary>
        /// Ignored by this stub, unlike Revit, where true makes the export stop when it hits an
        /// error.
        /// </summary>
        public bool ShouldStopOnError { get; set; } = true;
        /// <summary>
        /// Ignored here, so the stub never calls OnCurve, OnPolyline, OnPoint or OnText, unlike
        /// Revit, which reports such geometry to an IModelExportContext when this is true.
        /// </summary>
        public bool IncludeGeometricObjects { get; set; }
        /// <summary>
        /// Empty in this stub, unlike Revit, which frees the exporter's native resources here.
        /// </summary>
        public void Dispose() { }

        public void Export(View3D view)
        {
            if (!context.Start()) return;
            if (context.OnViewBegin(new ViewNode(view.Id)) == RenderNodeAction.Proceed)
                ExportElements(document);
            context.OnViewEnd(view.Id);
            context.Finish();
        }

        void ExportElements(Document doc)
        {
            foreach (Element element in doc.Model)
            {
                if (context.IsCanceled()) return;
                if (context.OnElementBegin(element.Id) == RenderNodeAction.Proceed)
                {
                    if (element is FamilyInstance)
                    {
                        InstanceNode node = new InstanceNode { NodeName = element.Name, SymbolId = element.GetTypeId(), Transform = ((Instance)element).GetTransform() };
                        if (context.OnInstanceBegin(node) == RenderNodeAction.Proceed)
                            ExportBoxes(((FamilyInstance)element).Symbol.Boxes);
                        context.OnInstanceEnd(node);
                    }
                    else if (element is RevitLinkInstance)
                    {
                        Document linked = ((RevitLinkInstance)element).Linked;
                        LinkNode node = new LinkNode { NodeName = element.Name, SymbolId = element.GetTypeId(), Transform = ((Instance)element).GetTransform(), Document = linked };
                        if (context.OnLinkBegin(node) == RenderNodeAction.Proceed)
                            ExportElements(linked);
                        context.OnLinkEnd(node);
                    }
                    else if (element is LightElement)
                        context.OnLight(new LightNode { NodeName = element.Name, Transform = ((Instance)element).GetTransform(), Asset = new Asset { Name = element.Name } });
                    else
                        ExportBoxes(element.Boxes);
                }
                context.OnElementEnd(element.Id);
            }
        }

        /// <summary>
        /// Passes each box straight to OnPolymesh and never calls OnFaceBegin or OnFaceEnd, unlike
        /// Revit, which wraps each face's mesh in those calls.
        /// </summary>
        void ExportBoxes(IEnumerable<Box> boxes)
        {
            foreach (Box box in boxes)
            {
                // Sent before every box, unlike Revit, which calls OnMaterial only when the
                // current material changes.
                context.OnMaterial(new MaterialNode { MaterialId = box.MaterialId });
                context.OnPolymesh(box.Tessellate());
            }
        }
    }
}
