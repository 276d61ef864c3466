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

    internal Action<float> progressCallback;

    private bool m_isCanceled;

    private ElementId m_selectedLinkId;

    private ElementId m_skippedElementId;

    private ElementId m_instanceSymbolId;

    private Dictionary<int, string> m_materialNames;

    private ElementId m_currentMaterialId;

    private MaterialRecord m_currentMaterial;

    private Stack<Document> m_mooDocs;

    private Stack<ElementId> m_meshIds;

    private Stack<SceneNode> m_mooNodes;

    private Stack<Transform> m_currentTransforms;

    private Stack<Dictionary<int, MeshExporter>> m_totalShapes;

    private Stack<ICollection<ElementId>> m_selectedElements;

    private int m_linkCounter;

    private int m_itemCounter;

    private UIDocument m_uiDoc;

    private Document m_doc;

    private SceneExporter m_info;

    private ExportSettings m_s;

    private bool m_isScaled;

    private bool m_isExcluded;

    private bool m_linkModified;

    private bool m_boundsChanged;

    private Category m_curveCategory;

    private Dictionary<string, Asset> m_hashAssetNames;

    internal TwinmotionExporter twinmotionExporter;

    private Dictionary<string, string> m_linkNames;

    private int m_elementCount;

    private int m_processedCount;

    private XYZ m_normal;

    private UV m_defaultUV;

    private View3D m_view3D;

    private HashSet<ElementId> m_modifiedElementIds;

    private Dictionary<int, BoundingBoxXYZ> m_instanceBounds;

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
      get
      {
        if (GetElementIdStackCount(m_meshIds) <= 0)
          return (ElementId)GetInvalidElementId();
        return m_meshIds.Peek();
      }
    }

    Element CurrentElement
    {
      get { return m_mooDocs.Peek().GetElement(CurrentElementId); }
    }

    SceneNode CurrentNode
    {
      get
      {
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
      CultureInfo cultureInfo = (CultureInfo)CloneCulture(((Thread)GetCurrentThread()).CurrentCulture);
      cultureInfo.NumberFormat.NumberDecimalSeparator = ".";
      ((Thread)GetCurrentThread()).CurrentCulture = cultureInfo;

      FilteredElementCollector filteredElementCollector;
      if (m_mooDocs.Peek().ActiveView == null)
        filteredElementCollector = new FilteredElementCollector(m_mooDocs.Peek());
      else
        filteredElementCollector = new FilteredElementCollector(m_mooDocs.Peek(), ((Element)m_mooDocs.Peek().ActiveView).Id);
      filteredElementCollector.WhereElementIsNotElementType();

      try
      {
        if (GetExportContent(m_s) == ExportSettings.ExportContentMode.Selection)
        {
          ICollection<ElementId> selection = m_uiDoc.Selection.GetElementIds();
          m_selectedElements.Push(selection);
        }
        IList<Element> list = filteredElementCollector.ToElements();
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
      if (twinmotionExporter == null)
        ((DocumentCache)GetViewFilterService()).SetElementIds(m_mooDocs.Peek(), null);
      GetLogger();
    }

    /// <summary>
    /// Export a Polymesh: its points and UVs are added as
    /// vertices and its facets as indices to the mesh of
    /// the current material of the current element.
    /// </summary>
    public void OnPolymesh(PolymeshTopology topology)
    {
      if (m_skippedElementId != ElementId.InvalidElementId)
        return;
      if (m_instanceSymbolId != (ElementId)null)
        return;

      try
      {
        Dictionary<int, MeshExporter> dictionary = m_totalShapes.Peek();
        MeshExporter mesh;
        if (!dictionary.TryGetValue(m_currentMaterialId.IntegerValue, out mesh))
        {
          long meshId = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.INTEXT_ID_GENERAL, CurrentElementId.IntegerValue, m_itemCounter);
          mesh = new MeshExporter(m_info, meshId, "Mesh" + m_itemCounter);
          SetMeshIndex(mesh, m_currentMaterialId.IntegerValue);
          dictionary[m_currentMaterialId.IntegerValue] = mesh;
          m_itemCounter++;
        }

        uint vertexOffset = (uint)GetVertexCount(mesh.Vertices);
        IList<XYZ> points = topology.GetPoints();
        IList<UV> uvs = topology.GetUVs();
        int pointCount = GetPointCount(topology);
        for (int i = 0; i < pointCount; i++)
        {
          XYZ point = points[i];
          if (topology.NumberOfUVs <= 0)
          {
            MeshExporter.MeshVertex plainVertex = new MeshExporter.MeshVertex(point, m_normal, m_defaultUV);
            mesh.Vertices.AddLast(plainVertex);
            continue;
          }

          UV value = uvs[i];
          UV uv;
          if (m_currentMaterial != null)
            uv = new UV((double)((float)value.U * GetScaleU(m_currentMaterial) + GetOffsetU(m_currentMaterial) * m_currentMaterial.GetGlossiness()), (double)((float)GetV(value) * m_currentMaterial.GetSpecularity() + m_currentMaterial.GetReflectance() * GetOffsetV(m_currentMaterial)));
          else
            uv = new UV((double)(float)GetU(value), (double)(float)GetV(value));

          MeshExporter.MeshVertex vertex = new MeshExporter.MeshVertex(point, m_normal, uv);
          mesh.Vertices.AddLast(vertex);
        }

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
        Logger.LogException("MooExportContext:OnPolymesh", ex);
      }
    }

    string GetCurrentElementName()
    {
      Element element = CurrentElement;
      if ((object)element != null)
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
      m_currentMaterial = null;
      m_currentMaterialId = (ElementId)GetInvalidElementId();
      if (CurrentNode == null)
        return;
      if (IsDifferentId(m_skippedElementId, GetInvalidElementId()))
        return;

      try
      {
        m_currentMaterialId = node.MaterialId;
        int key = GetIntegerId(m_currentMaterialId);
        if (m_info.GetHandlers().TryGetValue(key, out m_currentMaterial))
          return;

        Material material = m_mooDocs.Peek().GetElement(m_currentMaterialId) as Material;
        if ((object)material == null)
          return;

        m_currentMaterial = new MaterialRecord(m_info, GetNextId(GuidFactory.GetInstance(), GuidFactory.GuidKind.INTEXT_ID_MATERIAL, key, 0), material.Name);
        m_currentMaterial.SetSubstitutionKey3("");
        if (IsColorValid(material.Color))
          SetMaterialColor(m_currentMaterial, new DalnoRo.Framework.MathLib.Color3(((Color)GetMaterialBaseColor(material)).Red, ((Color)GetMaterialBaseColor(material)).Green, GetBlueComponent(material.Color)));
        else
          m_currentMaterial.SetDiffuseColor2(default(DalnoRo.Framework.MathLib.Color3));
        m_currentMaterial.SetOpacity(0.01f * (100 - material.Transparency));

        Asset asset = null;
        AppearanceAssetElement appearanceAssetElement = m_mooDocs.Peek().GetElement(material.AppearanceAssetId) as AppearanceAssetElement;
        if ((object)appearanceAssetElement != null)
          asset = appearanceAssetElement.GetRenderingAsset();

        if ((object)asset != null)
        {
          AssetProperty assetProperty = ((AssetProperties)asset).FindByName("VersionGUID");
          if ((object)assetProperty != null && IsTextureExportEnabled(m_s))
          {
            PropertyInfo propertyInfo = ((object)assetProperty).GetType().GetProperty("Value");
            if (IsPropertyDifferent(propertyInfo, null))
              m_currentMaterial.SetSubstitutionKey3(propertyInfo.GetValue((object)assetProperty).ToString());
          }

          string strTexturePath = (string)GetLogger();
          if (twinmotionExporter != null)
            strTexturePath = twinmotionExporter.TexturesPath;

          DalnoRo.Framework.MathLib.Color3 clsAlbedo = GetColor3(m_currentMaterial);
          string textureFile = string.Empty;
          if (m_s.ExportTextures != ExportSettings.TextureExportMode.None)
          {
            float fPatternRotation, fTextureOffsetU, fTextureOffsetV, fTextureScale;
            textureFile = MaterialLibraryHelper.ExtractTexture(asset, strTexturePath, ref clsAlbedo, out fPatternRotation, out fTextureOffsetU, out fTextureOffsetV, out fTextureScale);
            if (textureFile == string.Empty && m_hashAssetNames.TryGetValue(((AssetProperty)asset).Name, out asset))
              textureFile = MaterialLibraryHelper.ExtractTexture(asset, strTexturePath, ref clsAlbedo, out fPatternRotation, out fTextureOffsetU, out fTextureOffsetV, out fTextureScale);

            if (textureFile != string.Empty)
            {
              string textureKey = "img-";
              int hashCode = textureFile.GetHashCode();
              textureKey = string.Concat(textureKey, hashCode.ToString());
              if (GetTextureMode(m_s) == ExportSettings.TextureExportMode.AbsolutePath)
              {
                m_info.AddCustomData(textureKey, (string)ConcatPath(strTexturePath, "\\", Path.GetFileName(textureFile)));
              }
              else
              {
                DirectoryInfo directoryInfo = new DirectoryInfo(strTexturePath);
                RegisterAsset(m_info, textureKey, ConcatPath(directoryInfo.Name, "\\", GetFileName(textureFile)));
              }
              m_currentMaterial.SetLookupKey(textureKey);
              m_currentMaterial.SetGlossiness(fPatternRotation);
              SetAmbientFactor(m_currentMaterial, fTextureOffsetU);
              SetDiffuseFactor(m_currentMaterial, fTextureOffsetV);
              SetSpecularFactor(m_currentMaterial, fTextureScale);
            }
          }
          m_currentMaterial.SetDiffuseColor2(clsAlbedo);
        }
        m_info.GetHandlers()[key] = m_currentMaterial;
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
        Material material = GetDocumentElement(m_mooDocs.Peek(), materialId) as Material;
        if ((object)material != null)
          return ((Element)material).Name;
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
        if ((object)m_mooDocs.Peek().GetElement(materialId) is Material)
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
      return m_isCanceled;
    }

    /// <summary>
    /// Remember the exported 3D view and update the cached
    /// bounds from its section box, if one is active.
    /// </summary>
    public RenderNodeAction OnViewBegin(ViewNode node)
    {
      SetLevelOfDetail(node, -1);
      GetCameraInfo2(node);
      m_view3D = GetDocumentElement(m_mooDocs.Peek(), node.ViewId) as View3D;
      if ((object)m_view3D == null)
        return RenderNodeAction.Proceed;

      if (!m_view3D.IsSectionBoxActive)
      {
        m_boundsChanged = DocumentCache.GetInstance().UpdateBounds(m_mooDocs.Peek(), null);
      }
      else
      {
        BoundingBoxXYZ boundingBox = (BoundingBoxXYZ)GetSectionBox2(m_view3D);
        m_boundsChanged = ((DocumentCache)GetViewFilterService()).UpdateBounds(m_mooDocs.Peek(), boundingBox);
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
        object obj = FilterByClass(new FilteredElementCollector(m_mooDocs.Peek()), typeof(View3D));
        bool flag = false;
        IEnumerator<Element> enumerator = ((FilteredElementCollector)obj).GetEnumerator();
        try
        {
          while (MoveNextElement(enumerator))
          {
            View3D view = (View3D)(object)enumerator.Current;
            if (((View)view).IsTemplate)
              continue;

            if (m_info.GetSyncState() == SceneExporter.SyncState.ONLY_MODIFIED)
            {
              if (IsElementFlagged(m_mooDocs.Peek(), ((Element)view).Id.IntegerValue))
              {
                flag = true;
              }
              else
              {
                flag = false;
                foreach (ElementId modifiedId in m_modifiedElementIds)
                {
                  Element element = m_mooDocs.Peek().GetElement(modifiedId);
                  if ((object)element == null)
                    continue;
                  if (element.Name == (string)GetElementName(view))
                  {
                    flag = true;
                    break;
                  }
                }
              }
            }
            else
            {
              flag = true;
            }

            if (flag)
            {
              long inTEXT_ID_TIMELINE_ANIMATION = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.INTEXT_ID_TIMELINE_ANIMATION, GetIntegerId(GetElementId(view)), m_itemCounter);
              object item = CreateSceneNode(m_info.GetDocument(), inTEXT_ID_TIMELINE_ANIMATION, ((Element)view).Name, null, string.Empty, SceneNode.ItemKind.Camera);
              (item as MeshItem).SetActive(AreElementIdsEqual(((Element)view).Id, elementId));
              SetNodeHidden(item, false);
              ((SceneNode)item).SetExcluded(false);
              ViewOrientation3D viewOrientation3D = (ViewOrientation3D)GetView3DOrientation(view);
              DalnoRo.Framework.MathLib.Matrix value = CreateLookAtMatrix(viewOrientation3D.EyePosition, viewOrientation3D.EyePosition + viewOrientation3D.ForwardDirection, viewOrientation3D.UpDirection);
              ((SceneNode)item).SetLocalTransform(value);
            }
          }
        }
        finally
        {
          if (enumerator != null)
            DisposeEnumerator(enumerator);
        }
      }
      catch (Exception ex)
      {
        Logger.LogException("MooExportContext:OnViewEnd", ex);
      }
    }

    private DalnoRo.Framework.MathLib.Matrix CreateLookAtMatrix(XYZ eye, XYZ at, XYZ up)
    {
      DalnoRo.Framework.MathLib.Matrix result = default(DalnoRo.Framework.MathLib.Matrix);
      XYZ back = eye - at;
      back.Normalize();
      XYZ upDirection = up;
      XYZ right = (XYZ)CrossDirection(upDirection, back);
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
        if (elementId == m_skippedElementId)
          m_skippedElementId = (ElementId)GetInvalidElementId();
        if (m_selectedLinkId == elementId)
          m_selectedLinkId = ElementId.InvalidElementId;

        Dictionary<int, MeshExporter> value = m_totalShapes.Peek();
        if (value.Count > 0 && CurrentNode != null)
        {
          if (GetListCapacity(CurrentNode.GetSourceObjects()) < CurrentNode.GetSourceObjects().Count + GetMeshCount(value))
            CurrentNode.GetSourceObjects().Capacity += GetMeshCount(value);
          foreach (KeyValuePair<int, MeshExporter> current in value)
            CurrentNode.GetSourceObjects().Add(current.Value);
        }
        ClearMeshes(value);
      }
      catch (Exception ex)
      {
        Logger.LogException("MooExportContext:OnElementEnd", ex);
      }
      m_meshIds.Pop();
      m_mooNodes.Pop();
      m_totalShapes.Pop();
      m_instanceSymbolId = null;
    }

    public RenderNodeAction OnFaceBegin(FaceNode node)
    {
      return RenderNodeAction.Proceed;
    }

    public void OnFaceEnd(FaceNode node)
    {
    }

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
      m_itemCounter++;
      if (m_skippedElementId != (ElementId)GetInvalidElementId())
      {
        m_totalShapes.Push(new Dictionary<int, MeshExporter>());
        return RenderNodeAction.Skip;
      }

      string parameterName = string.Empty;
      Transform currentTransform = ((GroupNode)node).GetTransform();
      m_currentTransforms.Push(currentTransform);

      m_instanceSymbolId = (ElementId)GetGroupSymbolId(node);
      int index = m_instanceSymbolId.IntegerValue;
      BoundingBoxXYZ viewBoundingBox = CurrentElement.get_BoundingBox((View)m_view3D);
      if ((object)viewBoundingBox != null)
      {
        BoundingBoxXYZ modelBoundingBox = (BoundingBoxXYZ)GetBoundingBox(CurrentElement, null);
        if ((object)modelBoundingBox != null)
        {
          BoundingBoxXYZ knownBoundingBox = null;
          m_instanceBounds.TryGetValue(index, out knownBoundingBox);
          if (!viewBoundingBox.Min.IsAlmostEqualTo(modelBoundingBox.Min) || !viewBoundingBox.Max.IsAlmostEqualTo(modelBoundingBox.Max))
          {
            index = NextVariantIndex();
          }
          else if ((object)knownBoundingBox != null)
          {
            if (!(knownBoundingBox.Max - knownBoundingBox.Min).IsAlmostEqualTo(modelBoundingBox.Max - modelBoundingBox.Min))
              index = NextVariantIndex();
          }
          else if (!m_instanceBounds.ContainsKey(index))
          {
            m_instanceBounds.Add(index, modelBoundingBox);
          }
        }
      }

      SceneNode mooNode;
      Element element = m_mooDocs.Peek().GetElement(m_instanceSymbolId);
      if ((object)element is FamilySymbol)
      {
        Parameter parameter = (Parameter)GetParameter(element, unchecked((BuiltInParameter)(-1005195)));
        if ((object)parameter != null && HasParameterValue(parameter))
        {
          long id = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.INTEXT_ID_INSTANCE, GetIntegerId(CurrentElementId), m_itemCounter);
          mooNode = m_info.GetDocument().CreateItem(id, ((RenderNode)node).NodeName, CurrentNode, parameterName, SceneNode.ItemKind.Replaceable);
          mooNode.SetCustomValue(GetNodeId(CurrentNode));
          SetNodeCategory(mooNode, GetCategoryId(CurrentNode));
          mooNode.SetSourceId(GetNodeStart(CurrentNode));
          mooNode.SetLayerId(CurrentNode.GetLayerId());
          SetNodeHidden(mooNode, m_isScaled);
          mooNode.SetExcluded(m_isExcluded);
          DalnoRo.Framework.MathLib.Matrix transform = ToMatrix(m_currentTransforms.Peek());
          mooNode.SetIndex(index);
          mooNode.SetLocalTransform(transform);
          if (IsTextureExport(m_s))
            mooNode.SetSubstitutionKey2(parameter.AsString());
        }
        else
        {
          long id = ((GuidFactory)GetIdGenerator()).BuildHandle(GuidFactory.GuidKind.INTEXT_ID_INSTANCE, CurrentElementId.IntegerValue, m_itemCounter);
          mooNode = (SceneNode)CreateSceneNode(m_info.GetDocument(), id, ((RenderNode)node).NodeName, CurrentNode, parameterName, SceneNode.ItemKind.Instance);
          DalnoRo.Framework.MathLib.Matrix transform = ToMatrix(m_currentTransforms.Peek());
          SetNodeLength(mooNode, GetNodeId(CurrentNode));
          mooNode.SetGroupId(CurrentNode.GetGroupId());
          SetNodeId(mooNode, CurrentNode.GetSourceId());
          SetNodeParentId(mooNode, CurrentNode.GetLayerId());
          mooNode.SetScaled(m_isScaled);
          mooNode.SetExcluded(m_isExcluded);
          SetNodeIndex(mooNode, index);
          SetNodeMatrix(mooNode, transform);
        }
      }
      else
      {
        long id = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.INTEXT_ID_INSTANCE, CurrentElementId.IntegerValue, m_itemCounter);
        mooNode = m_info.GetDocument().CreateItem(id, (string)GetNodeName(node), CurrentNode, parameterName, SceneNode.ItemKind.Instance);
        mooNode.SetCustomValue(CurrentNode.GetCustomValue());
        SetNodeCategory(mooNode, GetCategoryId(CurrentNode));
        mooNode.SetSourceId(CurrentNode.GetSourceId());
        mooNode.SetLayerId(GetNodeParent(CurrentNode));
        SetNodeHidden(mooNode, m_isScaled);
        mooNode.SetExcluded(m_isExcluded);
        mooNode.SetIndex(index);
        DalnoRo.Framework.MathLib.Matrix transform = MaterialLibraryHelper.ToMatrix(m_currentTransforms.Peek());
        SetNodeMatrix(mooNode, transform);
      }
      m_mooNodes.Push(mooNode);

      m_totalShapes.Push(new Dictionary<int, MeshExporter>());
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
      if (m_skippedElementId != (ElementId)GetInvalidElementId())
        return;

      Dictionary<int, MeshExporter> dictionary = m_totalShapes.Peek();
      if (dictionary.Count > 0 && CurrentNode != null)
      {
        if (CurrentNode.GetSourceObjects().Capacity < CurrentNode.GetSourceObjects().Count + GetMeshCount(dictionary))
          CurrentNode.GetSourceObjects().Capacity += dictionary.Count;
        foreach (KeyValuePair<int, MeshExporter> current in dictionary)
          CurrentNode.GetSourceObjects().Add(current.Value);
        dictionary.Clear();

        if (m_instanceSymbolId == (ElementId)null)
        {
          int index = GetSceneIndex(CurrentNode);
          m_info.GetNodeItems()[index] = CurrentNode.GetSourceObjects();
          m_info.GetIdMap()[index] = ((ElementId)GetElementId(CurrentElement)).IntegerValue;
        }
      }
      m_instanceSymbolId = null;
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
      if (!m_s.GetIncludeLinkedFiles())
        return RenderNodeAction.Skip;

      m_currentTransforms.Push(Transform.Identity);
      Document document = node.GetDocument();
      ElementId symbolId = ((GroupNode)node).GetSymbolId();
      if ((object)document != null)
      {
        try
        {
          FilteredElementCollector filteredElementCollector = new FilteredElementCollector(m_mooDocs.Peek());
          filteredElementCollector.OfClass(GetTypeFromHandle(typeof(RevitLinkInstance).TypeHandle));
          filteredElementCollector.ToElements();
          GetDocumentElement(m_mooDocs.Peek(), symbolId);
          ElementId linkId = symbolId;
          foreach (RevitLinkInstance revitLinkInstance in filteredElementCollector)
          {
            RevitLinkType revitLinkType = m_mooDocs.Peek().GetElement(((Element)revitLinkInstance).GetTypeId()) as RevitLinkType;
            if (!((ElementId)GetParentId2(revitLinkType) == ElementId.InvalidElementId))
              continue;
            if (!(((Element)revitLinkType).Id == symbolId))
              continue;
            ((Instance)revitLinkInstance).GetTransform();
            if (!((Instance)revitLinkInstance).GetTransform().AlmostEqual(((GroupNode)node).GetTransform()))
              continue;
            linkId = (ElementId)GetElementId(revitLinkInstance);
            break;
          }

          Dictionary<int, int> dictionary = null;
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
          if (!m_linkNames.TryGetValue(document.PathName, out text) && MaterialLibraryHelper.TryGetFileName(document.PathName, out text))
            m_linkNames.Add(document.PathName, text);

          long inTEXT_ID_LINK = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.INTEXT_ID_LINK, GetIntegerId(linkId), m_linkCounter);
          m_linkModified = m_boundsChanged;
          if (!m_boundsChanged && GetExportMode(m_info) == SceneExporter.SyncState.ONLY_MODIFIED)
          {
            bool flag = EventManager.IsTrackedElement(m_mooDocs.Peek(), linkId.IntegerValue);
            if (!flag)
              flag = IsElementInSet(m_mooDocs.Peek(), symbolId.IntegerValue);
            m_linkModified |= flag;
          }

          text = text + "-" + m_linkCounter;
          SceneNode mooNode = (SceneNode)CreateSceneNode(GetSceneExporter(m_info), inTEXT_ID_LINK, text, null, string.Empty, SceneNode.ItemKind.Link);
          m_mooNodes.Push(mooNode);
          SetNodeVisible(mooNode, true);
          DalnoRo.Framework.MathLib.Matrix value = MaterialLibraryHelper.ToMatrix(((GroupNode)node).GetTransform());
          mooNode.SetLocalTransform(value);
          m_totalShapes.Push(new Dictionary<int, MeshExporter>());

          FilteredElementCollector filteredElementCollector2;
          if (GetActiveView(document) != null)
            filteredElementCollector2 = new FilteredElementCollector(document, ((Element)GetActiveView(document)).Id);
          else
            filteredElementCollector2 = new FilteredElementCollector(document);
          filteredElementCollector2.WhereElementIsNotElementType();

          if (m_s.ExportContent == ExportSettings.ExportContentMode.Selection)
          {
            if (m_selectedElements.Peek().Contains(linkId))
            {
              m_selectedLinkId = linkId;
              m_linkModified = true;
            }
            try
            {
              ICollection<ElementId> elementIds = ((Autodesk.Revit.UI.Selection.Selection)GetSelection(new UIDocument(document))).GetElementIds();
              m_selectedElements.Push(elementIds);
            }
            catch (Exception)
            {
              m_selectedElements.Push(new List<ElementId>());
            }
          }

          IList<Element> list = filteredElementCollector2.ToElements();
          m_elementCount += GetElementCount(list);
        }
        catch (Exception ex)
        {
          Logger.LogException("MooExportContext:OnLinkBegin", ex);
        }
      }
      m_mooDocs.Push(document);
      return RenderNodeAction.Proceed;
    }

    /// <summary>
    /// Pop the transform, the node and the document pushed 
    /// for the link, since the link has finished exporting.
    /// </summary>
    public void OnLinkEnd(LinkNode node)
    {
      if (!IsExportingLinks(m_s))
        return;

      if (m_selectedLinkId == CurrentElementId)
        m_selectedLinkId = (ElementId)GetInvalidElementId();
      m_linkModified = m_boundsChanged;
      m_linkCounter = 0;

      try
      {
        m_currentTransforms.Pop();
        if ((object)node.GetDocument() != null)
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
      m_itemCounter++;
      long mId = GetNextId(GuidFactory.GetInstance(), GuidFactory.GuidKind.INTEXT_ID_LIGHT, CurrentElementId.IntegerValue, m_itemCounter);
      SceneNode mooNode = m_info.GetDocument().CreateItem(mId, (string)GetNodeName(node), CurrentNode, string.Empty, SceneNode.ItemKind.Light);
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
      m_itemCounter++;
      long mId = GetNextId(GuidFactory.GetInstance(), GuidFactory.GuidKind.INTEXT_ID_RPC, GetIntegerId(CurrentElementId), m_itemCounter);
      SceneNode mooNode = ((SceneBuilder)GetSceneExporter(m_info)).CreateItem(mId, (string)GetNodeName(node), CurrentNode, string.Empty, SceneNode.ItemKind.Replaceable);
      mooNode.SetScaled(false);
      mooNode.SetExcluded(false);
      DalnoRo.Framework.MathLib.Matrix value = ToMatrix(((ContentNode)node).GetTransform());
      mooNode.SetLocalTransform(value);
      Asset asset = ((ContentNode)node).GetAsset();
      if (m_s.GetSyncTMObject())
        mooNode.SetSubstitutionKey2(MaterialLibraryHelper.DumpAssetProperties(asset, "RPCTypeID"));
    }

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

    static Dictionary<Document, Dictionary<int, int>> s_linkIndices = new Dictionary<Document, Dictionary<int, int>>();

    #endregion // members

    internal static int GetElementIdStackCount(object stack) { return ((Stack<ElementId>)stack).Count; }

    internal static object GetInvalidElementId() { return ElementId.InvalidElementId; }

    internal static int GetSceneNodeStackCount(object stack) { return ((Stack<SceneNode>)stack).Count; }

    internal static object GetSiteLocation(object document) { return ((Document)document).SiteLocation; }

    internal static object GetElementId(object element) { return ((Element)element).Id; }

    internal static long GetNextId(object factory, GuidFactory.GuidKind kind, int id, int counter) { return ((GuidFactory)factory).BuildHandle(kind, id, counter); }

    internal static int GetIntegerId(object id) { return ((ElementId)id).IntegerValue; }

    internal static object GetCategory(object categories, BuiltInCategory category) { return ((Categories)categories)[category]; }

    internal static object GetCurrentThread() { return Thread.CurrentThread; }

    internal static object CloneCulture(object culture) { return ((CultureInfo)culture).Clone(); }

    internal static ExportSettings.ExportContentMode GetExportContent(object settings) { return ((ExportSettings)settings).ExportContent; }

    internal static void LogError(object context, object exception) { Logger.LogException((string)context, (Exception)exception); }

    internal static object GetViewFilterService() { return DocumentCache.GetInstance(); }

    internal static object GetLogger() { return Logger.GetDefaultFolder(); }

    internal static void SetMeshIndex(object mesh, int index) { ((MeshExporter)mesh).SetMaterialIndex(index); }

    internal static int GetVertexCount(object vertices) { return ((LinkedList<MeshExporter.MeshVertex>)vertices).Count; }

    internal static int GetPointCount(object topology) { return ((PolymeshTopology)topology).NumberOfPoints; }

    internal static float GetScaleU(object material) { return ((MaterialRecord)material).GetGlossiness(); }

    internal static float GetOffsetU(object material) { return ((MaterialRecord)material).GetEmissiveness(); }

    internal static double GetV(object uv) { return ((UV)uv).V; }

    internal static float GetOffsetV(object material) { return ((MaterialRecord)material).GetSpecularity(); }

    internal static double GetU(object uv) { return ((UV)uv).U; }

    internal static int GetFacetCount(object topology) { return ((PolymeshTopology)topology).NumberOfFacets; }

    internal static bool IsDifferentId(object first, object second) { return (ElementId)first != (ElementId)second; }

    internal static bool IsColorValid(object color) { return ((Color)color).IsValid; }

    internal static object GetMaterialBaseColor(object material) { return ((Material)material).Color; }

    internal static byte GetBlueComponent(object color) { return ((Color)color).Blue; }

    internal static void SetMaterialColor(object material, DalnoRo.Framework.MathLib.Color3 color) { ((MaterialRecord)material).SetDiffuseColor2(color); }

    internal static bool IsTextureExportEnabled(object settings) { return ((ExportSettings)settings).GetSyncTMMaterial(); }

    internal static bool IsPropertyDifferent(object first, object second) { return (PropertyInfo)first != (PropertyInfo)second; }

    internal static DalnoRo.Framework.MathLib.Color3 GetColor3(object material) { return ((MaterialRecord)material).GetDiffuseColor(); }

    internal static ExportSettings.TextureExportMode GetTextureMode(object settings) { return ((ExportSettings)settings).ExportTextures; }

    internal static object ConcatPath(object first, object second, object third) { return string.Concat((string)first, (string)second, (string)third); }

    internal static object GetFileName(object path) { return Path.GetFileName((string)path); }

    internal static void RegisterAsset(object exporter, object key, object value) { ((SceneExporter)exporter).AddCustomData((string)key, (string)value); }

    internal static void SetAmbientFactor(object material, float value) { ((MaterialRecord)material).SetSpecularity(value); }

    internal static void SetDiffuseFactor(object material, float value) { ((MaterialRecord)material).SetEmissiveness(value); }

    internal static void SetSpecularFactor(object material, float value) { ((MaterialRecord)material).SetReflectance(value); }

    internal static object GetDocumentElement(object document, object id) { return ((Document)document).GetElement((ElementId)id); }

    internal static void SetLevelOfDetail(object node, int levelOfDetail) { ((ViewNode)node).LevelOfDetail = levelOfDetail; }

    internal static object GetCameraInfo2(object node) { return ((ViewNode)node).GetCameraInfo(); }

    internal static object GetSectionBox2(object view) { return ((View3D)view).GetSectionBox(); }

    internal static object FilterByClass(object collector, Type type) { return ((FilteredElementCollector)collector).OfClass(type); }

    internal static bool IsElementFlagged(object document, int id) { return EventManager.RemoveTrackedElement((Document)document, id); }

    internal static object GetElementName(object element) { return ((Element)element).Name; }

    internal static object CreateSceneNode(object builder, long id, object name, object parent, object key, SceneNode.ItemKind kind) { return ((SceneBuilder)builder).CreateItem(id, (string)name, (SceneNode)parent, (string)key, kind); }

    internal static bool AreElementIdsEqual(object first, object second) { return (ElementId)first == (ElementId)second; }

    internal static void SetNodeHidden(object node, bool value) { ((SceneNode)node).SetScaled(value); }

    internal static object GetView3DOrientation(object view) { return ((View3D)view).GetOrientation(); }

    internal static bool MoveNextElement(object enumerator) { return ((System.Collections.IEnumerator)enumerator).MoveNext(); }

    internal static void DisposeEnumerator(object disposable) { ((IDisposable)disposable).Dispose(); }

    internal static object CrossDirection(object first, object second) { return ((XYZ)first).CrossProduct((XYZ)second); }

    internal static object NormalizeVector(object vector) { return ((XYZ)vector).Normalize(); }

    internal static double GetX(object point) { return ((XYZ)point).X; }

    internal static double GetY(object point) { return ((XYZ)point).Y; }

    internal static void SetIdentifier(object factory, int id, long value) { ((GuidFactory)factory).RegisterItem(id, value); }

    internal static object GetIdGenerator() { return GuidFactory.GetInstance(); }

    internal static SceneExporter.SyncState GetExportMode(object exporter) { return ((SceneExporter)exporter).GetSyncState(); }

    internal static bool IsDocumentIncluded(object cache, object document, long id) { return ((DocumentCache)cache).ContainsElementId((Document)document, id); }

    internal static object GetTypeId2(object element) { return ((Element)element).GetTypeId(); }

    internal static object GetCategoryOf(object element) { return ((Element)element).Category; }

    internal static void SetNodeParentId(object node, long value) { ((SceneNode)node).SetLayerId(value); }

    internal static void SetNodeId(object node, long value) { ((SceneNode)node).SetSourceId(value); }

    internal static void SetNodeStatic(object node, bool value) { ((SceneNode)node).SetExcluded(value); }

    internal static object GetFamilySymbol(object instance) { return ((FamilyInstance)instance).Symbol; }

    internal static bool IsExportEnabled(object settings) { return ((ExportSettings)settings).GetBimInfo(); }

    internal static ExportSettings.CollapseOption GetCollapseMode(object settings) { return ((ExportSettings)settings).CollapseMode; }

    internal static object ConcatStrings(object first, object second) { return string.Concat((string)first, (string)second); }

    internal static object GetCategoryName(object category) { return ((Category)category).Name; }

    internal static void SetNodeCategory(object node, long value) { ((SceneNode)node).SetGroupId(value); }

    internal static object GetDocumentPath(object document) { return ((Document)document).PathName; }

    internal static long GetOrCreateId(object exporter, int id, int index, object name) { return ((SceneExporter)exporter).RegisterMaterial(id, index, (string)name); }

    internal static void MarkElementDeleted(object document, int id) { EventManager.MarkElementAsDeleted((Document)document, id); }

    internal static int GetListCapacity(object list) { return ((List<MeshExporter>)list).Capacity; }

    internal static int GetMeshCount(object meshes) { return ((Dictionary<int, MeshExporter>)meshes).Count; }

    internal static void ClearMeshes(object meshes) { ((Dictionary<int, MeshExporter>)meshes).Clear(); }

    internal static object GetGroupSymbolId(object node) { return ((GroupNode)node).GetSymbolId(); }

    internal static object GetBoundingBox(object element, object view) { return ((Element)element).get_BoundingBox((View)view); }

    internal static object GetParameter(object element, BuiltInParameter parameter) { return ((Element)element).get_Parameter(parameter); }

    internal static bool HasParameterValue(object parameter) { return ((Parameter)parameter).HasValue; }

    internal static long GetNodeId(object node) { return ((SceneNode)node).GetCustomValue(); }

    internal static long GetCategoryId(object node) { return ((SceneNode)node).GetGroupId(); }

    internal static long GetNodeStart(object node) { return ((SceneNode)node).GetSourceId(); }

    internal static DalnoRo.Framework.MathLib.Matrix ToMatrix(object transform) { return MaterialLibraryHelper.ToMatrix((Transform)transform); }

    internal static bool IsTextureExport(object settings) { return ((ExportSettings)settings).GetSyncTMObject(); }

    internal static void SetNodeLength(object node, long value) { ((SceneNode)node).SetCustomValue(value); }

    internal static void SetNodeIndex(object node, int index) { ((SceneNode)node).SetIndex(index); }

    internal static void SetNodeMatrix(object node, DalnoRo.Framework.MathLib.Matrix matrix) { ((SceneNode)node).SetLocalTransform(matrix); }

    internal static object GetNodeName(object node) { return ((RenderNode)node).NodeName; }

    internal static long GetNodeParent(object node) { return ((SceneNode)node).GetLayerId(); }

    internal static int GetSceneIndex(object node) { return ((SceneNode)node).GetIndex(); }

    internal static Type GetTypeFromHandle(RuntimeTypeHandle handle) { return Type.GetTypeFromHandle(handle); }

    internal static object GetParentId2(object linkType) { return ((RevitLinkType)linkType).GetParentId(); }

    internal static bool IsElementInSet(object document, int id) { return EventManager.IsTrackedElement((Document)document, id); }

    internal static object GetSceneExporter(object exporter) { return ((SceneExporter)exporter).GetDocument(); }

    internal static void SetNodeVisible(object node, bool value) { ((SceneNode)node).SetVisible(value); }

    internal static object GetActiveView(object document) { return ((Document)document).ActiveView; }

    internal static object GetSelection(object uiDocument) { return ((UIDocument)uiDocument).Selection; }

    internal static int GetElementCount(object elements) { return ((ICollection<Element>)elements).Count; }

    internal static bool IsExportingLinks(object settings) { return ((ExportSettings)settings).GetIncludeLinkedFiles(); }

    internal static object GetContentTransform(object node) { return ((ContentNode)node).GetTransform(); }

    internal static object GetContentAsset(object node) { return ((ContentNode)node).GetAsset(); }
  }
}
