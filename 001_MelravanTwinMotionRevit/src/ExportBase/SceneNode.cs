/*
 * Keeps a tree of export nodes and turns it into C3DScene nodes. Each node holds a local
 * transform, a list of MeshExporter sources and metadata such as JSON, parameters and a
 * substitution key. The parent/child links are kept on both sides by SetParent, and the world
 * transform is worked out from them on demand. BuildScene walks the tree depth-first through the
 * exporter's document and scene, creates container, variant and instance nodes, and prunes
 * children that produced nothing. ReleaseNode clears a subtree only when no source objects remain
 * anywhere inside it.
 */
using System.Collections.Generic;
using DocumentModel;
using GroupObjectExport;
using DalnoRo.Framework.Mootools;
using MeshExport;
using ObjectHandles;

namespace ExportBase
{
    internal abstract class SceneNode
    {
        private long guid;

        private string nodeName;

        private SceneExporter exporter;

        private DalnoRo.Framework.MathLib.Matrix localTransform;

        private List<MeshExporter> sourceObjects;
        /// <summary>
        /// When set, BuildScene emits a single hidden cube for this node in place of its children
        /// and source objects.
        /// </summary>
        private bool scaled;
        private bool excluded;
        private int index;
        private bool loaded;
        private SceneNode parent;
        private List<SceneNode> children;
        /// <summary>
        /// Only its low 32 bits reach the scene, as collapse-filter custom data.
        /// </summary>
        private long customValue;
        private long sourceId;
        private long layerId;
        private long groupId;
        private Dictionary<string, string[]> parameters;
        private string jsonData;
        /// <summary>
        /// Copied to the scene node only when non-null and non-empty.
        /// </summary>
        private string substitutionKey;

        /// <summary>
        /// The aliases share values, so only four distinct values exist: Group, Instance and Link
        /// are 0, Mesh and Camera are 1, Line is 2, and Dummy, Light and Replaceable are 3.
        /// Comparisons cannot tell an alias from its base member.
        /// </summary>
        internal enum ItemKind
        {
            Group,
            Instance = Group,
            Link = Group,
            Mesh,
            Camera = Mesh,
            Line,
            Dummy,
            Light = Dummy,
            Replaceable = Dummy,
        }

        /// <summary>
        /// Both lists start empty, so GetChildren and GetSourceObjects are non-null unless a caller
        /// passes null to SetSourceObjects. The transform starts as identity. Parameters stay null
        /// until set, and BuildScene checks for that.
        /// </summary>
        internal SceneNode(SceneExporter exporter, long id, string name, string uniqueId)
        {
            SetExporter(exporter);
            SetGuid(id);
            SetNodeName(name);
            SetSubstitutionKey(uniqueId);
            SetJsonData(string.Empty);
            SetLocalTransform(DalnoRo.Framework.MathLib.Matrix.Identity);
            SetSourceObjects(new List<MeshExporter>());
            SetChildren(new List<SceneNode>());
        }

        /// <summary>
        /// Visibility is stored inverted, in the excluded flag.
        /// </summary>
        internal void SetVisible(bool visible)
        {
            SetExcluded(!visible);
        }

        /// <summary>
        /// Called once per BuildScene, and only when a new container node is created. The result
        /// gets the collapse-filter custom data.
        /// </summary>
        protected abstract C3DBaseObject CreateBaseObject(C3DSceneNode node);

        internal long GetGuid()
        {
            return guid;
        }

        internal void SetGuid(long value)
        {
            guid = value;
        }

        internal string GetNodeName()
        {
            return nodeName;
        }

        internal void SetNodeName(string value)
        {
            nodeName = value;
        }

        private SceneExporter GetExporter()
        {
            return exporter;
        }

        private void SetExporter(SceneExporter value)
        {
            exporter = value;
        }

        internal DalnoRo.Framework.MathLib.Matrix GetLocalTransform()
        {
            return localTransform;
        }

        internal void SetLocalTransform(DalnoRo.Framework.MathLib.Matrix value)
        {
            localTransform = value;
        }

        /// <summary>
        /// Recomputed on each call by recursing to the root, with no caching. A root's world
        /// transform is its local one. With translations only, a parent moved by (10,0,0) and a
        /// child moved by (0,5,0) give a child world offset of (10,5,0).
        /// </summary>
        internal DalnoRo.Framework.MathLib.Matrix GetWorldTransform()
        {
            if (GetParent() != null)
            {
                return GetParent().GetWorldTransform() * GetLocalTransform();
            }
            return GetLocalTransform();
        }

        internal List<MeshExporter> GetSourceObjects()
        {
            return sourceObjects;
        }

        internal void SetSourceObjects(List<MeshExporter> objects)
        {
            sourceObjects = objects;
        }

        internal bool IsScaled()
        {
            return scaled;
        }

        internal void SetScaled(bool value)
        {
            scaled = value;
        }

        internal bool IsExcluded()
        {
            return excluded;
        }

        internal void SetExcluded(bool isExcluded)
        {
            excluded = isExcluded;
        }

        internal int GetIndex()
        {
            return index;
        }

        internal void SetIndex(int value)
        {
            index = value;
        }

        internal bool IsLoaded()
        {
            return loaded;
        }

        internal void SetLoaded(bool value)
        {
            loaded = value;
        }

        internal SceneNode GetParent()
        {
            return parent;
        }

        /// <summary>
        /// The node leaves the old parent's list before it joins the new one, so it appears in at
        /// most one list through this method. Passing null just detaches it. Setting the same
        /// parent again moves the node to the end of that parent's children.
        /// </summary>
        internal void SetParent(SceneNode value)
        {
            if (parent != null)
            {
                parent.GetChildren().Remove(this);
            }

            parent = value;
            if (parent != null)
            {
                parent.GetChildren().Add(this);
            }
        }

        /// <summary>
        /// Private, so outside code reads children through GetChildCount and GetChild, and changes
        /// them through SetParent.
        /// </summary>
        private List<SceneNode> GetChildren()
        {
            return children;
        }

        private void SetChildren(List<SceneNode> value)
        {
            children = value;
        }

        internal long GetCustomValue()
        {
            return customValue;
        }

        internal void SetCustomValue(long value)
        {
            customValue = value;
        }

        internal long GetSourceId()
        {
            return sourceId;
        }

        internal void SetSourceId(long value)
        {
            sourceId = value;
        }

        internal long GetLayerId()
        {
            return layerId;
        }

        internal void SetLayerId(long value)
        {
            layerId = value;
        }

        internal long GetGroupId()
        {
            return groupId;
        }

        internal void SetGroupId(long value)
        {
            groupId = value;
        }

        internal Dictionary<string, string[]> GetParameters()
        {
            return parameters;
        }

        internal void SetParameters(Dictionary<string, string[]> value)
        {
            parameters = value;
        }

        internal string GetJsonData()
        {
            return jsonData;
        }

        internal void SetJsonData(string value)
        {
            jsonData = value;
        }

        internal string GetSubstitutionKey()
        {
            return substitutionKey;
        }

        internal void SetSubstitutionKey(string value)
        {
            substitutionKey = value;
        }

        internal int GetChildCount()
        {
            return GetChildren().Count;
        }

        /// <summary>
        /// The index must be between 0 and GetChildCount() - 1, or the List indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal SceneNode GetChild(int i)
        {
            return GetChildren()[i];
        }

        /// <summary>
        /// Returns how many scene items this subtree created. Each container node, base object,
        /// group node and variant node counts as one. A return of 0 tells the calling parent to
        /// drop this node from its children.
        /// </summary>
        internal int BuildScene(SceneExporter exportParam, C3DScene scene, C3DSceneNode parentObject, bool useInstances)
        {
            var count = 0;

            // A group with no children and no sources yields 0, so its parent prunes it.
            if (this is GroupObjectExporter && GetChildren().Count == 0 && GetSourceObjects().Count == 0)
            {
                return count;
            }

            // In the scaled path, a node without sources yields 0. Otherwise it counts exactly 1
            // for the cube, and its children are neither built nor pruned.
            if (IsScaled())
            {
                float scaleX = 1f, scaleY = 1f, scaleZ = 1f;
                if (GetSourceObjects().Count <= 0)
                {
                    return count;
                }

                // Masking keeps the low 32 bits before the cast: 0x1_00000005 becomes 5. Masked
                // values above 0x7FFFFFFF come out negative as an int.
                C3DSceneNode scaleNode = exportParam.GetDocument()
                    .AddCube(scaleX, scaleY, scaleZ, (int)(GetLayerId() & 0xFFFFFFFFL), GetGuid(), GetJsonData());
                scaleNode.MarkAsHidden(true);

                // The cube takes this node's world transform, or the first child's world transform
                // when children exist.
                if (GetChildren().Count == 0)
                {
                    scaleNode.SetNodeLocalTM(0, GetWorldTransform());
                }
                else
                {
                    scaleNode.SetNodeLocalTM(0, GetChildren()[0].GetWorldTransform());
                }

                count++;
                return count;
            }

            C3DSceneNode rootNode = parentObject;
            // One group node wraps this subtree, and the flag is cleared so descendants do not
            // nest further groups. With no parentObject the flag stays true, so each direct child
            // creates its own group.
            if (useInstances && parentObject != null)
            {
                rootNode = exportParam.GetDocument().BuildGroupNode(parentObject, GetGroupId(), GetSourceId());
                count++;
                useInstances = false;
            }

            // With no parent and no group, items attach to the scene root.
            if (rootNode == null)
            {
                rootNode = scene.GetRoot();
            }

            C3DSceneNode node = rootNode;
            // When the root's GUID is of primary kind, no container node is made. Sources and
            // children then attach straight to rootNode, and the name, base object and metadata
            // steps here are skipped.
            if (!GuidFactory.GetInstance().IsPrimaryKind(rootNode.GetObjectGUID()))
            {
                node = scene.CreateChildNode(rootNode);
                node.MarkAsSelected(true);
                node.SetName(GetNodeName());
                node.SetCollapseKey(rootNode.GetCollapseKeyName(), rootNode.GetCollapseKeyGuid());
                count++;
                // The base object is counted apart from the node, so a new container adds 2.
                C3DBaseObject lodObj = CreateBaseObject(node);
                count++;
                node.SetObjectGUID(rootNode.GetObjectGUID(), GetGuid(),
                    GuidFactory.GetInstance().IsPrimaryKind(GetGuid()));

                if (GetJsonData() != string.Empty)
                {
                    node.SetJsonData(GetJsonData());
                }

                if (GetParameters() != null)
                {
                    node.SetParametersInfos(GetParameters());
                }

                if (!string.IsNullOrEmpty(GetSubstitutionKey()))
                {
                    node.SetSubstitutionKey(GetSubstitutionKey());
                }

                // Truncated like the layer id above.
                lodObj.SetIntCustomData(SceneExporter.CollapseFilterId, (int)(GetCustomValue() & 0xFFFFFFFFL));
                // Only nodes whose own GUID is of mesh kind are recorded in the document's
                // itemNodes.
                if (GuidFactory.GetInstance().IsMeshKind(GetGuid()))
                {
                    exportParam.GetDocument().itemNodes.Add(this, node);
                }
            }

            // An empty leaf keeps its local transform. Any other container gets identity, because
            // each variant node below is given the full world transform directly.
            if (GetChildren().Count == 0 && GetSourceObjects().Count == 0)
            {
                node.SetNodeLocalTM(0, GetLocalTransform());
            }
            else
            {
                node.SetNodeLocalTM(0, DalnoRo.Framework.MathLib.Matrix.Identity);
            }

            // Each source object gets its own variant node under the container.
            foreach (MeshExporter variant in GetSourceObjects())
            {
                C3DSceneNode variantNode = scene.CreateChildNode(node);
                count++;
                variantNode.MarkAsSelected(true);
                variantNode.SetNodeLocalTM(0, GetWorldTransform());
                variantNode.SetCollapseKey(node.GetCollapseKeyName(), node.GetCollapseKeyGuid());
                C3DGeomObject variantGeom = variant.GeomObject;

                // On first use of a source, its geometry is created and filled. Only when
                // FillGeometry succeeds are the geometry, node and SortIndex = 1 stored, so a
                // failed fill is tried again the next time this source appears. The name uses the
                // low 16 bits of the id: 0x12345 gives "Name_9029".
                if (variantGeom == null)
                {
                    variantGeom = variantNode.Create3DGeomObject();
                    if (variant.FillGeometry(exportParam, scene, variantGeom))
                    {
                        variant.GeomObject = variantGeom;
                        variant.SceneNode = variantNode;
                        variant.SortIndex = 1;
                    }

                    variantNode.SetName(variant.Name + "_" + (variant.Id & 65535L));
                    variantNode.SetObjectGUID(node.GetObjectGUID(), variant.Id, false);
                    variantGeom.SetIntCustomData(SceneExporter.CollapseFilterId,
                        (int)(GetCustomValue() & 0xFFFFFFFFL));
                    variantNode.SetInstanceGUID(variant.Id);
                }
                else
                {
                    // Later uses share the stored geometry as an instance. SortIndex goes into the
                    // packed GUID and then increases, so successive instances get 1, 2, 3 and so
                    // on, each with a distinct GUID and name suffix.
                    C3DGeomObject instance = scene.CreateObjectInstance(variantGeom, variantNode);
                    long instanceGuid = GuidFactory.GetInstance().PackHandle(GuidFactory.GuidKind.MeshInstance,
                        node.GetObjectGUID(), variant.Id, variant.SortIndex);
                    variant.SortIndex = variant.SortIndex + 1;
                    variantNode.SetName(variant.Name + "_" + (instanceGuid & 65535L));
                    variantNode.SetObjectGUID(node.GetObjectGUID(), instanceGuid, false);
                    variantNode.SetInstanceGUID(variant.Id);
                    instance.SetIntCustomData(SceneExporter.CollapseFilterId,
                        (int)(GetCustomValue() & 0xFFFFFFFFL));
                }

                // These writes go to the container node, which is rootNode itself when no
                // container was created. They repeat once per source.
                if (GetJsonData() != string.Empty)
                {
                    node.SetJsonData(GetJsonData());
                }

                if (GetParameters() != null)
                {
                    node.SetParametersInfos(GetParameters());
                }

                if (!string.IsNullOrEmpty(GetSubstitutionKey()))
                {
                    node.SetSubstitutionKey(GetSubstitutionKey());
                }
            }

            // Removal waits until after the loop, because changing a List inside its foreach
            // throws InvalidOperationException.
            List<SceneNode> childsToRemove = new List<SceneNode>(GetChildren().Count);

            foreach (SceneNode child in GetChildren())
            {
                // Children get the possibly cleared flag, so a group created above is not repeated
                // below.
                int newComponents = child.BuildScene(exportParam, scene, node, useInstances);
                if (newComponents == 0)
                {
                    childsToRemove.Add(child);
                }
                else
                {
                    count += newComponents;
                }
            }

            foreach (SceneNode child in childsToRemove)
            {
                GetChildren().Remove(child);
            }

            return count;
        }

        /// <summary>
        /// True only when neither this node nor any descendant has source objects. A null source
        /// list counts as empty, and the search stops at the first source found.
        /// </summary>
        internal bool HasValidChildren()
        {
            if (GetSourceObjects() != null && GetSourceObjects().Count > 0)
            {
                return false;
            }

            foreach (SceneNode child in GetChildren())
            {
                if (!child.HasValidChildren())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clears only subtrees with no source objects. The node is removed from its parent's list,
        /// but its parent field is kept, so GetWorldTransform still multiplies through that parent.
        /// </summary>
        internal void ReleaseNode()
        {
            if (!HasValidChildren())
            {
                return;
            }

            GetChildren().Clear();
            GetSourceObjects().Clear();

            if (parent != null)
            {
                parent.GetChildren().Remove(this);
            }
        }
    }
}
