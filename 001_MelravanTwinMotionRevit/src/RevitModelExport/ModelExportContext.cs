/*
 * Sets up the export context's stacks and lookup tables, then decides for each element the Revit
 * walk enters whether it gets a scene node. The node, mesh-id and shape stacks move together:
 * OnElementBegin pushes one entry onto each of them for every element, whatever the outcome. A
 * skipped element pushes its parent node again, so anything walked below it, such as a link's
 * elements, hangs under that parent. The document node pushed in the constructor stays at the
 * bottom of the node stack as the outermost parent.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;
using Melravan.TwinMotion.Revit;
using Application;
using DocumentModel;
using ExportBase;
using MaterialImport;
using MeshExport;
using ObjectHandles;
using RevitMaterialExport;
using SceneExport;

namespace RevitModelExport
{
  internal partial class ModelExportContext
  {
    /// <summary>
    /// The document stack starts with the host document, and the modified-element set is read once
    /// here from EventManager, so later changes are not in this export's set.
    /// </summary>
    internal ModelExportContext(Autodesk.Revit.ApplicationServices.Application application, SceneExporter info, UIDocument uiDoc, SceneBuilder scene, Document doc, ExportSettings settings)
    {
      m_uiDoc = uiDoc;
      m_doc = doc;
      m_info = info;
      m_s = settings;
      m_mooDocs = new Stack<Document>();
      m_mooDocs.Push(doc);
      m_meshIds = new Stack<ElementId>();
      m_mooNodes = new Stack<SceneNode>();
      m_currentTransforms = new Stack<Transform>();
      m_totalShapes = new Stack<Dictionary<int, MeshExporter>>();
      m_selectedElements = new Stack<ICollection<ElementId>>();
      m_materialNames = new Dictionary<int, string>();
      m_hashAssetNames = new Dictionary<string, Asset>();
      m_linkNames = new Dictionary<string, string>();
      m_instanceBounds = new Dictionary<int, BoundingBoxXYZ>();
      m_modifiedElementIds = new HashSet<ElementId>(EventManager.GetModifiedElements(doc).Select(id => new ElementId(id)));
      // InvalidElementId stands for no selected link, no skipped element and no current material.
      m_selectedLinkId = ElementId.InvalidElementId;
      m_skippedElementId = ElementId.InvalidElementId;
      m_currentMaterialId = ElementId.InvalidElementId;
      m_normal = new XYZ(0, 0, 1);
      m_defaultUV = new UV(0, 0);
      // The document's node: its elements are its children, as a link's elements are the link node's.
      m_mooNodes.Push(CreateSceneNode(scene, GetNextId(GetIdGenerator(), GuidFactory.GuidKind.revit_root_element, 0, 0), doc.Title, null, string.Empty, SceneNode.ItemKind.Group));
    }

    /// <summary>
    /// Push a node for the element onto the stack, or skip the
    /// element: left out by the settings, not selected, or, in an
    /// incremental synch, unchanged since the last one.
    /// </summary>
    public RenderNodeAction OnElementBegin(ElementId elementId)
    {
      // These pushes come before any check so that every element, skipped or not, adds exactly one
      // entry to each stack.
      m_meshIds.Push(elementId);
      m_totalShapes.Push(new Dictionary<int, MeshExporter>());
      // Progress is begun elements over m_elementCount, skipped ones included: the 50th element of
      // 200 reports 0.25.
      m_processedCount++;
      if (progressCallback != null)
        progressCallback(m_processedCount / (float)m_elementCount);

      Element element = CurrentElement;
      // The handle combines the element id with m_linkCounter, so the same id in the host and in a
      // link gives different handles; known tells whether the document cache already holds that
      // handle.
      long guid = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.Element, elementId.IntegerValue, m_linkCounter);
      bool known = ContainsElementId(GetDocumentCache(), m_doc, guid);
      // Null elements, links and category -2000500 get no node; a link returns Proceed so the walk
      // still enters its contents, which then hang under the current node.
      if (element == null || element is RevitLinkInstance || element.Category != null && element.Category.Id.IntegerValue == -2000500)
        return SkipElement(element is RevitLinkInstance ? RenderNodeAction.Proceed : RenderNodeAction.Skip);
      // In Selection mode the element must be in the selection on top of the stack, but while a
      // link is selected (m_selectedLinkId set) every element passes this check.
      if (GetExportContent(m_s) == ExportSettings.ExportContentMode.Selection && m_selectedLinkId == ElementId.InvalidElementId && !m_selectedElements.Peek().Contains(elementId))
        return SkipElement(RenderNodeAction.Skip);
      if (MaterialLibraryHelper.ShouldExcludeElement(m_mooDocs.Peek(), element, m_mooDocs.Peek().ActiveView, m_s))
      {
        // An excluded element that the cache already knows is marked deleted in an incremental
        // synch, so it does not linger from an earlier one.
        if (known && GetSyncState(m_info) == SceneExporter.SyncState.ONLY_MODIFIED)
          MarkElementDeleted(m_doc, elementId.IntegerValue);
        return SkipElement(RenderNodeAction.Skip);
      }
      // In an incremental synch a known element is skipped unless its link was modified or it is
      // tracked in the current document.
      if (GetSyncState(m_info) == SceneExporter.SyncState.ONLY_MODIFIED && known && !m_linkModified && !IsTrackedElement(m_mooDocs.Peek(), elementId.IntegerValue))
        return SkipElement(RenderNodeAction.Skip);

      Category category = GetCategoryOf(element);
      int categoryId = category == null ? -1 : category.Id.IntegerValue;
      // Two entries are registered: one keyed by category (its id used twice, or -1 and "Other"
      // without a category) and one keyed by link counter and element id; their ids become the
      // node's group, custom value and source id.
      long displayId = RegisterMaterial(m_info, categoryId, categoryId, category == null ? "Other" : GetCategoryName(category));
      long rootId = RegisterMaterial(m_info, m_linkCounter, elementId.IntegerValue, GetElementName(element));
      SceneNode node = CreateSceneNode(GetSceneBuilder(m_info), guid, ConcatStrings(GetElementName(element), "_" + elementId.IntegerValue), CurrentNode, string.Empty, SceneNode.ItemKind.Group);
      SetNodeGroupId(node, displayId);
      SetNodeSourceId(node, rootId);
      SetNodeLayerId(node, categoryId);
      SetNodeCustomValue(node, displayId);
      SetNodeExcluded(node, m_isExcluded);
      node.SetScaled(m_isScaled);
      if (GetBimInfo(m_s))
        node.SetParameters(MaterialLibraryHelper.GroupParametersByGroup(m_mooDocs.Peek(), element.GetOrderedParameters()));
      m_mooNodes.Push(node);
      return RenderNodeAction.Proceed;
    }

    // The element gets no node: its geometry is skipped with it, but a link is walked.
    RenderNodeAction SkipElement(RenderNodeAction action)
    {
      // Only Skip records the element as skipped; for a link's Proceed the skipped id keeps its
      // earlier value.
      if (action == RenderNodeAction.Skip)
        m_skippedElementId = CurrentElementId;
      // Pushing the current node again keeps this stack's depth in step with the others without
      // adding a new parent.
      m_mooNodes.Push(CurrentNode);
      return action;
    }
  }
}
