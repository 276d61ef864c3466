/*
 * Builds a 3D scene tree from exported elements. CreateItem registers one SceneNode per element
 * id, and ExportItems walks the top-level items, passing each the shared C3DScene to build. While
 * building, items call BeginItemGroup and EndItemGroup, BuildGroupNode and AddCube. Those calls
 * share caches keyed by id (display nodes, root nodes, cube groups), so a node is created once and
 * reused on later calls. The collapse mode must be set before nodes are built, because collapse
 * keys are written only when a node is first created.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Melravan.TwinMotion.Revit;
using DocumentModel;
using DummyObjects;
using ExportBase;
using GroupObjectExport;
using DalnoRo.Framework.Mootools;
using ObjectHandles;
using SceneItems;

namespace SceneExport
{
    /// <summary>
    /// Holds the scene, the item registry and every node cache for one export; one instance backs
    /// one scene.
    /// </summary>
    internal class SceneBuilder
    {
        private string sceneName;

        private string rootName;

        private SceneExporter exporter;

        /// <summary>
        /// Items registered with no host; only these are walked directly by ExportItems.
        /// </summary>
        private List<SceneNode> items;

        /// <summary>
        /// Every registered item, hosted or not, in registration order; ValidateItems checks each
        /// of them.
        /// </summary>
        private List<SceneNode> allItems;

        private C3DScene scene;

        /// <summary>
        /// Group nodes opened by BeginItemGroup; AddCube attaches new cube groups under the current
        /// top.
        /// </summary>
        private Stack<C3DSceneNode> groupStack;

        /// <summary>
        /// One hidden group per category id, with a running counter used to name its cubes.
        /// </summary>
        private Dictionary<int, SceneBuilder.CubeGroup> cubeGroups;

        /// <summary>
        /// Display-level group nodes keyed by display id, created lazily in BuildGroupNode.
        /// </summary>
        private Dictionary<long, C3DSceneNode> displayNodes;

        /// <summary>
        /// Root-element group nodes keyed by root id; a root id maps to one node no matter which
        /// display it was first seen under.
        /// </summary>
        internal Dictionary<long, C3DSceneNode> sceneNodes;

        internal Dictionary<SceneNode, C3DSceneNode> itemNodes;

        private ExportSettings.CollapseOption exportMode;

        /// <summary>
        /// Lets CreateItem return the existing item for an element id instead of creating a
        /// duplicate.
        /// </summary>
        private Dictionary<long, SceneNode> itemsById;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SceneBuilder(SceneExporter exporter, string sceneName, string rootName)
        {
            // The caches start empty. The collapse mode starts as None, so no collapse keys are
            // written unless SetExportMode is called before nodes are built.
            this.groupStack = new Stack<C3DSceneNode>();
            this.cubeGroups = new Dictionary<int, SceneBuilder.CubeGroup>();
            this.displayNodes = new Dictionary<long, C3DSceneNode>();
            this.sceneNodes = new Dictionary<long, C3DSceneNode>();
            this.itemNodes = new Dictionary<SceneNode, C3DSceneNode>();
            this.exportMode = ExportSettings.CollapseOption.None;
            this.itemsById = new Dictionary<long, SceneNode>();
            this.SetExporter(exporter);
            this.SetSceneName(sceneName);
            this.SetRootName(rootName);
            // These numbers are only initial list capacities; both lists grow as needed.
            this.SetItems(new List<SceneNode>(10));
            this.SetAllItems(new List<SceneNode>(20000));
            this.SetScene(C3DScene.CreateScene());
            // The scale factor is set once on the new scene, before any node exists.
            this.GetScene().SetScaleFactor(30.48f);
        }

        /// <summary>
        /// Returns the group node for rootId, creating a display node and a root node on first use.
        /// When displayId equals rootId, no display level is added and the root sits directly under
        /// parentNode. Each 64-bit id is split into a low and a high 32-bit half for its handle;
        /// for example 0x0000000500000007 gives 7 and 5.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal C3DSceneNode BuildGroupNode(C3DSceneNode parentNode, long displayId, long rootId)
        {
            C3DSceneNode displayNode;
            if (displayId == rootId)
            {
                // Reusing the parent here keeps a root that is its own display element from being
                // nested under a display group of itself.
                displayNode = parentNode;
            }
            else if (!this.displayNodes.TryGetValue(displayId, out displayNode))
            {
                displayNode = this.GetScene().CreateChildNode(parentNode);
                displayNode.Create3DGroupObject();
                string displayName = this.GetExporter().GetMaterialName(displayId);
                displayNode.SetName(displayName);
                this.displayNodes.Add(displayId, displayNode);
                displayNode.SetObjectGUID(parentNode.GetObjectGUID(), SceneBuilder.GetGuidFactory().BuildHandle(GuidFactory.GuidKind.revit_display_element, (int)(displayId & 0xFFFFFFFFL), (int)(displayId >> 32)), false);
                // In ByElement and ByType modes the display group is keyed by its own name and id.
                if (this.exportMode == ExportSettings.CollapseOption.ByElement || this.exportMode == ExportSettings.CollapseOption.ByType)
                {
                    displayNode.SetCollapseKey(displayName, displayId);
                }
            }
            C3DSceneNode rootNode;
            // A cache hit skips creation entirely, so the display node passed on a later call for
            // the same root id is ignored.
            if (!this.sceneNodes.TryGetValue(rootId, out rootNode))
            {
                rootNode = this.GetScene().CreateChildNode(displayNode);
                rootNode.Create3DGroupObject();
                string rootNodeName = SceneBuilder.LookupName(this.GetExporter(), rootId);
                rootNode.SetName(rootNodeName);
                this.sceneNodes.Add(rootId, rootNode);
                SceneBuilder.SetNodeGuid(rootNode, displayNode.GetObjectGUID(), GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.revit_root_element, (int)(rootId & 0xFFFFFFFFL), (int)(rootId >> 32)), false);
                // In ByElement and ByType modes every root gets its display's name and id as key,
                // so roots under one display share a collapse key. In ByRoot mode each root is
                // keyed by its own name and id.
                if (this.exportMode == ExportSettings.CollapseOption.ByElement || this.exportMode == ExportSettings.CollapseOption.ByType)
                {
                    rootNode.SetCollapseKey(SceneBuilder.LookupName(this.GetExporter(), displayId), displayId);
                }
                else if (this.exportMode == ExportSettings.CollapseOption.ByRoot)
                {
                    SceneBuilder.SetNodeCollapseKey(rootNode, rootNodeName, rootId);
                }
            }
            return rootNode;
        }

        /// <summary>
        /// Adds a hidden cube under the category's hidden group and returns it. It returns null
        /// when the top of the group stack is null. A cube group is created on first use under the
        /// stack top at that moment, and later cubes of the same category go into that same group.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal C3DSceneNode AddCube(float w, float h, float d, int categoryId, long materialId, string ifcMaterialJson)
        {
            SceneBuilder.CubeGroup cubeGroup;
            // Peek throws on an empty stack, so a call needs an enclosing BeginItemGroup.
            if (this.groupStack.Peek() == null)
            {
                return null;
            }
            if (!this.cubeGroups.TryGetValue(categoryId, out cubeGroup))
            {
                cubeGroup = new SceneBuilder.CubeGroup();
                cubeGroup.GroupNode = this.GetScene().CreateChildNode(this.groupStack.Peek());
                // The group's handle comes from the category id with index 0, under the current
                // group's GUID.
                cubeGroup.GroupNode.SetObjectGUID(SceneBuilder.GetNodeGuid(this.groupStack.Peek()), SceneBuilder.ComputeGuid(GuidFactory.GetInstance(), GuidFactory.GuidKind.collection_info, categoryId, 0), false);
                cubeGroup.GroupNode.MarkAsHidden(true);
                SceneBuilder.CreateGroupObject(cubeGroup.GroupNode);
                SceneBuilder.SetNodeName(cubeGroup.GroupNode, this.GetExporter().GetMaterialName(categoryId));
                this.cubeGroups.Add(categoryId, cubeGroup);
            }
            C3DSceneNode cubeNode = this.GetScene().CreateChildNode(cubeGroup.GroupNode);
            cubeNode.MarkAsHidden(true);
            // The material id is used as the cube's GUID directly, parented to its category group.
            SceneBuilder.SetNodeGuid(cubeNode, cubeGroup.GroupNode.GetObjectGUID(), materialId, false);
            SceneBuilder.SetNodeJson(cubeNode, ifcMaterialJson);
            // Names run cube_0, cube_1 and so on within each category group, because the counter
            // is read before it is incremented.
            cubeNode.SetName(SceneBuilder.ConcatValues("cube_", cubeGroup.CubeCount));
            cubeGroup.CubeCount++;
            cubeNode.Create3DCubeObject(w, h, d);
            return cubeNode;
        }

        /// <summary>
        /// Opens a hidden group directly under the scene root, only for loaded items. EndItemGroup
        /// tests the same IsLoaded condition, so pushes and pops match for the same node.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void BeginItemGroup(SceneNode node)
        {
            if (!SceneBuilder.IsGroupItem(node))
            {
                return;
            }
            C3DSceneNode root = this.GetScene().GetRoot();
            C3DSceneNode groupNode = this.GetScene().CreateChildNode(root);
            SceneBuilder.SetNodeName(groupNode, SceneBuilder.GetItemName(node));
            groupNode.MarkAsHidden(true);
            groupNode.Create3DGroupObject();
            this.groupStack.Push(groupNode);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void EndItemGroup(SceneNode node)
        {
            if (!node.IsLoaded())
            {
                return;
            }
            this.groupStack.Pop();
        }

        /// <summary>
        /// Names the root, then has each top-level item build itself into the shared scene with no
        /// parent node. It returns the sum of the counts the items report. Hosted items are reached
        /// only through their own BuildScene.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int ExportItems(SceneExporter exporter, bool mergeSolids, bool ignoreNestedLibraryLoaded)
        {
            this.GetScene().GetRoot().SetName(this.GetRootName());
            int count = 0;
            foreach (SceneNode sceneNode in this.GetItems())
            {
                count += sceneNode.BuildScene(exporter, this.GetScene(), null, ignoreNestedLibraryLoaded);
            }
            return count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SceneNode CreateItem(long elemId, string elemTypeId, SceneNode hostInstance, string libGuid, SceneNode.ItemKind libState)
        {
            SceneNode sceneNode;
            if (this.itemsById.TryGetValue(elemId, out sceneNode))
            {
                return sceneNode;
            }
            if (libState == SceneNode.ItemKind.Line)
            {
                sceneNode = new LineItem(this.GetExporter(), elemId, elemTypeId, libGuid);
            }
            else if (libState == SceneNode.ItemKind.Mesh)
            {
                sceneNode = new MeshItem(this.GetExporter(), elemId, elemTypeId, libGuid);
            }
            else if (libState == SceneNode.ItemKind.Dummy)
            {
                sceneNode = new DummyObjectCreator(this.GetExporter(), elemId, elemTypeId, libGuid);
            }
            else
            {
                sceneNode = new GroupObjectExporter(this.GetExporter(), elemId, elemTypeId, libGuid);
            }
            sceneNode.SetParent(hostInstance);
            // Items with no host are the top-level entries that ExportItems starts from.
            if (hostInstance == null)
            {
                this.GetItems().Add(sceneNode);
            }
            this.itemsById.Add(elemId, sceneNode);
            this.GetAllItems().Add(sceneNode);
            return sceneNode;
        }

        /// <summary>
        /// Fails when any cube group has been created, or when any registered item reports invalid
        /// children. It returns true for an empty builder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool ValidateItems()
        {
            if (this.cubeGroups != null && this.cubeGroups.Count > 0)
            {
                return false;
            }
            foreach (SceneNode sceneNode in this.GetAllItems())
            {
                if (!sceneNode.HasValidChildren())
                {
                    return false;
                }
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetExportMode(ExportSettings.CollapseOption mode)
        {
            this.exportMode = mode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal string GetSceneName()
        {
            return this.sceneName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal void SetSceneName(string value)
        {
            this.sceneName = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal string GetRootName()
        {
            return this.rootName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal void SetRootName(string value)
        {
            this.rootName = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        private SceneExporter GetExporter()
        {
            return this.exporter;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        private void SetExporter(SceneExporter value)
        {
            this.exporter = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal List<SceneNode> GetItems()
        {
            return this.items;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal void SetItems(List<SceneNode> value)
        {
            this.items = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal List<SceneNode> GetAllItems()
        {
            return this.allItems;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal void SetAllItems(List<SceneNode> value)
        {
            this.allItems = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal C3DScene GetScene()
        {
            return this.scene;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal void SetScene(C3DScene value)
        {
            this.scene = value;
        }

        internal class CubeGroup
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public CubeGroup()
            {
            }

            public C3DSceneNode GroupNode;

            public int CubeCount;
        }

        /// <summary>
        /// The static helpers below each forward a single call to the factory, the exporter, a node
        /// or string.Concat.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static GuidFactory GetGuidFactory()
        {
            return GuidFactory.GetInstance();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string LookupName(SceneExporter exporter, long key)
        {
            return exporter.GetMaterialName(key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetNodeGuid(C3DSceneNode node, long parentGuid, long guid, bool instance)
        {
            node.SetObjectGUID(parentGuid, guid, instance);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetNodeCollapseKey(C3DSceneNode node, string name, long key)
        {
            node.SetCollapseKey(name, key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static long GetNodeGuid(C3DSceneNode node)
        {
            return node.GetObjectGUID();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static long ComputeGuid(GuidFactory factory, GuidFactory.GuidKind guidKind, int id, int index)
        {
            return factory.BuildHandle(guidKind, id, index);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static C3DBaseObject CreateGroupObject(C3DSceneNode node)
        {
            return node.Create3DGroupObject();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetNodeName(C3DSceneNode node, string name)
        {
            node.SetName(name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetNodeJson(C3DSceneNode node, string json)
        {
            node.SetJsonData(json);
        }

        /// <summary>
        /// string.Concat on objects treats null as empty, so a null first value still yields just
        /// the number.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ConcatValues(object first, object second)
        {
            return string.Concat(first, second);
        }

        /// <summary>
        /// Group membership here is simply whether the item is loaded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsGroupItem(SceneNode node)
        {
            return node.IsLoaded();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetItemName(SceneNode node)
        {
            return node.GetNodeName();
        }
    }
}
