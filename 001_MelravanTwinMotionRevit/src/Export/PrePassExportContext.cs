/*
 * Runs a name-only pass over a model export traversal and gathers no geometry or materials. It
 * builds a map from numeric handles to display names for the host root, 3D views, elements, links,
 * lights and RPC nodes. The constructor seeds the map with a root handle. Start pushes the user
 * selection. OnElementBegin/End, OnLinkBegin/End and the instance, light and RPC callbacks keep
 * the document, element and selection stacks balanced and update the counters used in each handle.
 * Finish compares the map with the keys stored in DocumentCache for the host, stores the new key
 * set, records vanished keys as pinned, and publishes the map through the static exportedNames.
 */
namespace Melravan.TwinMotion.Revit.Export
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using Melravan.TwinMotion.Revit;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Application;
    using ObjectHandles;
    using DocumentModel;
    using SceneExport;

    /// <summary>
    /// Export context whose callbacks only record names. Handles come from
    /// GuidFactory.BuildHandle(kind, id, index), so the same kind, id and index always map to the
    /// same key, and the first name recorded for a key is kept.
    /// </summary>
    internal class PrePassExportContext : IModelExportContext
    {
        /// <summary>
        /// Per-element counter mixed into handles. OnElementBegin resets it to linkIndex, and each
        /// instance, light or RPC node raises it by one, so repeated nodes inside one element get
        /// distinct handles.
        /// </summary>
        private int instanceIndex;

        private UIDocument uiDocument;

        private Document document;

        private SceneExporter sceneExporter;

        private ExportSettings exportSettings;

        /// <summary>
        /// Handle-to-name map for this pass. Every add is guarded by ContainsKey, so duplicates
        /// keep their first name.
        /// </summary>
        private Dictionary<long, string> names;
        /// <summary>
        /// Ids of elements skipped in OnElementBegin by their category id. OnViewEnd matches their
        /// names against 3D view names.
        /// </summary>
        private HashSet<ElementId> cameraIds;

        /// <summary>
        /// Top is the document being traversed: the host at the bottom, plus one entry per link
        /// entered.
        /// </summary>
        private Stack<Document> documents;
        /// <summary>
        /// Ids of the elements currently open. OnElementBegin pushes and OnElementEnd pops.
        /// </summary>
        private Stack<ElementId> elementIds;

        /// <summary>
        /// Static, so it outlives this context. For each host document it maps link instance id to
        /// link index, which lets later passes reuse the same index for the same link instance.
        /// </summary>
        private static Dictionary<Document, Dictionary<int, int>> linkIndices = new Dictionary<Document, Dictionary<int, int>>();

        /// <summary>
        /// Zero while in the host, and the index of the current link while inside one. OnLinkEnd
        /// resets it to zero.
        /// </summary>
        private int linkIndex;

        /// <summary>
        /// Static result of the most recent Finish. It is the same dictionary object as that pass's
        /// names map.
        /// </summary>
        private static Dictionary<long, string> exportedNames = new Dictionary<long, string>();

        /// <summary>
        /// Selection sets, one per document level, pushed only in ExportVisibleInViewOnly mode.
        /// </summary>
        private Stack<ICollection<ElementId>> selections;

        /// <summary>
        /// Outermost open element or link instance found selected. While it is set, all of its
        /// descendants count as selected without being looked up.
        /// </summary>
        private ElementId selectedRootId;

        /// <summary>
        /// First element found hidden or excluded. It is assigned only while it is still invalid.
        /// </summary>
        private ElementId hiddenRootId;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ElementId GetCurrentElementId()
        {
            // With no open element, for example a light reached outside any element, this returns
            // InvalidElementId.
            if (this.elementIds.Count > 0)
            {
                return this.elementIds.Peek();
            }

            return ElementId.InvalidElementId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Element GetCurrentElement()
        {
            return this.documents.Peek().GetElement(this.GetCurrentElementId());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal PrePassExportContext(Autodesk.Revit.ApplicationServices.Application application, SceneExporter sceneExporter, UIDocument activeUiDocument, SceneBuilder scene, Document hostDocument, ExportSettings settings)
        {
            long key = default;
            View3D view;
            this.names = new Dictionary<long, string>();
            this.cameraIds = new HashSet<ElementId>();
            this.documents = new Stack<Document>();
            this.elementIds = new Stack<ElementId>();
            this.selections = new Stack<ICollection<ElementId>>();
            this.selectedRootId = ElementId.InvalidElementId;
            this.hiddenRootId = ElementId.InvalidElementId;
            this.document = hostDocument;
            this.sceneExporter = sceneExporter;
            this.exportSettings = settings;
            this.uiDocument = activeUiDocument;
            this.documents.Push(hostDocument);
            // Root handle source, in order: the site location id, then a 3D view id, then a hash
            // of the document path. instanceIndex is still 0 here.
            key = 0L;
            if (hostDocument.SiteLocation != null)
            {
                key = ObjectHandles.GuidFactory.GetInstance().BuildHandle(ObjectHandles.GuidFactory.GuidKind.revit_root_element, hostDocument.SiteLocation.Id.IntegerValue, this.instanceIndex);
            }
            else
            {
                view = RevitMaterialExport.MaterialLibraryHelper.Find3DView(hostDocument);
                if (view != null)
                {
                    key = ObjectHandles.GuidFactory.GetInstance().BuildHandle(ObjectHandles.GuidFactory.GuidKind.revit_root_element, view.Id.IntegerValue, this.instanceIndex);
                }
                else
                {
                    key = ObjectHandles.GuidFactory.GetInstance().BuildHandle(ObjectHandles.GuidFactory.GuidKind.revit_root_element, hostDocument.PathName.GetHashCode(), this.instanceIndex);
                }
            }

            if (!this.names.ContainsKey(key))
            {
                this.names.Add(key, hostDocument.PathName);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Start()
        {
            CultureInfo cultureInfo;
            FilteredElementCollector collector;
            ICollection<ElementId> selection;
            // The current culture is cloned first so the number format can be edited. The "."
            // decimal separator stays on this thread after the export.
            cultureInfo = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            cultureInfo.NumberFormat.NumberDecimalSeparator = ".";
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            if (this.documents.Peek().ActiveView != null)
            {
                collector = new FilteredElementCollector(this.documents.Peek(), this.documents.Peek().ActiveView.Id);
            }
            else
            {
                collector = new FilteredElementCollector(this.documents.Peek());
            }

            collector.WhereElementIsNotElementType();
            try
            {
                // OnElementBegin peeks this stack in the same mode. If reading the selection
                // throws, the error is only logged and Start still returns true.
                if (this.exportSettings.ExportContent == ExportSettings.ExportContentMode.ExportVisibleInViewOnly)
                {
                    selection = this.uiDocument.Selection.GetElementIds();
                    this.selections.Push(selection);
                }
            }
            catch (Exception ex)
            {
                Diagnostics2.Logger.LogException("MooPrePassExportContext:Start", ex);
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Finish()
        {
            Dictionary<long, string> newNames;
            HashSet<long> currentKeys;
            HashSet<long> previousKeys;
            HashSet<long> removedKeys;
            // Example: previousKeys {A,B} and names {B,C} give newNames {C}, currentKeys {B,C} and
            // removedKeys {A}.
            newNames = new Dictionary<long, string>();
            currentKeys = new HashSet<long>();
            previousKeys = DocumentCache.GetInstance().GetElementIds(this.document);
            foreach (System.Collections.Generic.KeyValuePair<long, string> entry in this.names)
            {
                if (!previousKeys.Contains(entry.Key))
                {
                    newNames.Add(entry.Key, entry.Value);
                }

                currentKeys.Add(entry.Key);
            }

            removedKeys = new HashSet<long>();
            foreach (long key in previousKeys)
            {
                if (this.names.ContainsKey(key))
                {
                    continue;
                }

                removedKeys.Add(key);
            }

            // The key set from this pass is stored so the next pass can compare against it.
            DocumentCache.GetInstance().SetElementIds(this.documents.Peek(), currentKeys);
            // Keys that existed in the previous pass but were not produced now are saved as
            // pinned.
            DocumentCache.GetInstance().SetPinnedIds(this.document, removedKeys);
            // The reference is assigned, not copied.
            exportedNames = this.names;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnPolymesh(PolymeshTopology node)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMaterial(MaterialNode node)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsCanceled()
        {
            // Always false, so the traversal runs to the end.
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RenderNodeAction OnViewBegin(ViewNode node)
        {
            return RenderNodeAction.Proceed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnViewEnd(ElementId elementId)
        {
            Element camera;
            long key;
            try
            {
                // All non-template 3D views of the current document are considered, not only the
                // one being exported.
                FilteredElementCollector views = new FilteredElementCollector(this.documents.Peek()).OfClass(typeof(View3D));
                bool matches = false;

                foreach (View3D view in views)
                {
                    if (view.IsTemplate)
                    {
                        continue;
                    }

                    // When synchronized, a view gets a handle only if its Name or ViewName equals
                    // the name of an element in cameraIds. Example: with cameraIds holding
                    // "North", the views "North" and "South" give only "North". When not
                    // synchronized, every view is recorded.
                    if (this.sceneExporter.GetSyncState() == SceneExporter.SyncState.Synchronized)
                    {
                        matches = false;
                        foreach (ElementId cameraId in this.cameraIds)
                        {
                            camera = this.documents.Peek().GetElement(cameraId);
                            if (camera == null)
                            {
                                continue;
                            }

                            if (camera.Name == view.Name || camera.Name == view.ViewName)
                            {
                                matches = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        matches = true;
                    }

                    if (matches)
                    {
                        // The index is whatever instanceIndex the traversal last left, so it is
                        // not fixed per view.
                        key = ObjectHandles.GuidFactory.GetInstance().BuildHandle(ObjectHandles.GuidFactory.GuidKind.View, view.Id.IntegerValue, this.instanceIndex);
                        if (!this.names.ContainsKey(key))
                        {
                            this.names.Add(key, view.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Diagnostics2.Logger.LogException("MooPrePassExportContext:OnViewEnd", ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RenderNodeAction OnElementBegin(ElementId elementId)
        {
            Element element;
            long key;
            ICollection<ElementId> selection;
            try
            {
                // Per-element numbering starts at the link index. Example: in link 2, an element
                // with one instance and then one light uses 3 for the instance and 4 for the
                // light.
                this.instanceIndex = this.linkIndex;
                // The push comes before any lookup that might throw, so OnElementEnd's pop still
                // has a matching entry.
                this.elementIds.Push(elementId);
                element = this.documents.Peek().GetElement(elementId);
                ObjectHandles.GuidFactory.GuidKind kind = ObjectHandles.GuidFactory.GuidKind.Element;
                key = ObjectHandles.GuidFactory.GetInstance().BuildHandle(kind, elementId.IntegerValue, this.instanceIndex);
                selection = null;

                if (this.exportSettings.ExportContent == ExportSettings.ExportContentMode.ExportVisibleInViewOnly)
                {
                    selection = this.selections.Peek();
                }

                // Link instances record no Element name here; OnLinkBegin records them under the
                // Link kind instead.
                if (element is RevitLinkInstance)
                {
                    if (this.exportSettings.GetIncludeLinkedFiles())
                    {
                        return RenderNodeAction.Proceed;
                    }

                    return RenderNodeAction.Skip;
                }

                // An element counts as hidden only when all of these hold: visible-only mode is
                // on, no selected ancestor is open, the element is not in the current selection,
                // and it either has no group or its group is not selected. selection is non-null
                // in this branch because the mode check comes first.
                if (this.exportSettings.ExportContent == ExportSettings.ExportContentMode.ExportVisibleInViewOnly && this.selectedRootId == ElementId.InvalidElementId && !selection.Contains(element.Id) && (element.GroupId == ElementId.InvalidElementId || !selection.Contains(this.documents.Peek().GetElement(element.GroupId).Id)))
                {
                    if (this.hiddenRootId == ElementId.InvalidElementId)
                    {
                        this.hiddenRootId = elementId;
                    }
                }
                else
                {
                    // A selected element becomes the root only if no root is open, so its children
                    // inherit the selected state until it ends.
                    if (this.selectedRootId == ElementId.InvalidElementId)
                    {
                        this.selectedRootId = elementId;
                    }

                    // The host's active view is passed even while inside a link.
                    if (RevitMaterialExport.MaterialLibraryHelper.ShouldExcludeElement(this.documents.Peek(), element, this.document.ActiveView, this.exportSettings))
                    {
                        if (this.hiddenRootId == ElementId.InvalidElementId)
                        {
                            this.hiddenRootId = elementId;
                        }
                    }
                    else if (element.Category != null && element.Category.Id.IntegerValue == -2000500)
                    {
                        this.cameraIds.Add(element.Id);
                        return RenderNodeAction.Skip;
                    }
                    else
                    {
                        if (!this.names.ContainsKey(key))
                        {
                            this.names.Add(key, element.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Diagnostics2.Logger.LogException("MooPrePassExportContext:OnElementBegin", ex);
            }

            // Errors are logged, and the traversal continues into the element.
            return RenderNodeAction.Proceed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnElementEnd(ElementId elementId)
        {
            // The selected root closes only when the element that opened it ends.
            if (this.selectedRootId == elementId)
            {
                this.selectedRootId = ElementId.InvalidElementId;
            }

            this.elementIds.Pop();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RenderNodeAction OnFaceBegin(FaceNode node)
        {
            return RenderNodeAction.Proceed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnFaceEnd(FaceNode node)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RenderNodeAction OnInstanceBegin(InstanceNode node)
        {
            // The instance is counted so that later lights and RPC nodes of the same element get
            // distinct indices. Skip means nothing inside the instance is visited in this pass.
            this.instanceIndex++;
            return RenderNodeAction.Skip;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnInstanceEnd(InstanceNode node)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RenderNodeAction OnLinkBegin(LinkNode node)
        {
            Document linkDocument;
            ElementId linkTypeId;
            RevitLinkType linkType;
            // No document is pushed here, and OnLinkEnd returns early under the same check, so the
            // stacks stay balanced.
            if (!this.exportSettings.GetIncludeLinkedFiles())
            {
                return RenderNodeAction.Skip;
            }

            linkDocument = node.GetDocument();
            linkTypeId = node.GetSymbolId();
            if (linkDocument != null)
            {
                try
                {
                    // Looks for the link instance in the current document that has a top-level
                    // type equal to linkTypeId and a transform almost equal to the node's. If none
                    // matches, the type id is used instead.
                    FilteredElementCollector instances = new FilteredElementCollector(this.documents.Peek());
                    instances.OfClass(typeof(RevitLinkInstance));
                    instances.ToElements();
                    this.documents.Peek().GetElement(linkTypeId);
                    ElementId linkInstanceId = linkTypeId;
                    {
                        foreach (RevitLinkInstance instance in instances)
                        {
                            linkType = this.documents.Peek().GetElement(instance.GetTypeId()) as RevitLinkType;
                            if (linkType.GetParentId() != ElementId.InvalidElementId)
                            {
                                continue;
                            }

                            if (linkType.Id != linkTypeId)
                            {
                                continue;
                            }

                            instance.GetTransform();
                            if (!instance.GetTransform().AlmostEqual(node.GetTransform()))
                            {
                                continue;
                            }

                            linkInstanceId = instance.Id;
                            break;
                        }
                    }

                    Dictionary<int, int> indices = null;
                    long key;
                    FilteredElementCollector collector;
                    // A new link gets the next number for this host: with 2 links known, it gets
                    // 3. A link instance already known keeps its stored index, so its handle is
                    // the same across passes. The table is keyed by the host even for nested
                    // links.
                    this.linkIndex = (linkIndices.ContainsKey(this.document) ? linkIndices[this.document].Count : 0) + 1;
                    if (!linkIndices.TryGetValue(this.document, out indices))
                    {
                        indices = new Dictionary<int, int>();
                        indices.Add(linkInstanceId.IntegerValue, this.linkIndex);
                        linkIndices.Add(this.document, indices);
                    }
                    else
                    {
                        int existingIndex = 0;
                        if (!indices.TryGetValue(linkInstanceId.IntegerValue, out existingIndex))
                        {
                            indices.Add(linkInstanceId.IntegerValue, this.linkIndex);
                        }
                        else
                        {
                            this.linkIndex = existingIndex;
                        }
                    }

                    key = ObjectHandles.GuidFactory.GetInstance().BuildHandle(ObjectHandles.GuidFactory.GuidKind.Link, linkInstanceId.IntegerValue, this.linkIndex);
                    if (!this.names.ContainsKey(key))
                    {
                        this.names.Add(key, linkDocument.PathName);
                    }

                    if (linkDocument.ActiveView != null)
                    {
                        collector = new FilteredElementCollector(linkDocument, linkDocument.ActiveView.Id);
                    }
                    else
                    {
                        collector = new FilteredElementCollector(linkDocument);
                    }

                    collector.WhereElementIsNotElementType();

                    if (this.exportSettings.ExportContent == ExportSettings.ExportContentMode.ExportVisibleInViewOnly)
                    {
                        // If the link instance itself is selected in the parent document, the
                        // whole link counts as selected.
                        if (this.selections.Peek().Contains(linkInstanceId))
                        {
                            this.selectedRootId = linkInstanceId;
                        }

                        try
                        {
                            // The link's own selection is pushed. If reading it fails, an empty
                            // set is pushed, so OnLinkEnd's pop still has an entry.
                            ICollection<ElementId> linkSelection = new UIDocument(linkDocument).Selection.GetElementIds();
                            this.selections.Push(linkSelection);
                        }
                        catch (System.Exception)
                        {
                            this.selections.Push((ICollection<ElementId>)new List<ElementId>());
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Diagnostics2.Logger.LogException("MooPrePassExportContext:OnLinkBegin", ex);
                }
            }

            // The push happens even when linkDocument is null or an error was logged, matching the
            // unconditional pop in OnLinkEnd.
            this.documents.Push(linkDocument);
            return RenderNodeAction.Proceed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnLinkEnd(LinkNode node)
        {
            if (!this.exportSettings.GetIncludeLinkedFiles())
            {
                return;
            }

            // The link instance element still open around this link may be the selected root; it
            // is cleared here.
            if (this.selectedRootId == this.GetCurrentElementId())
            {
                this.selectedRootId = ElementId.InvalidElementId;
            }

            // Elements after the link number their instances from 0 again.
            this.linkIndex = 0;

            try
            {
                if (node.GetDocument() != null)
                {
                    // The pop uses the same conditions as the push in OnLinkBegin.
                    if (this.exportSettings.ExportContent == ExportSettings.ExportContentMode.ExportVisibleInViewOnly)
                    {
                        this.selections.Pop();
                    }
                }

                this.documents.Pop();
            }
            catch (System.Exception ex)
            {
                Diagnostics2.Logger.LogException("MooPrePassExportContext:OnLinkEnd", ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnLight(LightNode node)
        {
            // The counter is raised before the handle is built, so the first light in a host
            // element gets index 1.
            this.instanceIndex++;
            // The handle is tied to the enclosing element, or to InvalidElementId if none is open.
            long key = ObjectHandles.GuidFactory.GetInstance().BuildHandle(ObjectHandles.GuidFactory.GuidKind.Light, this.GetCurrentElementId().IntegerValue, this.instanceIndex);
            if (!this.names.ContainsKey(key))
            {
                this.names.Add(key, "Light_" + node.NodeName);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnRPC(RPCNode node)
        {
            long key;
            // Works like OnLight, but uses the Rpc kind and the "RPC_" prefix.
            this.instanceIndex++;
            key = ObjectHandles.GuidFactory.GetInstance().BuildHandle(ObjectHandles.GuidFactory.GuidKind.Rpc, this.GetCurrentElementId().IntegerValue, this.instanceIndex);
            if (!this.names.ContainsKey(key))
            {
                this.names.Add(key, "RPC_" + node.NodeName);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RenderNodeAction OnCurve(CurveNode node)
        {
            // Curves carry no names needed here, so they are skipped.
            return RenderNodeAction.Skip;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RenderNodeAction OnPolyline(PolylineNode node)
        {
            // Polylines are skipped for the same reason as curves.
            return RenderNodeAction.Skip;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RenderNodeAction OnPoint(PointNode node)
        {
            // Points are skipped for the same reason.
            return RenderNodeAction.Skip;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnLineSegment(LineSegment segment)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnPolylineSegments(PolylineSegments segments)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnText(TextNode node)
        {
        }
    }
}
