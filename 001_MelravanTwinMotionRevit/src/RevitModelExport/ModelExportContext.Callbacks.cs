/*
 * Builds a scene tree for export from the Revit custom-export callbacks, which Revit calls in
 * nested begin/end pairs while it walks the view. Several stacks track where the walk is, and each
 * begin callback pushes onto them while its matching end callback pops. These are the document,
 * the element, the scene node, the transform, the per-material mesh dictionary and the selection.
 * Polymesh data goes into one mesh per material of the current element or instance, and the end
 * callbacks attach those meshes to the node on top of the stack. Instance geometry is cached per
 * symbol index so that later instances of the same symbol with the same bounds can reuse it. Links
 * get 1-based counters that are stored in a static per-document table.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;

using Melravan.TwinMotion.Revit;
using Application;
using Diagnostics2;
using DocumentModel;
using ExportBase;
using ObjectHandles;
using MaterialImport;
using MeshExport;
using RevitMaterialExport;
using SceneExport;
using SceneItems;

#endregion // Namespaces

namespace RevitModelExport
{
  /// <summary>
  /// Implementation of the Revit IModelExportContext
  /// interface that builds the exported scene tree.
  /// </summary>
  internal partial class ModelExportContext : IModelExportContext, IExportContext
  {
    #region Members

    /// <summary>
    /// Receives export progress as a float; the shown code never invokes it.
    /// </summary>
    internal Action<float> progressCallback;

    /// <summary>
    /// Value returned to Revit by IsCanceled; the shown code never sets it.
    /// </summary>
    private bool m_isCanceled;

    /// <summary>
    /// Culture that Start replaces and Finish puts back on the thread.
    /// </summary>
    private CultureInfo m_previousCulture;

    /// <summary>
    /// Id of a link that was in the user's selection while that link is being exported;
    /// InvalidElementId when there is none.
    /// </summary>
    private ElementId m_selectedLinkId;

    /// <summary>
    /// Id of the element whose geometry is being skipped, or InvalidElementId when none is. While
    /// it is set, polymesh, material and instance callbacks do nothing, and OnElementEnd clears it
    /// for the matching element.
    /// </summary>
    private ElementId m_skippedElementId;

    /// <summary>
    /// Symbol id of the instance being visited. It stays non-null only while that instance reuses
    /// cached meshes, and OnPolymesh ignores geometry while it is non-null.
    /// </summary>
    private ElementId m_instanceSymbolId;

    private Dictionary<int, string> m_materialNames;

    private ElementId m_currentMaterialId;

    private MaterialRecord m_currentMaterial;

    /// <summary>
    /// Document stack; the top is the document whose elements are being read, and each link pushes
    /// its own document.
    /// </summary>
    private Stack<Document> m_mooDocs;

    /// <summary>
    /// Element id stack; its top is the current element, read through CurrentElementId.
    /// </summary>
    private Stack<ElementId> m_meshIds;

    private Stack<SceneNode> m_mooNodes;

    private Stack<Transform> m_currentTransforms;

    /// <summary>
    /// One dictionary per open element, instance or link, mapping a material's integer id to the
    /// mesh that collects faces in that material.
    /// </summary>
    private Stack<Dictionary<int, MeshExporter>> m_totalShapes;

    /// <summary>
    /// Selection sets used in selection mode; each link pushes the selection of its own document.
    /// </summary>
    private Stack<ICollection<ElementId>> m_selectedElements;

    /// <summary>
    /// 1-based index of the link being exported, reset to 0 by OnLinkEnd.
    /// </summary>
    private int m_linkCounter;

    /// <summary>
    /// Counter mixed into every generated handle; it is incremented before or after use so that
    /// handles from one element stay distinct.
    /// </summary>
    private int m_itemCounter;

    private UIDocument m_uiDoc;

    private Document m_doc;

    private SceneExporter m_info;

    private ExportSettings m_s;

    private bool m_isScaled;

    private bool m_isExcluded;

    private bool m_linkModified;

    private bool m_boundsChanged;

    /// <summary>
    /// Not read or written in the shown code.
    /// </summary>
    private Category m_curveCategory;

    /// <summary>
    /// Fallback rendering assets keyed by asset name, tried in OnMaterial when the material's own
    /// asset yields no texture.
    /// </summary>
    private Dictionary<string, Asset> m_hashAssetNames;

    internal TwinmotionExporter twinmotionExporter;

    private Dictionary<string, string> m_linkNames;

    /// <summary>
    /// Element total used for progress; Start sets it and each link adds the element count of its
    /// document.
    /// </summary>
    private int m_elementCount;

    private int m_processedCount;

    /// <summary>
    /// Normal given to every exported vertex.
    /// </summary>
    private XYZ m_normal;

    /// <summary>
    /// UV given to every vertex of a polymesh that has no UVs.
    /// </summary>
    private UV m_defaultUV;

    private View3D m_view3D;

    private HashSet<ElementId> m_modifiedElementIds;

    /// <summary>
    /// Model-space bounding box of the first instance seen for each symbol index; later instances
    /// compare their size against it.
    /// </summary>
    private Dictionary<int, BoundingBoxXYZ> m_instanceBounds;

    /// <summary>
    /// Source of negative variant indices handed out by NextVariantIndex.
    /// </summary>
    private int m_variantIndex;

    #endregion // Members

    #region Query

    /// <summary>
    /// Return the element on top of the element stack.
    /// If no element has been pushed yet, return 
    /// Autodesk.Revit.DB.ElementId.InvalidElementId.
    /// </summary>
    ElementId CurrentElementId
    {
      // Returns InvalidElementId instead of throwing when no element is open, so callers may use
      // it at any depth.
      get
      {
        if (GetElementIdStackCount(m_meshIds) <= 0)
          return GetInvalidElementId();
        return m_meshIds.Peek();
      }
    }

    Element CurrentElement
    {
      // Looks the id up in the top document, so inside a link it resolves against the link's
      // document; Stack.Peek throws if the document stack is empty.
      get { return m_mooDocs.Peek().GetElement(CurrentElementId); }
    }

    SceneNode CurrentNode
    {
      get
      {
        // Null when no node is open; OnMaterial and the end callbacks test for this before
        // touching it.
        if (GetSceneNodeStackCount(m_mooNodes) <= 0)
          return null;
        return m_mooNodes.Peek();
      }
    }

    #endregion // Query

    #region Callback method implementations

    /// <summary>
    /// Prepare the export: switch the thread culture to a
    /// dot decimal separator, collect the current selection
    /// when only the selection is exported and count the
    /// elements to export.
    /// </summary>
    public bool Start()
    {
      // Revit calls Start before any other callback, and returning true lets the export go on.
      m_previousCulture = GetCurrentThread().CurrentCulture;
      // The current culture may be read-only, so a writable clone is changed and installed
      // instead. This makes every number formatted during the export use "." as its decimal
      // separator.
      CultureInfo cultureInfo = (CultureInfo)CloneCulture(GetCurrentThread().CurrentCulture);
      cultureInfo.NumberFormat.NumberDecimalSeparator = ".";
      GetCurrentThread().CurrentCulture = cultureInfo;

      FilteredElementCollector filteredElementCollector;
      // When the document has an active view, the collector counts only elements of that view;
      // otherwise it counts the whole document.
      if (m_mooDocs.Peek().ActiveView == null)
        filteredElementCollector = new FilteredElementCollector(m_mooDocs.Peek());
      else
        filteredElementCollector = new FilteredElementCollector(m_mooDocs.Peek(), m_mooDocs.Peek().ActiveView.Id);
      filteredElementCollector.WhereElementIsNotElementType();

      try
      {
        // In selection mode the host selection is pushed as the bottom entry of the selection
        // stack, and links later push their own selections above it.
        if (GetExportContent(m_s) == ExportSettings.ExportContentMode.Selection)
        {
          ICollection<ElementId> selection = m_uiDoc.Selection.GetElementIds();
          m_selectedElements.Push(selection);
        }
        IList<Element> list = filteredElementCollector.ToElements();
        // OR with 1 sets the lowest bit, so the count is never zero: 10 elements give 11 and 7
        // give 7. If collection fails, the count falls back to 1.
        m_elementCount = list.Count | 1;
      }
      catch (Exception ex)
      {
        LogError("MooExportContext:Start", ex);
        m_elementCount = 1;
      }
      return true;
    }

    /// <summary>
    /// Clean up after the export has finished.
    /// </summary>
    public void Finish()
    {
      // Restores the culture saved in Start.
      GetCurrentThread().CurrentCulture = m_previousCulture;
      // Without a Twinmotion exporter, the element ids cached for the top document are reset to
      // null.
      if (twinmotionExporter == null)
        GetDocumentCache().SetElementIds(m_mooDocs.Peek(), null);
      GetLogFolder();
    }

    /// <summary>
    /// Export a Polymesh: its points and UVs are added as
    /// vertices and its facets as indices to the mesh of
    /// the current material of the current element.
    /// </summary>
    public void OnPolymesh(PolymeshTopology topology)
    {
      // A skipped element contributes no geometry, and an instance that reuses cached meshes must
      // not add duplicate faces.
      if (m_skippedElementId != ElementId.InvalidElementId)
        return;
      if (m_instanceSymbolId != null)
        return;

      try
      {
        // Faces are grouped by material. The first polymesh in a new material creates a mesh whose
        // handle comes from the element id and the item counter, and later polymeshes in that
        // material append to the same mesh.
        Dictionary<int, MeshExporter> dictionary = m_totalShapes.Peek();
        MeshExporter mesh;
        if (!dictionary.TryGetValue(m_currentMaterialId.IntegerValue, out mesh))
        {
          long meshId = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.INTEXT_ID_GENERAL, CurrentElementId.IntegerValue, m_itemCounter);
          mesh = new MeshExporter(m_info, meshId, "Mesh" + m_itemCounter);
          SetMaterialIndex(mesh, m_currentMaterialId.IntegerValue);
          dictionary[m_currentMaterialId.IntegerValue] = mesh;
          m_itemCounter++;
        }

        // Facet indices from Revit are local to this polymesh, so they are shifted by the number
        // of vertices already in the mesh. If the mesh holds 8 vertices, facet (0,1,2) is stored
        // as (8,9,10).
        uint vertexOffset = (uint)GetVertexCount(mesh.Vertices);
        IList<XYZ> points = topology.GetPoints();
        IList<UV> uvs = topology.GetUVs();
        int pointCount = GetPointCount(topology);
        for (int i = 0; i < pointCount; i++)
        {
          XYZ point = points[i];
          // Without UVs every vertex gets the default UV; the per-vertex check relies on
          // NumberOfUVs, which does not change during the loop.
          if (topology.NumberOfUVs <= 0)
          {
            MeshExporter.MeshVertex plainVertex = new MeshExporter.MeshVertex(point, m_normal, m_defaultUV);
            mesh.Vertices.AddLast(plainVertex);
            continue;
          }

          UV value = uvs[i];
          UV uv;
          // The texture transform of the current material is applied as (U + offsetU) * scaleU,
          // and the same for V. With U = 0.5, scaleU = 2 and offsetU = 0.25, the exported U is
          // 1.5. Values are rounded through float.
          if (m_currentMaterial != null)
            uv = new UV((double)((float)value.U * GetScaleU(m_currentMaterial) + GetOffsetU(m_currentMaterial) * m_currentMaterial.GetScaleU()), (double)((float)GetV(value) * m_currentMaterial.GetScaleV() + m_currentMaterial.GetOffsetV() * GetScaleV(m_currentMaterial)));
          else
            uv = new UV((double)(float)GetU(value), (double)(float)GetV(value));

          MeshExporter.MeshVertex vertex = new MeshExporter.MeshVertex(point, m_normal, uv);
          mesh.Vertices.AddLast(vertex);
        }

        // Each facet adds exactly three indices, so the index list always holds whole triangles.
        IList<PolymeshFacet> facets = topology.GetFacets();
        int facetCount = GetFacetCount(topology);
        for (int i = 0; i < facetCount; i++)
        {
          PolymeshFacet polymeshFacet = facets[i];
          uint v1 = (uint)polymeshFacet.V1 + vertexOffset;
          uint v2 = (uint)polymeshFacet.V2 + vertexOffset;
          uint v3 = (uint)polymeshFacet.V3 + vertexOffset;
          mesh.Indices.AddLast(v1);
          mesh.Indices.AddLast(v2);
          mesh.Indices.AddLast(v3);
        }
      }
      catch (Exception ex)
      {
        // An exception drops the rest of this polymesh, and the vertices already appended stay in
        // the mesh.
        Logger.LogException("MooExportContext:OnPolymesh", ex);
      }
    }

    /// <summary>
    /// Name of the current element, or an empty string when the lookup gives no element.
    /// </summary>
    string GetCurrentElementName()
    {
      Element element = CurrentElement;
      if (element != null)
        return element.Name;
      return string.Empty;
    }

    /// <summary>
    /// Set the current material. A material that was not
    /// exported yet is created with its colour, opacity and,
    /// if enabled, its texture.
    /// </summary>
    public void OnMaterial(MaterialNode node)
    {
      // The material is cleared first, so any early return leaves OnPolymesh without a material
      // transform and with an invalid material id.
      m_currentMaterial = null;
      m_currentMaterialId = GetInvalidElementId();
      if (CurrentNode == null)
        return;
      if (IsDifferentId(m_skippedElementId, GetInvalidElementId()))
        return;

      try
      {
        m_currentMaterialId = node.MaterialId;
        int key = GetIntegerId(m_currentMaterialId);
        // Materials are cached in the exporter by integer id, so each material is built once and
        // reused for later elements.
        if (m_info.GetMaterials().TryGetValue(key, out m_currentMaterial))
          return;

        Material material = m_mooDocs.Peek().GetElement(m_currentMaterialId) as Material;
        if (material == null)
          return;

        // The material handle is built from the material id with a counter of 0, so one material
        // id always gives the same handle. The substitution key starts empty and is only set from
        // the asset's VersionGUID.
        m_currentMaterial = new MaterialRecord(m_info, GetNextId(GuidFactory.GetInstance(), GuidFactory.GuidKind.INTEXT_ID_MATERIAL, key, 0), material.Name);
        m_currentMaterial.SetSubstitutionKey("");
        // Red and green come from GetMaterialBaseColor and blue from GetBlueComponent, and both
        // read material.Color. An invalid colour becomes the default Color3.
        if (IsColorValid(material.Color))
          SetMaterialColor(m_currentMaterial, new DalnoRo.Framework.MathLib.Color3(GetMaterialBaseColor(material).Red, GetMaterialBaseColor(material).Green, GetBlueComponent(material.Color)));
        else
          m_currentMaterial.SetDiffuseColor(default(DalnoRo.Framework.MathLib.Color3));
        // Revit transparency runs from 0 to 100, so transparency 30 gives opacity 0.01 * 70 = 0.7.
        m_currentMaterial.SetOpacity(0.01f * (100 - material.Transparency));

        Asset asset = null;
        AppearanceAssetElement appearanceAssetElement = m_mooDocs.Peek().GetElement(material.AppearanceAssetId) as AppearanceAssetElement;
        if (appearanceAssetElement != null)
          asset = appearanceAssetElement.GetRenderingAsset();

        if (asset != null)
        {
          AssetProperty assetProperty = asset.FindByName("VersionGUID");
          if (assetProperty != null && GetSyncTMMaterial(m_s))
          {
            // The property's type is not known here, so its "Value" is read through reflection and
            // stored as a string.
            PropertyInfo propertyInfo = assetProperty.GetType().GetProperty("Value");
            if (IsPropertyDifferent(propertyInfo, null))
              m_currentMaterial.SetSubstitutionKey(propertyInfo.GetValue(assetProperty).ToString());
          }

          // Textures go to the logger's default folder unless a Twinmotion exporter supplies its
          // own texture path.
          string strTexturePath = GetLogFolder();
          if (twinmotionExporter != null)
            strTexturePath = twinmotionExporter.TexturesPath;

          // ExtractTexture may overwrite this colour through ref. When texture export is off, the
          // colour is written back unchanged further down.
          DalnoRo.Framework.MathLib.Color3 clsAlbedo = GetDiffuseColor(m_currentMaterial);
          string textureFile = string.Empty;
          if (m_s.ExportTextures != ExportSettings.TextureExportMode.None)
          {
            float scaleU, scaleV, offsetU, offsetV;
            textureFile = MaterialLibraryHelper.ExtractTexture(asset, strTexturePath, ref clsAlbedo, out scaleU, out scaleV, out offsetU, out offsetV);
            // When the asset gives no texture file, the asset with the same name in
            // m_hashAssetNames is tried. The out argument replaces the local asset variable.
            if (textureFile == string.Empty && m_hashAssetNames.TryGetValue(asset.Name, out asset))
              textureFile = MaterialLibraryHelper.ExtractTexture(asset, strTexturePath, ref clsAlbedo, out scaleU, out scaleV, out offsetU, out offsetV);

            if (textureFile != string.Empty)
            {
              // The key is "img-" followed by the hash code of the texture path, so materials that
              // share a texture file register the same key.
              string textureKey = "img-";
              int hashCode = textureFile.GetHashCode();
              textureKey = string.Concat(textureKey, hashCode.ToString());
              // Absolute mode stores the texture folder plus the file name. The other mode stores
              // only the folder's own name plus the file name, which is a path relative to the
              // folder's parent.
              if (GetTextureMode(m_s) == ExportSettings.TextureExportMode.AbsolutePath)
              {
                m_info.AddCustomData(textureKey, ConcatPath(strTexturePath, "\\", Path.GetFileName(textureFile)));
              }
              else
              {
                DirectoryInfo directoryInfo = new DirectoryInfo(strTexturePath);
                RegisterAsset(m_info, textureKey, ConcatPath(directoryInfo.Name, "\\", GetFileName(textureFile)));
              }
              m_currentMaterial.SetLookupKey(textureKey);
              m_currentMaterial.SetScaleU(scaleU);
              SetScaleV(m_currentMaterial, scaleV);
              SetOffsetU(m_currentMaterial, offsetU);
              SetOffsetV(m_currentMaterial, offsetV);
            }
          }
          m_currentMaterial.SetDiffuseColor(clsAlbedo);
        }
        // A material reaches the cache only when its element is a Material and no exception
        // occurred, so failed materials are built again next time.
        m_info.GetMaterials()[key] = m_currentMaterial;
      }
      catch (Exception ex)
      {
        Logger.LogException("MooExportContext:OnMaterial", ex);
      }
    }

    /// <summary>
    /// Get material name from material id.
    /// </summary>
    string GetMaterialName(ElementId materialId)
    {
      try
      {
        // Returns an empty string when the id is not a material or the lookup throws.
        Material material = GetDocumentElement(m_mooDocs.Peek(), materialId) as Material;
        if (material != null)
          return material.Name;
      }
      catch (Exception ex)
      {
        LogError("MooExportContext:GetMaterialName", ex);
      }
      return "";
    }

    /// <summary>
    /// Return true if the given id refers to a material.
    /// </summary>
    bool IsMaterialValid(ElementId materialId)
    {
      try
      {
        // Returns false when the element is not a Material or the lookup throws.
        if (m_mooDocs.Peek().GetElement(materialId) is Material)
          return true;
      }
      catch (Exception ex)
      {
        Logger.LogException("MooExportContext:IsMaterialValid", ex);
      }
      return false;
    }

    /// <summary>
    /// Return true to cancel the Export process.
    /// </summary>
    public bool IsCanceled()
    {
      // Revit polls this during the export and stops when it returns true.
      return m_isCanceled;
    }

    /// <summary>
    /// Remember the exported 3D view and update the cached
    /// bounds from its section box, if one is active.
    /// </summary>
    public RenderNodeAction OnViewBegin(ViewNode node)
    {
      // Sets the node's level of detail to -1 before the view is exported.
      SetLevelOfDetail(node, -1);
      GetCameraInfo(node);
      // Only 3D views update the cached bounds; other views return at once.
      m_view3D = GetDocumentElement(m_mooDocs.Peek(), node.ViewId) as View3D;
      if (m_view3D == null)
        return RenderNodeAction.Proceed;

      // With no active section box the bounds are updated with null. Whether they changed is kept
      // in m_boundsChanged, which OnLinkBegin uses to mark links as modified.
      if (!m_view3D.IsSectionBoxActive)
      {
        m_boundsChanged = DocumentCache.GetInstance().UpdateBounds(m_mooDocs.Peek(), null);
      }
      else
      {
        BoundingBoxXYZ boundingBox = GetSectionBox(m_view3D);
        m_boundsChanged = GetDocumentCache().UpdateBounds(m_mooDocs.Peek(), boundingBox);
      }
      return RenderNodeAction.Proceed;
    }

    /// <summary>
    /// Export a camera for each 3D view that is not a template.
    /// When only modified content is synchronized, only views
    /// that changed are exported.
    /// </summary>
    public void OnViewEnd(ElementId elementId)
    {
      try
      {
        // Every 3D view of the top document becomes a camera, and not only the view being
        // exported.
        FilteredElementCollector viewCollector = FilterByClass(new FilteredElementCollector(m_mooDocs.Peek()), typeof(View3D));
        bool changed = false;
        IEnumerator<Element> enumerator = viewCollector.GetEnumerator();
        try
        {
          while (MoveNextElement(enumerator))
          {
            View3D view = (View3D)enumerator.Current;
            if (view.IsTemplate)
              continue;

            // When only modified content is synchronized, a view counts as changed if it was
            // tracked as changed, in which case RemoveTrackedElement also untracks it. It also
            // counts as changed if any element in m_modifiedElementIds has the same name as the
            // view.
            if (m_info.GetSyncState() == SceneExporter.SyncState.ONLY_MODIFIED)
            {
              if (RemoveTrackedElement(m_mooDocs.Peek(), view.Id.IntegerValue))
              {
                changed = true;
              }
              else
              {
                changed = false;
                foreach (ElementId modifiedId in m_modifiedElementIds)
                {
                  Element element = m_mooDocs.Peek().GetElement(modifiedId);
                  if (element == null)
                    continue;
                  if (element.Name == GetElementName(view))
                  {
                    changed = true;
                    break;
                  }
                }
              }
            }
            else
            {
              changed = true;
            }

            if (changed)
            {
              long inTEXT_ID_TIMELINE_ANIMATION = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.INTEXT_ID_TIMELINE_ANIMATION, GetIntegerId(GetElementId(view)), m_itemCounter);
              // Cameras are created at the root of the scene (parent null), and only the camera of
              // the exported view, whose id is passed in, is set active.
              SceneNode item = CreateSceneNode(m_info.GetDocument(), inTEXT_ID_TIMELINE_ANIMATION, view.Name, null, string.Empty, SceneNode.ItemKind.Camera);
              (item as MeshItem).SetActive(AreElementIdsEqual(view.Id, elementId));
              SetNodeScaled(item, false);
              item.SetExcluded(false);
              ViewOrientation3D viewOrientation3D = GetView3DOrientation(view);
              // The camera transform is built from the eye, a target one forward step ahead of the
              // eye, and the up direction.
              DalnoRo.Framework.MathLib.Matrix value = CreateLookAtMatrix(viewOrientation3D.EyePosition, viewOrientation3D.EyePosition + viewOrientation3D.ForwardDirection, viewOrientation3D.UpDirection);
              item.SetLocalTransform(value);
            }
          }
        }
        finally
        {
          // The enumerator is disposed in finally so that an exception thrown by one view still
          // releases it.
          if (enumerator != null)
            DisposeEnumerator(enumerator);
        }
      }
      catch (Exception ex)
      {
        Logger.LogException("MooExportContext:OnViewEnd", ex);
      }
    }

    /// <summary>
    /// Builds a column matrix with the columns right, up, back (eye minus target) and the eye
    /// position, with w = 1 in the last column only. With eye (0,0,0), forward (0,1,0) and up
    /// (0,0,1), back is (0,-1,0) and right is up × back = (1,0,0).
    /// </summary>
    private DalnoRo.Framework.MathLib.Matrix CreateLookAtMatrix(XYZ eye, XYZ at, XYZ up)
    {
      DalnoRo.Framework.MathLib.Matrix result = default(DalnoRo.Framework.MathLib.Matrix);
      XYZ back = eye - at;
      back.Normalize();
      XYZ upDirection = up;
      XYZ right = CrossDirection(upDirection, back);
      right.Normalize();
      NormalizeVector(upDirection);
      result.set_Columns(0, new DalnoRo.Framework.MathLib.Vector4((float)GetX(right), (float)GetY(right), (float)right.Z, 0f));
      result.set_Columns(1, new DalnoRo.Framework.MathLib.Vector4((float)upDirection.X, (float)upDirection.Y, (float)upDirection.Z, 0f));
      result.set_Columns(2, new DalnoRo.Framework.MathLib.Vector4((float)GetX(back), (float)back.Y, (float)back.Z, 0f));
      result.set_Columns(3, new DalnoRo.Framework.MathLib.Vector4((float)eye.X, (float)GetY(eye), (float)eye.Z, 1f));
      return result;
    }

    /// <summary>
    /// Attach the meshes collected for the element to its node
    /// and pop the stacks pushed for the element.
    /// </summary>
    public void OnElementEnd(ElementId elementId)
    {
      try
      {
        // Ending the skipped element or the selected link clears that marker, so later elements
        // are exported normally.
        if (elementId == m_skippedElementId)
          m_skippedElementId = GetInvalidElementId();
        if (m_selectedLinkId == elementId)
          m_selectedLinkId = ElementId.InvalidElementId;

        Dictionary<int, MeshExporter> value = m_totalShapes.Peek();
        if (value.Count > 0 && CurrentNode != null)
        {
          // The node's source list is grown once by the number of new meshes instead of growing
          // while each one is added.
          if (GetListCapacity(CurrentNode.GetSourceObjects()) < CurrentNode.GetSourceObjects().Count + GetMeshCount(value))
            CurrentNode.GetSourceObjects().Capacity += GetMeshCount(value);
          foreach (KeyValuePair<int, MeshExporter> current in value)
            CurrentNode.GetSourceObjects().Add(current.Value);
        }
        // The dictionary is emptied after its meshes move to the node, so no mesh is attached
        // twice.
        ClearMeshes(value);
      }
      catch (Exception ex)
      {
        Logger.LogException("MooExportContext:OnElementEnd", ex);
      }
      // The pops sit outside the try, so the element, node and shape stacks lose one entry even
      // when attaching the meshes failed; the three stacks must stay the same depth per element.
      m_meshIds.Pop();
      m_mooNodes.Pop();
      m_totalShapes.Pop();
      // Clears any instance reuse state, so the next element's polymeshes are collected again.
      m_instanceSymbolId = null;
    }

    public RenderNodeAction OnFaceBegin(FaceNode node)
    {
      return RenderNodeAction.Proceed;
    }

    public void OnFaceEnd(FaceNode node)
    {
    }

    /// <summary>
    /// Each call lowers the field by one and returns it, so repeated calls from 0 give -1, -2, -3,
    /// and each variant gets its own index.
    /// </summary>
    int NextVariantIndex()
    {
      m_variantIndex--;
      return m_variantIndex;
    }

    /// <summary>
    /// Push a node for this instance onto the stack. The
    /// geometry of an instance whose symbol was exported
    /// before with the same bounds is reused.
    /// </summary>
    public RenderNodeAction OnInstanceBegin(InstanceNode node)
    {
      // The counter rises even for skipped instances, which keeps later handles distinct.
      m_itemCounter++;
      if (m_skippedElementId != GetInvalidElementId())
      {
        // A skipped instance still pushes a shape dictionary, because OnInstanceEnd pops exactly
        // one dictionary in that case.
        m_totalShapes.Push(new Dictionary<int, MeshExporter>());
        return RenderNodeAction.Skip;
      }

      string parameterName = string.Empty;
      Transform currentTransform = node.GetTransform();
      m_currentTransforms.Push(currentTransform);

      // By default the instance's geometry is keyed by its symbol id, so every instance of one
      // symbol shares a single mesh list.
      m_instanceSymbolId = GetGroupSymbolId(node);
      int index = m_instanceSymbolId.IntegerValue;
      BoundingBoxXYZ viewBoundingBox = CurrentElement.get_BoundingBox(m_view3D);
      if (viewBoundingBox != null)
      {
        BoundingBoxXYZ modelBoundingBox = GetBoundingBox(CurrentElement, null);
        if (modelBoundingBox != null)
        {
          BoundingBoxXYZ knownBoundingBox = null;
          m_instanceBounds.TryGetValue(index, out knownBoundingBox);
          // If the bounding box in the view differs from the model box, for example when a section
          // box cuts the element, the instance gets a new variant index and its own geometry.
          if (!viewBoundingBox.Min.IsAlmostEqualTo(modelBoundingBox.Min) || !viewBoundingBox.Max.IsAlmostEqualTo(modelBoundingBox.Max))
          {
            index = NextVariantIndex();
          }
          else if (knownBoundingBox != null)
          {
            // A symbol seen before keeps its index only if this instance's box has the same size
            // as the first recorded one; otherwise it becomes a variant.
            if (!(knownBoundingBox.Max - knownBoundingBox.Min).IsAlmostEqualTo(modelBoundingBox.Max - modelBoundingBox.Min))
              index = NextVariantIndex();
          }
          else if (!m_instanceBounds.ContainsKey(index))
          {
            // The first instance of a symbol whose view and model boxes agree records its model
            // box for later comparisons.
            m_instanceBounds.Add(index, modelBoundingBox);
          }
        }
      }

      SceneNode mooNode;
      Element element = m_mooDocs.Peek().GetElement(m_instanceSymbolId);
      if (element is FamilySymbol)
      {
        // Whether a family symbol has a value for this built-in parameter decides between a
        // Replaceable node and a plain Instance node.
        Parameter parameter = GetParameter(element, unchecked((BuiltInParameter)(-1005195)));
        if (parameter != null && HasParameterValue(parameter))
        {
          long id = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.INTEXT_ID_INSTANCE, GetIntegerId(CurrentElementId), m_itemCounter);
          // The node is created under the current element's node and copies its custom value,
          // group, source and layer, plus the current scaled and excluded flags.
          mooNode = m_info.GetDocument().CreateItem(id, node.NodeName, CurrentNode, parameterName, SceneNode.ItemKind.Replaceable);
          mooNode.SetCustomValue(GetNodeCustomValue(CurrentNode));
          SetNodeGroupId(mooNode, GetNodeGroupId(CurrentNode));
          mooNode.SetSourceId(GetNodeSourceId(CurrentNode));
          mooNode.SetLayerId(CurrentNode.GetLayerId());
          SetNodeScaled(mooNode, m_isScaled);
          mooNode.SetExcluded(m_isExcluded);
          DalnoRo.Framework.MathLib.Matrix transform = ToMatrix(m_currentTransforms.Peek());
          mooNode.SetIndex(index);
          mooNode.SetLocalTransform(transform);
          // When object sync is on, the parameter's string becomes the node's substitution key.
          if (GetSyncTMObject(m_s))
            mooNode.SetSubstitutionKey(parameter.AsString());
        }
        else
        {
          long id = GetIdGenerator().BuildHandle(GuidFactory.GuidKind.INTEXT_ID_INSTANCE, CurrentElementId.IntegerValue, m_itemCounter);
          mooNode = CreateSceneNode(m_info.GetDocument(), id, node.NodeName, CurrentNode, parameterName, SceneNode.ItemKind.Instance);
          DalnoRo.Framework.MathLib.Matrix transform = ToMatrix(m_currentTransforms.Peek());
          SetNodeCustomValue(mooNode, GetNodeCustomValue(CurrentNode));
          mooNode.SetGroupId(CurrentNode.GetGroupId());
          SetNodeSourceId(mooNode, CurrentNode.GetSourceId());
          SetNodeLayerId(mooNode, CurrentNode.GetLayerId());
          mooNode.SetScaled(m_isScaled);
          mooNode.SetExcluded(m_isExcluded);
          SetNodeIndex(mooNode, index);
          SetNodeMatrix(mooNode, transform);
        }
      }
      else
      {
        // Instances whose symbol is not a FamilySymbol always become plain Instance nodes with the
        // same inherited values.
        long id = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.INTEXT_ID_INSTANCE, CurrentElementId.IntegerValue, m_itemCounter);
        mooNode = m_info.GetDocument().CreateItem(id, GetNodeName(node), CurrentNode, parameterName, SceneNode.ItemKind.Instance);
        mooNode.SetCustomValue(CurrentNode.GetCustomValue());
        SetNodeGroupId(mooNode, GetNodeGroupId(CurrentNode));
        mooNode.SetSourceId(CurrentNode.GetSourceId());
        mooNode.SetLayerId(GetNodeLayerId(CurrentNode));
        SetNodeScaled(mooNode, m_isScaled);
        mooNode.SetExcluded(m_isExcluded);
        mooNode.SetIndex(index);
        DalnoRo.Framework.MathLib.Matrix transform = MaterialLibraryHelper.ToMatrix(m_currentTransforms.Peek());
        SetNodeMatrix(mooNode, transform);
      }
      // From here on CurrentNode is the instance node, so the meshes collected below attach to it.
      m_mooNodes.Push(mooNode);

      m_totalShapes.Push(new Dictionary<int, MeshExporter>());
      // If meshes are already stored under this index, they are assigned to the node, and
      // m_instanceSymbolId stays set so OnPolymesh adds nothing. Otherwise the id is cleared and
      // this instance's geometry is collected and stored at its end.
      if (m_info.GetNodeItems().ContainsKey(index))
      {
        List<MeshExporter> meshes = m_info.GetNodeItems()[index];
        CurrentNode.SetSourceObjects(meshes);
      }
      else
      {
        m_instanceSymbolId = null;
      }
      return RenderNodeAction.Proceed;
    }

    /// <summary>
    /// Attach the collected meshes to the instance node,
    /// remember them for reuse and pop the assigned nodes 
    /// from their respective stacks.
    /// </summary>
    public void OnInstanceEnd(InstanceNode node)
    {
      // Mirrors the skip branch of OnInstanceBegin: only the shape dictionary was pushed, so only
      // it is popped.
      if (m_skippedElementId != GetInvalidElementId())
      {
        m_totalShapes.Pop();
        return;
      }

      Dictionary<int, MeshExporter> dictionary = m_totalShapes.Peek();
      if (dictionary.Count > 0 && CurrentNode != null)
      {
        // The capacity grows by the number of new meshes when the list is too small.
        if (CurrentNode.GetSourceObjects().Capacity < CurrentNode.GetSourceObjects().Count + GetMeshCount(dictionary))
          CurrentNode.GetSourceObjects().Capacity += dictionary.Count;
        foreach (KeyValuePair<int, MeshExporter> current in dictionary)
          CurrentNode.GetSourceObjects().Add(current.Value);
        dictionary.Clear();

        // Only an instance whose geometry was collected here stores its mesh list under its index,
        // along with the id of the current element, for later instances to reuse.
        if (m_instanceSymbolId == null)
        {
          int index = GetSceneIndex(CurrentNode);
          m_info.GetNodeItems()[index] = CurrentNode.GetSourceObjects();
          m_info.GetIdMap()[index] = GetElementId(CurrentElement).IntegerValue;
        }
      }
      m_instanceSymbolId = null;
      // Pops the transform, node and dictionary pushed in OnInstanceBegin, in the reverse order of
      // their pushes.
      m_currentTransforms.Pop();
      m_mooNodes.Pop();
      m_totalShapes.Pop();
    }

    /// <summary>
    /// Export a link node as a separate node of the scene tree
    /// and push its document, node and transform onto the stacks.
    /// Links are skipped when they are not exported.
    /// </summary>
    public RenderNodeAction OnLinkBegin(LinkNode node)
    {
      // Skipped links get no begin or end pushes, and OnLinkEnd checks the same setting before it
      // pops.
      if (!m_s.GetIncludeLinkedFiles())
        return RenderNodeAction.Skip;

      // An identity transform goes on the transform stack because the link's own transform is put
      // on its node's local transform below.
      m_currentTransforms.Push(Transform.Identity);
      Document document = node.GetDocument();
      ElementId symbolId = node.GetSymbolId();
      if (document != null)
      {
        try
        {
          FilteredElementCollector filteredElementCollector = new FilteredElementCollector(m_mooDocs.Peek());
          filteredElementCollector.OfClass(GetTypeFromHandle(typeof(RevitLinkInstance).TypeHandle));
          filteredElementCollector.ToElements();
          GetDocumentElement(m_mooDocs.Peek(), symbolId);
          ElementId linkId = symbolId;
          // Finds the link instance in the current document whose type is a top-level link type
          // with this symbol id and whose transform matches the node's. Its id is then used as the
          // link id; if none matches, the symbol id stays.
          foreach (RevitLinkInstance revitLinkInstance in filteredElementCollector)
          {
            RevitLinkType revitLinkType = m_mooDocs.Peek().GetElement(revitLinkInstance.GetTypeId()) as RevitLinkType;
            if (!(GetParentId(revitLinkType) == ElementId.InvalidElementId))
              continue;
            if (!(revitLinkType.Id == symbolId))
              continue;
            revitLinkInstance.GetTransform();
            if (!revitLinkInstance.GetTransform().AlmostEqual(node.GetTransform()))
              continue;
            linkId = GetElementId(revitLinkInstance);
            break;
          }

          Dictionary<int, int> dictionary = null;
          // Within each host document, links are numbered in the order first seen, starting at 1,
          // and a link seen again keeps its number. For example, first link A gets 1, then B gets
          // 2, and A again gets 1. The table is static, so the numbers persist across exports.
          m_linkCounter = (s_linkIndices.ContainsKey(m_doc) ? s_linkIndices[m_doc].Count : 0) + 1;
          if (!s_linkIndices.TryGetValue(m_doc, out dictionary))
          {
            dictionary = new Dictionary<int, int>();
            dictionary.Add(GetIntegerId(linkId), m_linkCounter);
            s_linkIndices.Add(m_doc, dictionary);
          }
          else
          {
            int existingIndex = 0;
            if (!dictionary.TryGetValue(GetIntegerId(linkId), out existingIndex))
              dictionary.Add(GetIntegerId(linkId), m_linkCounter);
            else
              m_linkCounter = existingIndex;
          }

          string text = "Scene";
          // File names are cached by document path, so each path is resolved once.
          if (!m_linkNames.TryGetValue(document.PathName, out text) && MaterialLibraryHelper.TryGetFileName(document.PathName, out text))
            m_linkNames.Add(document.PathName, text);

          long inTEXT_ID_LINK = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.INTEXT_ID_LINK, GetIntegerId(linkId), m_linkCounter);
          // A link counts as modified when the bounds changed. In only-modified mode it is also
          // modified when its instance or its type is tracked as changed.
          m_linkModified = m_boundsChanged;
          if (!m_boundsChanged && GetSyncState(m_info) == SceneExporter.SyncState.ONLY_MODIFIED)
          {
            bool modified = EventManager.IsTrackedElement(m_mooDocs.Peek(), linkId.IntegerValue);
            if (!modified)
              modified = IsTrackedElement(m_mooDocs.Peek(), symbolId.IntegerValue);
            m_linkModified |= modified;
          }

          // The link node's name is the file name followed by "-" and the counter, so two
          // placements of one file get distinct names.
          text = text + "-" + m_linkCounter;
          // Link nodes are created at the scene root, not under the current node.
          SceneNode mooNode = CreateSceneNode(GetSceneBuilder(m_info), inTEXT_ID_LINK, text, null, string.Empty, SceneNode.ItemKind.Link);
          m_mooNodes.Push(mooNode);
          SetNodeVisible(mooNode, true);
          DalnoRo.Framework.MathLib.Matrix value = MaterialLibraryHelper.ToMatrix(node.GetTransform());
          mooNode.SetLocalTransform(value);
          m_totalShapes.Push(new Dictionary<int, MeshExporter>());

          FilteredElementCollector filteredElementCollector2;
          if (GetActiveView(document) != null)
            filteredElementCollector2 = new FilteredElementCollector(document, GetActiveView(document).Id);
          else
            filteredElementCollector2 = new FilteredElementCollector(document);
          filteredElementCollector2.WhereElementIsNotElementType();

          // In selection mode, a selected link instance marks the whole link as selected and
          // modified, and the link document's own selection is pushed for the elements inside it.
          // If reading that selection fails, an empty set is pushed so that OnLinkEnd can still
          // pop.
          if (m_s.ExportContent == ExportSettings.ExportContentMode.Selection)
          {
            if (m_selectedElements.Peek().Contains(linkId))
            {
              m_selectedLinkId = linkId;
              m_linkModified = true;
            }
            try
            {
              ICollection<ElementId> elementIds = GetSelection(new UIDocument(document)).GetElementIds();
              m_selectedElements.Push(elementIds);
            }
            catch (Exception)
            {
              m_selectedElements.Push(new List<ElementId>());
            }
          }

          IList<Element> list = filteredElementCollector2.ToElements();
          // The link's elements are added to the progress total.
          m_elementCount += GetElementCount(list);
        }
        catch (Exception ex)
        {
          Logger.LogException("MooExportContext:OnLinkBegin", ex);
        }
      }
      // The document is pushed even when it is null, because OnLinkEnd always pops one document.
      m_mooDocs.Push(document);
      return RenderNodeAction.Proceed;
    }

    /// <summary>
    /// Pop the transform, the node and the document pushed 
    /// for the link, since the link has finished exporting.
    /// </summary>
    public void OnLinkEnd(LinkNode node)
    {
      if (!GetIncludeLinkedFiles(m_s))
        return;

      // Clears the selected-link marker when it matches the current element, and puts the link
      // state back to its defaults.
      if (m_selectedLinkId == CurrentElementId)
        m_selectedLinkId = GetInvalidElementId();
      m_linkModified = m_boundsChanged;
      m_linkCounter = 0;

      try
      {
        // The transform and the document are always popped. The node, shape and selection entries
        // are popped only when the link has a document, which matches the pushes in OnLinkBegin.
        m_currentTransforms.Pop();
        if (node.GetDocument() != null)
        {
          m_mooNodes.Pop();
          m_totalShapes.Pop();
          if (m_s.ExportContent == ExportSettings.ExportContentMode.Selection)
            m_selectedElements.Pop();
        }
        m_mooDocs.Pop();
      }
      catch (Exception ex)
      {
        LogError("MooExportContext:OnLinkEnd", ex);
      }
    }

    /// <summary>
    /// Export a light node as a light item of the scene tree.
    /// </summary>
    public void OnLight(LightNode node)
    {
      // Lights become Light items under the current node, placed by the light's own transform and
      // never scaled or excluded.
      m_itemCounter++;
      long mId = GetNextId(GuidFactory.GetInstance(), GuidFactory.GuidKind.INTEXT_ID_LIGHT, CurrentElementId.IntegerValue, m_itemCounter);
      SceneNode mooNode = m_info.GetDocument().CreateItem(mId, GetNodeName(node), CurrentNode, string.Empty, SceneNode.ItemKind.Light);
      mooNode.SetScaled(false);
      mooNode.SetExcluded(false);
      DalnoRo.Framework.MathLib.Matrix value = ToMatrix(GetContentTransform(node));
      SetNodeMatrix(mooNode, value);
      GetContentAsset(node);
    }

    /// <summary>
    /// Export a RPC node.
    /// </summary>
    public void OnRPC(RPCNode node)
    {
      // RPC content becomes a Replaceable item under the current node. When object sync is on, its
      // substitution key is the "RPCTypeID" value taken from the asset.
      m_itemCounter++;
      long mId = GetNextId(GuidFactory.GetInstance(), GuidFactory.GuidKind.INTEXT_ID_RPC, GetIntegerId(CurrentElementId), m_itemCounter);
      SceneNode mooNode = GetSceneBuilder(m_info).CreateItem(mId, GetNodeName(node), CurrentNode, string.Empty, SceneNode.ItemKind.Replaceable);
      mooNode.SetScaled(false);
      mooNode.SetExcluded(false);
      DalnoRo.Framework.MathLib.Matrix value = ToMatrix(node.GetTransform());
      mooNode.SetLocalTransform(value);
      Asset asset = node.GetAsset();
      if (m_s.GetSyncTMObject())
        mooNode.SetSubstitutionKey(MaterialLibraryHelper.DumpAssetProperties(asset, "RPCTypeID"));
    }

    /// <summary>
    /// Curves, polylines and points are skipped, so Revit does not descend into them and only
    /// polymesh geometry is exported.
    /// </summary>
    public RenderNodeAction OnCurve(CurveNode node)
    {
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

    public void OnLineSegment(LineSegment segment)
    {
    }

    public void OnPolylineSegments(PolylineSegments segments)
    {
    }

    public void OnText(TextNode node)
    {
    }

    #endregion

    #region members

    /// <summary>
    /// Link counters per host document, mapping a link id to its 1-based counter; being static, it
    /// is shared by every context object.
    /// </summary>
    static Dictionary<Document, Dictionary<int, int>> s_linkIndices = new Dictionary<Document, Dictionary<int, int>>();

    #endregion // members

    /// <summary>
    /// The static members from here on are one-line wrappers, each forwarding its arguments to a
    /// single member of the Revit API, the .NET library or the scene classes.
    /// </summary>
    internal static int GetElementIdStackCount(Stack<ElementId> stack) { return stack.Count; }

    internal static ElementId GetInvalidElementId() { return ElementId.InvalidElementId; }

    internal static int GetSceneNodeStackCount(Stack<SceneNode> stack) { return stack.Count; }

    internal static SiteLocation GetSiteLocation(Document document) { return document.SiteLocation; }

    internal static ElementId GetElementId(Element element) { return element.Id; }

    /// <summary>
    /// Builds a handle from a kind, an integer id and a counter through the given factory.
    /// </summary>
    internal static long GetNextId(GuidFactory factory, GuidFactory.GuidKind kind, int id, int counter) { return factory.BuildHandle(kind, id, counter); }

    internal static int GetIntegerId(ElementId id) { return id.IntegerValue; }

    internal static Category GetCategory(Categories categories, BuiltInCategory category) { return categories[category]; }

    internal static Thread GetCurrentThread() { return Thread.CurrentThread; }

    internal static object CloneCulture(CultureInfo culture) { return culture.Clone(); }

    internal static ExportSettings.ExportContentMode GetExportContent(ExportSettings settings) { return settings.ExportContent; }

    internal static void LogError(string context, Exception exception) { Logger.LogException(context, exception); }

    internal static DocumentCache GetDocumentCache() { return DocumentCache.GetInstance(); }

    internal static string GetLogFolder() { return Logger.GetDefaultFolder(); }

    internal static void SetMaterialIndex(MeshExporter mesh, int index) { mesh.SetMaterialIndex(index); }

    internal static int GetVertexCount(LinkedList<MeshExporter.MeshVertex> vertices) { return vertices.Count; }

    internal static int GetPointCount(PolymeshTopology topology) { return topology.NumberOfPoints; }

    internal static float GetScaleU(MaterialRecord material) { return material.GetScaleU(); }

    internal static float GetOffsetU(MaterialRecord material) { return material.GetOffsetU(); }

    internal static double GetV(UV uv) { return uv.V; }

    internal static float GetScaleV(MaterialRecord material) { return material.GetScaleV(); }

    internal static double GetU(UV uv) { return uv.U; }

    internal static int GetFacetCount(PolymeshTopology topology) { return topology.NumberOfFacets; }

    internal static bool IsDifferentId(ElementId first, ElementId second) { return first != second; }

    internal static bool IsColorValid(Color color) { return color.IsValid; }

    internal static Color GetMaterialBaseColor(Material material) { return material.Color; }

    internal static byte GetBlueComponent(Color color) { return color.Blue; }

    internal static void SetMaterialColor(MaterialRecord material, DalnoRo.Framework.MathLib.Color3 color) { material.SetDiffuseColor(color); }

    internal static bool GetSyncTMMaterial(ExportSettings settings) { return settings.GetSyncTMMaterial(); }

    internal static bool IsPropertyDifferent(PropertyInfo first, PropertyInfo second) { return first != second; }

    internal static DalnoRo.Framework.MathLib.Color3 GetDiffuseColor(MaterialRecord material) { return material.GetDiffuseColor(); }

    internal static ExportSettings.TextureExportMode GetTextureMode(ExportSettings settings) { return settings.ExportTextures; }

    internal static string ConcatPath(string first, string second, string third) { return string.Concat(first, second, third); }

    internal static string GetFileName(string path) { return Path.GetFileName(path); }

    internal static void RegisterAsset(SceneExporter exporter, string key, string value) { exporter.AddCustomData(key, value); }

    internal static void SetScaleV(MaterialRecord material, float value) { material.SetScaleV(value); }

    internal static void SetOffsetU(MaterialRecord material, float value) { material.SetOffsetU(value); }

    internal static void SetOffsetV(MaterialRecord material, float value) { material.SetOffsetV(value); }

    internal static Element GetDocumentElement(Document document, ElementId id) { return document.GetElement(id); }

    internal static void SetLevelOfDetail(ViewNode node, int levelOfDetail) { node.LevelOfDetail = levelOfDetail; }

    internal static CameraInfo GetCameraInfo(ViewNode node) { return node.GetCameraInfo(); }

    internal static BoundingBoxXYZ GetSectionBox(View3D view) { return view.GetSectionBox(); }

    internal static FilteredElementCollector FilterByClass(FilteredElementCollector collector, Type type) { return collector.OfClass(type); }

    internal static bool RemoveTrackedElement(Document document, int id) { return EventManager.RemoveTrackedElement(document, id); }

    internal static string GetElementName(Element element) { return element.Name; }

    /// <summary>
    /// Creates a scene item under the given parent, or at the root when the parent is null.
    /// </summary>
    internal static SceneNode CreateSceneNode(SceneBuilder builder, long id, string name, SceneNode parent, string key, SceneNode.ItemKind kind) { return builder.CreateItem(id, name, parent, key, kind); }

    internal static bool AreElementIdsEqual(ElementId first, ElementId second) { return first == second; }

    internal static void SetNodeScaled(SceneNode node, bool value) { node.SetScaled(value); }

    internal static ViewOrientation3D GetView3DOrientation(View3D view) { return view.GetOrientation(); }

    internal static bool MoveNextElement(IEnumerator<Element> enumerator) { return enumerator.MoveNext(); }

    internal static void DisposeEnumerator(IDisposable disposable) { disposable.Dispose(); }

    internal static XYZ CrossDirection(XYZ first, XYZ second) { return first.CrossProduct(second); }

    internal static XYZ NormalizeVector(XYZ vector) { return vector.Normalize(); }

    internal static double GetX(XYZ point) { return point.X; }

    internal static double GetY(XYZ point) { return point.Y; }

    internal static void RegisterItem(GuidFactory factory, int group, long item) { factory.RegisterItem(group, item); }

    internal static GuidFactory GetIdGenerator() { return GuidFactory.GetInstance(); }

    internal static SceneExporter.SyncState GetSyncState(SceneExporter exporter) { return exporter.GetSyncState(); }

    internal static bool ContainsElementId(DocumentCache cache, Document document, long id) { return cache.ContainsElementId(document, id); }

    internal static ElementId GetTypeId(Element element) { return element.GetTypeId(); }

    internal static Category GetCategoryOf(Element element) { return element.Category; }

    internal static void SetNodeLayerId(SceneNode node, long value) { node.SetLayerId(value); }

    internal static void SetNodeSourceId(SceneNode node, long value) { node.SetSourceId(value); }

    internal static void SetNodeExcluded(SceneNode node, bool value) { node.SetExcluded(value); }

    internal static FamilySymbol GetFamilySymbol(FamilyInstance instance) { return instance.Symbol; }

    internal static bool GetBimInfo(ExportSettings settings) { return settings.GetBimInfo(); }

    internal static ExportSettings.CollapseOption GetCollapseMode(ExportSettings settings) { return settings.CollapseMode; }

    internal static string ConcatStrings(string first, string second) { return string.Concat(first, second); }

    internal static string GetCategoryName(Category category) { return category.Name; }

    internal static void SetNodeGroupId(SceneNode node, long value) { node.SetGroupId(value); }

    internal static string GetDocumentPath(Document document) { return document.PathName; }

    internal static long RegisterMaterial(SceneExporter exporter, int groupId, int objectId, string name) { return exporter.RegisterMaterial(groupId, objectId, name); }

    internal static void MarkElementDeleted(Document document, int id) { EventManager.MarkElementAsDeleted(document, id); }

    internal static int GetListCapacity(List<MeshExporter> list) { return list.Capacity; }

    internal static int GetMeshCount(Dictionary<int, MeshExporter> meshes) { return meshes.Count; }

    internal static void ClearMeshes(Dictionary<int, MeshExporter> meshes) { meshes.Clear(); }

    internal static ElementId GetGroupSymbolId(GroupNode node) { return node.GetSymbolId(); }

    internal static BoundingBoxXYZ GetBoundingBox(Element element, View view) { return element.get_BoundingBox(view); }

    internal static Parameter GetParameter(Element element, BuiltInParameter parameter) { return element.get_Parameter(parameter); }

    internal static bool HasParameterValue(Parameter parameter) { return parameter.HasValue; }

    internal static long GetNodeCustomValue(SceneNode node) { return node.GetCustomValue(); }

    internal static long GetNodeGroupId(SceneNode node) { return node.GetGroupId(); }

    internal static long GetNodeSourceId(SceneNode node) { return node.GetSourceId(); }

    internal static DalnoRo.Framework.MathLib.Matrix ToMatrix(Transform transform) { return MaterialLibraryHelper.ToMatrix(transform); }

    internal static bool GetSyncTMObject(ExportSettings settings) { return settings.GetSyncTMObject(); }

    internal static void SetNodeCustomValue(SceneNode node, long value) { node.SetCustomValue(value); }

    internal static void SetNodeIndex(SceneNode node, int index) { node.SetIndex(index); }

    internal static void SetNodeMatrix(SceneNode node, DalnoRo.Framework.MathLib.Matrix matrix) { node.SetLocalTransform(matrix); }

    internal static string GetNodeName(RenderNode node) { return node.NodeName; }

    internal static long GetNodeLayerId(SceneNode node) { return node.GetLayerId(); }

    internal static int GetSceneIndex(SceneNode node) { return node.GetIndex(); }

    internal static Type GetTypeFromHandle(RuntimeTypeHandle handle) { return Type.GetTypeFromHandle(handle); }

    internal static ElementId GetParentId(RevitLinkType linkType) { return linkType.GetParentId(); }

    internal static bool IsTrackedElement(Document document, int id) { return EventManager.IsTrackedElement(document, id); }

    internal static SceneBuilder GetSceneBuilder(SceneExporter exporter) { return exporter.GetDocument(); }

    internal static void SetNodeVisible(SceneNode node, bool value) { node.SetVisible(value); }

    internal static View GetActiveView(Document document) { return document.ActiveView; }

    internal static Autodesk.Revit.UI.Selection.Selection GetSelection(UIDocument uiDocument) { return uiDocument.Selection; }

    internal static int GetElementCount(ICollection<Element> elements) { return elements.Count; }

    internal static bool GetIncludeLinkedFiles(ExportSettings settings) { return settings.GetIncludeLinkedFiles(); }

    internal static Transform GetContentTransform(ContentNode node) { return node.GetTransform(); }

    internal static Asset GetContentAsset(ContentNode node) { return node.GetAsset(); }
  }
}
