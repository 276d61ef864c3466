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
    internal class SceneBuilder
    {
        private string sceneName;

        private string rootName;

        private SceneExporter exporter;

        private List<SceneNode> items;

        private List<SceneNode> allItems;

        private C3DScene scene;

        private Stack<C3DSceneNode> groupStack;

        private Dictionary<int, SceneBuilder.CubeGroup> cubeGroups;

        private Dictionary<long, C3DSceneNode> displayNodes;

        internal Dictionary<long, C3DSceneNode> sceneNodes;

        internal Dictionary<SceneNode, C3DSceneNode> itemNodes;

        private ExportSettings.CollapseOption exportMode;

        private Dictionary<long, SceneNode> itemsById;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SceneBuilder(SceneExporter exporter, string sceneName, string rootName)
        {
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
            this.SetItems(new List<SceneNode>(10));
            this.SetAllItems(new List<SceneNode>(20000));
            this.SetScene(C3DScene.CreateScene());
            this.GetScene().SetScaleFactor(30.48f);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal C3DSceneNode BuildGroupNode(C3DSceneNode parentNode, long displayId, long rootId)
        {
            C3DSceneNode displayNode;
            if (displayId == rootId)
            {
                displayNode = parentNode;
            }
            else if (!this.displayNodes.TryGetValue(displayId, out displayNode))
            {
                displayNode = this.GetScene().CreateChildNode(parentNode);
                displayNode.Create3DGroupObject();
                string text = this.GetExporter().GetMaterialName(displayId);
                displayNode.SetName(text);
                this.displayNodes.Add(displayId, displayNode);
                displayNode.SetObjectGUID(parentNode.GetObjectGUID(), ((GuidFactory)SceneBuilder.GetGuidFactory()).BuildHandle(GuidFactory.GuidKind.revit_display_element, (int)(displayId & 0xFFFFFFFFL), (int)(displayId >> 32)), false);
                bool flag = this.exportMode == ExportSettings.CollapseOption.ByElement || this.exportMode == ExportSettings.CollapseOption.ByType;
                if (flag)
                {
                    displayNode.SetCollapseKey(text, displayId);
                }
            }
            C3DSceneNode c3DSceneNode;
            bool flag2 = !this.sceneNodes.TryGetValue(rootId, out c3DSceneNode);
            if (flag2)
            {
                c3DSceneNode = this.GetScene().CreateChildNode(displayNode);
                c3DSceneNode.Create3DGroupObject();
                string text2 = (string)SceneBuilder.LookupName(this.GetExporter(), rootId);
                c3DSceneNode.SetName(text2);
                this.sceneNodes.Add(rootId, c3DSceneNode);
                SceneBuilder.SetNodeGuid(c3DSceneNode, displayNode.GetObjectGUID(), GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.revit_root_element, (int)(rootId & 0xFFFFFFFFL), (int)(rootId >> 32)), false);
                bool flag3 = this.exportMode == ExportSettings.CollapseOption.ByElement || this.exportMode == ExportSettings.CollapseOption.ByType;
                if (flag3)
                {
                    c3DSceneNode.SetCollapseKey((string)SceneBuilder.LookupName(this.GetExporter(), displayId), displayId);
                }
                else if (this.exportMode == ExportSettings.CollapseOption.ByRoot)
                {
                    SceneBuilder.SetNodeCollapseKey(c3DSceneNode, text2, rootId);
                }
            }
            return c3DSceneNode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal C3DSceneNode AddCube(float w, float h, float d, int categoryId, long materialId, string ifcMaterialJson)
        {
            SceneBuilder.CubeGroup cubeGroup;
            bool flag = this.groupStack.Peek() == null;
            if (flag)
            {
                return null;
            }
            bool flag2 = !this.cubeGroups.TryGetValue(categoryId, out cubeGroup);
            if (flag2)
            {
                cubeGroup = new SceneBuilder.CubeGroup();
                cubeGroup.GroupNode = this.GetScene().CreateChildNode(this.groupStack.Peek());
                cubeGroup.GroupNode.SetObjectGUID(SceneBuilder.GetNodeGuid(this.groupStack.Peek()), SceneBuilder.ComputeGuid(GuidFactory.GetInstance(), GuidFactory.GuidKind.collection_info, categoryId, 0), false);
                cubeGroup.GroupNode.MarkAsHidden(true);
                SceneBuilder.CreateGroupObject(cubeGroup.GroupNode);
                SceneBuilder.SetNodeName(cubeGroup.GroupNode, this.GetExporter().GetMaterialName(categoryId));
                this.cubeGroups.Add(categoryId, cubeGroup);
            }
            C3DSceneNode c3DSceneNode2 = this.GetScene().CreateChildNode(cubeGroup.GroupNode);
            c3DSceneNode2.MarkAsHidden(true);
            SceneBuilder.SetNodeGuid(c3DSceneNode2, cubeGroup.GroupNode.GetObjectGUID(), materialId, false);
            SceneBuilder.SetNodeJson(c3DSceneNode2, ifcMaterialJson);
            c3DSceneNode2.SetName((string)SceneBuilder.ConcatValues("cube_", cubeGroup.CubeCount));
            cubeGroup.CubeCount++;
            c3DSceneNode2.Create3DCubeObject((double)w, (double)h, (double)d);
            return c3DSceneNode2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void BeginItemGroup(SceneNode node)
        {
            bool flag = SceneBuilder.IsGroupItem(node);
            if (!flag)
            {
                return;
            }
            C3DSceneNode root = this.GetScene().GetRoot();
            C3DSceneNode c3DSceneNode = this.GetScene().CreateChildNode(root);
            SceneBuilder.SetNodeName(c3DSceneNode, SceneBuilder.GetItemName(node));
            c3DSceneNode.MarkAsHidden(true);
            c3DSceneNode.Create3DGroupObject();
            this.groupStack.Push(c3DSceneNode);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void EndItemGroup(SceneNode node)
        {
            bool flag = !node.IsLoaded();
            if (flag)
            {
                return;
            }
            this.groupStack.Pop();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int ExportItems(SceneExporter exporter, bool mergeSolids, bool ignoreNestedLibraryLoaded)
        {
            this.GetScene().GetRoot().SetName(this.GetRootName());
            int num = 0;
            foreach (SceneNode sceneNode in this.GetItems())
            {
                num += sceneNode.BuildScene(exporter, this.GetScene(), null, ignoreNestedLibraryLoaded);
            }
            return num;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SceneNode CreateItem(long elemId, string elemTypeId, SceneNode hostInstance, string libGuid, SceneNode.ItemKind libState)
        {
            SceneNode sceneNode;
            bool flag = this.itemsById.TryGetValue(elemId, out sceneNode);
            if (flag)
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
            bool flag2 = hostInstance == null;
            if (flag2)
            {
                this.GetItems().Add(sceneNode);
            }
            this.itemsById.Add(elemId, sceneNode);
            this.GetAllItems().Add(sceneNode);
            return sceneNode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool ValidateItems()
        {
            bool flag = this.cubeGroups != null && this.cubeGroups.Count > 0;
            if (flag)
            {
                return false;
            }
            foreach (SceneNode sceneNode in this.GetAllItems())
            {
                bool flag2 = !sceneNode.HasValidChildren();
                if (flag2)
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

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetGuidFactory()
        {
            return GuidFactory.GetInstance();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object LookupName(object object_0, long long_0)
        {
            return ((SceneExporter)object_0).GetMaterialName(long_0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetNodeGuid(object object_0, long long_0, long long_1, bool bool_0)
        {
            ((C3DSceneNode)object_0).SetObjectGUID(long_0, long_1, bool_0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetNodeCollapseKey(object object_0, object object_1, long long_0)
        {
            ((C3DSceneNode)object_0).SetCollapseKey((string)object_1, long_0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static long GetNodeGuid(object object_0)
        {
            return ((C3DSceneNode)object_0).GetObjectGUID();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static long ComputeGuid(object object_0, GuidFactory.GuidKind guidKind, int int_0, int int_1)
        {
            return ((GuidFactory)object_0).BuildHandle(guidKind, int_0, int_1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateGroupObject(object object_0)
        {
            return ((C3DSceneNode)object_0).Create3DGroupObject();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetNodeName(object object_0, object object_1)
        {
            ((C3DSceneNode)object_0).SetName((string)object_1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetNodeJson(object object_0, object object_1)
        {
            ((C3DSceneNode)object_0).SetJsonData((string)object_1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatValues(object object_0, object object_1)
        {
            return string.Concat(object_0, object_1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsGroupItem(object object_0)
        {
            return ((SceneNode)object_0).IsLoaded();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetItemName(object object_0)
        {
            return ((SceneNode)object_0).GetNodeName();
        }
    }
}
