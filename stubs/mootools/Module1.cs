// Stand-in for the native mootools library: the entry points that DalnoRo.Framework
// calls, doing the scene work on the in-memory objects of Native.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using mootools;

namespace NativeStandard
{
    public static unsafe class Module1
    {
        static T Get<T>(void* p) where T : class { return Handles.Get<T>(p); }

        // memory
        public static int __sizeof(int size) { return size; }
        public static void* @new(ulong size, int count) { return Handles.Of<byte>(new object()); }
        public static void @delete(void* memory) { Handles.Free(memory); }
        static void* Release(void* p) { return p; }

        public static void* C3DFaceList___native_vector_dtor_0(mootools.C3DFaceList* p) { return Release(p); }
        public static void C3DFaceList___native_destructor(mootools.C3DFaceList* p) { }
        public static void* C3DFace___native_vector_dtor_0(mootools.C3DFace* p) { return Release(p); }
        public static void C3DFace___native_destructor(mootools.C3DFace* p) { }
        public static void* C3DPointList___native_vector_dtor_0(mootools.C3DPointList* p) { return Release(p); }
        public static void C3DPointList___native_vector_destructor_1(mootools.C3DPointList* p) { }
        public static void* C3DVectorList___native_vector_dtor_0(mootools.C3DVectorList* p) { return Release(p); }
        public static void C3DVectorList___native_vector_destructor_1(mootools.C3DVectorList* p) { }
        public static void* CChannel___native_vector_dtor_0(mootools.CChannel* p) { return Release(p); }
        public static void CChannel___native_vector_destructor_1(mootools.CChannel* p) { }
        public static void* CFace___native_vector_dtor_0(mootools.CFace* p) { return Release(p); }
        public static void CFace___native_vector_destructor_1(mootools.CFace* p) { }
        public static void* CNormalFaceList___native_vector_dtor_0(mootools.CNormalFaceList* p) { return Release(p); }
        public static void CNormalFaceList___native_vector_destructor_1(mootools.CNormalFaceList* p) { }
        public static void* CPt___native_vector_dtor_0(pe* p) { return Release(p); }
        public static void CPt___native_vector_destructor_1(pe* p) { }
        public static void* CUVWPointList___native_vector_dtor_0(mootools.CUVWPointList* p) { return Release(p); }
        public static void CUVWPointList___native_vector_destructor_1(mootools.CUVWPointList* p) { }
        public static void* CUVWPoint___native_vector_dtor_0(mootools.CUVWPoint* p) { return Release(p); }
        public static void CUVWPoint___native_vector_destructor_1(mootools.CUVWPoint* p) { }
        public static void* Vector___native_vector_dtor_0(oz* p) { return Release(p); }
        public static void Vector___native_vector_destructor_1(oz* p) { }

        // points, vectors, faces
        public static oz* Vector___native_constructor(oz* memory) { Handles.Set(memory, new NPoint()); return memory; }
        public static mootools.C3DFace* C3DFace___native_constructor(mootools.C3DFace* memory) { Handles.Set(memory, new NFace()); return memory; }
        public static uint C3DFace___native_GetMaterialID(mootools.C3DFace* face) { return (uint)Get<NFace>(face).Material; }
        public static bool CPt___native_IsPointFlagSet(CPt* point, _POINT_PROPERTIES flag) { return (Get<NPoint>(point).Flags & (int)flag) == (int)flag; }
        public static bool CPt___native_IsOneFlagSet(CPt* point, int flags) { return (Get<NPoint>(point).Flags & flags) != 0; }
        public static bool CFace___native_IsFaceFlagSet(mootools.CFace* face, _FACE_PROPERTIES flag) { return (Get<NFace>(face).Flags & (int)flag) == (int)flag; }
        public static bool CFace___native_IsOneFaceFlagSet(mootools.CFace* face, int flags) { return (Get<NFace>(face).Flags & flags) != 0; }

        // lists
        public static uint CElementArray___native_GetSize(CElementArray* list) { return (uint)Get<NPointList>(list).Count; }
        public static void CElementArray___native_SetSize(CElementArray* list, int size)
        {
            NPointList points = Get<NPointList>(list);
            while (points.Count > size) points.RemoveAt(points.Count - 1);
            while (points.Count < size) points.Add(new NPoint());
        }
        static void* ElementAt(void* list, int index) { NPointList points = Get<NPointList>(list); return index >= 0 && index < points.Count ? Handles.Of<byte>(points[index]) : null; }
        static void* Next(void* list, void* point) { NPointList points = Get<NPointList>(list); return ElementAt(list, points.IndexOf(Get<NPoint>(point)) + 1); }
        static void SetElementAt(void* list, int index, float x, float y, float z) { NPoint p = Get<NPointList>(list)[index]; p.X = x; p.Y = y; p.Z = z; }
        public static void* C3DPointList___native_ElementAt(mootools.C3DPointList* list, int index) { return ElementAt(list, index); }
        public static void* C3DPointList___native_GetFirst(mootools.C3DPointList* list) { return ElementAt(list, 0); }
        public static void* C3DPointList___native_GetNext(mootools.C3DPointList* list, pe* point) { return Next(list, point); }
        public static void C3DPointList___native_SetElementAt(mootools.C3DPointList* list, int index, float x, float y, float z) { SetElementAt(list, index, x, y, z); }
        public static void* C3DVectorList___native_ElementAt(mootools.C3DVectorList* list, int index) { return ElementAt(list, index); }
        public static void* C3DVectorList___native_GetFirst(mootools.C3DVectorList* list) { return ElementAt(list, 0); }
        public static void* C3DVectorList___native_GetNext(mootools.C3DVectorList* list, oz* vector) { return Next(list, vector); }
        public static void* CUVWPointList___native_ElementAt(mootools.CUVWPointList* list, int index) { return ElementAt(list, index); }
        public static void* CUVWPointList___native_GetFirst(mootools.CUVWPointList* list) { return ElementAt(list, 0); }
        public static void* CUVWPointList___native_GetNext(mootools.CUVWPointList* list, mootools.CUVWPoint* point) { return Next(list, point); }
        public static void CUVWPointList___native_SetElementAt(mootools.CUVWPointList* list, int index, float u, float v, float w) { SetElementAt(list, index, u, v, w); }

        public static int CFaceList___native_GetSize(CFaceList* list) { return Get<NFaceList>(list).Count; }
        public static bool CFaceList___native_GetFace(CFaceList* list, uint index, mootools.CFace* face)
        {
            NFaceList faces = Get<NFaceList>(list);
            if (index >= faces.Count) return false;
            NFace target = Get<NFace>(face);
            target.Index = (int[])faces[(int)index].Index.Clone();
            target.Material = faces[(int)index].Material;
            target.Flags = faces[(int)index].Flags;
            return true;
        }
        public static void CFaceList___native_SetSize(CFaceList* list, int size, int polySize, CFaceList.SetSizeMode mode, int materialId)
        {
            NFaceList faces = Get<NFaceList>(list);
            if (mode == CFaceList.SetSizeMode.SET_SIZE_NORMAL) faces.Clear();
            while (faces.Count > size) faces.RemoveAt(faces.Count - 1);
            while (faces.Count < size) faces.Add(new NFace { Index = new int[polySize], Material = materialId });
        }
        public static void CFaceList___native_SetChannel(CFaceList* list, int channel, bool on)
        {
            NFaceList faces = Get<NFaceList>(list);
            if (on) faces.Channels.Add(channel); else faces.Channels.Remove(channel);
        }
        public static void CFaceList___native_SetPolySize(CFaceList* list, int index, int size, int[] indices, int materialId)
        {
            NFace face = Get<NFaceList>(list)[index];
            face.Index = indices.Take(size).ToArray();
            face.Material = materialId;
        }

        public static mootools.C3DVectorList* CPointNormalChannel___native_GetVectorList(mootools.CPointNormalChannel* channel) { return Handles.Of<mootools.C3DVectorList>(Get<NChannel>(channel).Points); }
        public static mootools.CNormalFaceList* CPointNormalChannel___native_GetFaceList(mootools.CPointNormalChannel* channel) { return Handles.Of<mootools.CNormalFaceList>(Get<NChannel>(channel).Faces); }

        // objects
        public static uint C3DBaseObject___native_GetKindOf(mootools.C3DBaseObject* o) { return (uint)Get<NObject>(o).Kind; }
        public static uint C3DBaseObject___native_GetObjectID(mootools.C3DBaseObject* o) { return (uint)Get<NObject>(o).Id; }
        public static bool C3DBaseObject___native_IsInstanciated(mootools.C3DBaseObject* o) { return Get<NObject>(o).Instanced; }
        public static bool C3DBaseObject___native_IsGeomObject(mootools.C3DBaseObject* o) { return Get<NObject>(o).Geom != null; }
        public static CCustomData* C3DBaseObject___native_GetCustomData(mootools.C3DBaseObject* o) { return Handles.Of<CCustomData>(Get<NObject>(o).Custom); }
        public static void CCustomData___native_SetIntData(CCustomData* data, uint channel, int value) { Get<Dictionary<uint, int>>(data)[channel] = value; }
        public static mootools.C3DPointList* C3DGeomObject___native_GetPointList(mootools.C3DBaseObject* o) { return Handles.Of<mootools.C3DPointList>(Get<NObject>(o).Geom.Points); }
        public static mootools.C3DFaceList* C3DGeomObject___native_GetFaceList(mootools.C3DBaseObject* o) { return Handles.Of<mootools.C3DFaceList>(Get<NObject>(o).Geom.Faces); }
        public static mootools.CChannel* C3DGeomObject___native_CreateUVWChannel(mootools.C3DBaseObject* o, int index)
        {
            NGeom geom = Get<NObject>(o).Geom;
            if (geom.UV == null) geom.UV = new NChannel();
            return Handles.Of<mootools.CChannel>(geom.UV);
        }
        public static mootools.CUVWPointList* CUVWChannel___native_GetPointList(mootools.CChannel* channel) { return Handles.Of<mootools.CUVWPointList>(Get<NChannel>(channel).Points); }
        public static mootools.CUVWFaceList* CUVWChannel___native_GetFaceList(mootools.CChannel* channel) { return Handles.Of<mootools.CUVWFaceList>(Get<NChannel>(channel).Faces); }

        // Removes the faces that do not index existing points, and the points no face uses.
        public static void C3DGeomObject___native_Clean(mootools.C3DBaseObject* o)
        {
            NGeom geom = Get<NObject>(o).Geom;
            List<int> bad = new List<int>();
            for (int i = 0; i < geom.Faces.Count; i++)
                if (geom.Faces[i].Index.Length < 3 || geom.Faces[i].Index.Any(x => x < 0 || x >= geom.Points.Count)) bad.Add(i);
            for (int i = bad.Count - 1; i >= 0; i--)
            {
                geom.Faces.RemoveAt(bad[i]);
                if (geom.UV != null && bad[i] < geom.UV.Faces.Count) geom.UV.Faces.RemoveAt(bad[i]);
            }
            RemoveUnusedPoints(geom);
        }

        // Keeps the points that map to themselves, moves the others onto the point they map to.
        static void Compact(NPointList points, List<NFace> faces, Func<int, int> map)
        {
            int[] newIndex = new int[points.Count];
            NPointList kept = new NPointList();
            for (int i = 0; i < points.Count; i++)
            {
                int target = map(i);
                if (target == i) { newIndex[i] = kept.Count; kept.Add(points[i]); }
                else newIndex[i] = target < 0 ? -1 : newIndex[target];
            }
            foreach (NFace face in faces)
                face.Index = face.Index.Select(x => newIndex[x]).ToArray();
            points.Clear();
            points.AddRange(kept);
        }

        static void RemoveUnusedPoints(NGeom geom)
        {
            HashSet<int> used = new HashSet<int>(geom.Faces.SelectMany(f => f.Index));
            Compact(geom.Points, geom.Faces, i => used.Contains(i) ? i : -1);
            if (geom.UV == null) return;
            HashSet<int> usedUV = new HashSet<int>(geom.UV.Faces.SelectMany(f => f.Index));
            Compact(geom.UV.Points, geom.UV.Faces, i => usedUV.Contains(i) ? i : -1);
        }

        // materials
        public static int C3DMaterial___native_GetMaterialID(mootools.C3DMaterial* m) { return Get<NMaterial>(m).Id; }
        public static void C3DMaterial___native_SetName(mootools.C3DMaterial* m, string name) { Get<NMaterial>(m).Name = name ?? ""; }
        public static void C3DMaterial___native_SetDiffuseColor(mootools.C3DMaterial* m, uint layer, float r, float g, float b) { Get<NMaterial>(m).Diffuse = new[] { r, g, b }; }
        public static void C3DMaterial___native_SetTransparencyFactor(mootools.C3DMaterial* m, uint layer, float factor) { Get<NMaterial>(m).Transparency = factor; }
        public static void C3DMaterial___native_SetObjectGUID(mootools.C3DMaterial* m, long guid) { Get<NMaterial>(m).Guid = guid; }
        public static void C3DMaterial___native_SetJsonData(mootools.C3DMaterial* m, string json) { Get<NMaterial>(m).Json = json ?? ""; }
        public static void C3DMaterial___native_SetSubstitutionKey(mootools.C3DMaterial* m, string key) { Get<NMaterial>(m).Key = key ?? ""; }
        public static bool C3DMaterial___native_SetDiffuseMaps(mootools.C3DMaterial* m, string maps, int layer)
        {
            Get<NMaterial>(m).Map = maps ?? "";
            return !string.IsNullOrEmpty(maps);
        }

        // scene nodes
        public static void C3DSceneNode___native_MarkAsHidden(mootools.C3DSceneNode* n, bool hidden) { Get<NNode>(n).Hidden = hidden; }
        public static void C3DSceneNode___native_MarkAsSelected(mootools.C3DSceneNode* n, bool selected) { Get<NNode>(n).Selected = selected; }
        public static void C3DSceneNode___native_SetLocalTM(mootools.C3DSceneNode* n, int frame, float[] tm) { Get<NNode>(n).TM = (float[])tm.Clone(); }
        public static void C3DSceneNode___native_SetName(mootools.C3DSceneNode* n, string name) { Get<NNode>(n).Name = name ?? ""; }
        public static void C3DSceneNode___native_SetCollapseKey(mootools.C3DSceneNode* n, string name, long guid) { NNode node = Get<NNode>(n); node.CollapseName = name ?? ""; node.CollapseGuid = guid; }
        public static string C3DSceneNode___native_GetCollapseKeyName(mootools.C3DSceneNode* n) { return Get<NNode>(n).CollapseName; }
        public static long C3DSceneNode___native_GetCollapseKeyGuid(mootools.C3DSceneNode* n) { return Get<NNode>(n).CollapseGuid; }
        public static long C3DSceneNode___native_GetObjectGUID(mootools.C3DSceneNode* n) { return Get<NNode>(n).Guid; }
        public static void C3DSceneNode___native_SetObjectGUID(mootools.C3DSceneNode* n, long parentGuid, long guid, bool primary) { Get<NNode>(n).Guid = guid; }
        public static void C3DSceneNode___native_SetJsonData(mootools.C3DSceneNode* n, string json) { Get<NNode>(n).Json = json ?? ""; }
        public static void C3DSceneNode___native_SetParametersInfos(mootools.C3DSceneNode* n, Dictionary<string, string[]> parameters) { Get<NNode>(n).Parameters = new Dictionary<string, string[]>(parameters); }
        public static void C3DSceneNode___native_SetSubstitutionKey(mootools.C3DSceneNode* n, string key) { Get<NNode>(n).Key = key ?? ""; }
        public static void C3DSceneNode___native_SetInstanceGUID(mootools.C3DSceneNode* n, long guid) { Get<NNode>(n).InstanceGuid = guid; }
        public static mootools.C3DBaseObject* C3DSceneNode___native_GetObject(mootools.C3DSceneNode* n) { return Handles.Of<mootools.C3DBaseObject>(Get<NNode>(n).Object); }

        // kind: C3DBaseObject.OBJECT_KINDOF; type names the object in the saved scene.
        public static mootools.C3DBaseObject* C3DSceneNode___native_CreateObject(mootools.C3DSceneNode* n, int kind, string type)
        {
            NObject o = new NObject { Kind = kind, Type = type, Geom = kind == 1 ? new NGeom() : null };
            Get<NNode>(n).Object = o;
            return Handles.Of<mootools.C3DBaseObject>(o);
        }

        public static mootools.C3DBaseObject* C3DSceneNode___native_CreateCube(mootools.C3DSceneNode* n, double w, double h, double d)
        {
            mootools.C3DBaseObject* o = C3DSceneNode___native_CreateObject(n, 1, "cube");
            NGeom geom = Get<NObject>(o).Geom;
            for (int i = 0; i < 8; i++)
                geom.Points.Add(new NPoint { X = (float)((i & 1) * w), Y = (float)((i >> 1 & 1) * h), Z = (float)((i >> 2 & 1) * d) });
            int[][] quads = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            foreach (int[] q in quads)
            {
                geom.Faces.Add(new NFace { Index = new[] { q[0], q[1], q[2] } });
                geom.Faces.Add(new NFace { Index = new[] { q[0], q[2], q[3] } });
            }
            return o;
        }

        // scenes
        public static mootools.C3DScene* C3DScene___native_Create() { return Handles.Of<mootools.C3DScene>(new NScene()); }
        public static void C3DScene___native_SetScaleFactor(mootools.C3DScene* s, float scale) { Get<NScene>(s).Scale = scale; }
        public static mootools.C3DSceneNode* C3DScene___native_GetRoot(mootools.C3DScene* s) { return Handles.Of<mootools.C3DSceneNode>(Get<NScene>(s).Root); }

        public static mootools.C3DSceneNode* C3DScene___native_CreateChildNode(mootools.C3DScene* s, mootools.C3DSceneNode* parent)
        {
            NNode p = parent == null ? Get<NScene>(s).Root : Get<NNode>(parent);
            NNode child = new NNode { Parent = p };
            p.Children.Add(child);
            return Handles.Of<mootools.C3DSceneNode>(child);
        }

        public static mootools.C3DBaseObject* C3DScene___native_CreateObjectInstance(mootools.C3DScene* s, mootools.C3DBaseObject* source, mootools.C3DSceneNode* n)
        {
            NObject original = Get<NObject>(source);
            original.Instanced = true;
            NObject instance = new NObject { Kind = original.Kind, Type = original.Type, Geom = original.Geom, Instanced = true };
            NNode node = Get<NNode>(n);
            if (node.Object != null) instance.Custom = new Dictionary<uint, int>(node.Object.Custom);
            node.Object = instance;
            return Handles.Of<mootools.C3DBaseObject>(instance);
        }

        public static mootools.C3DMaterial* C3DScene___native_CreateMaterial(mootools.C3DScene* s)
        {
            NScene scene = Get<NScene>(s);
            NMaterial m = new NMaterial { Id = scene.Materials.Count };
            scene.Materials.Add(m);
            return Handles.Of<mootools.C3DMaterial>(m);
        }

        public static void C3DScene___native_ShowHiddenNodes(mootools.C3DScene* s, bool show)
        {
            foreach (NNode node in Get<NScene>(s).Root.Subtree())
                node.Hidden = node.Hidden && !show;
        }

        // Welds the points of each geometry that stand at the same place.
        public static void C3DScene___native_DoOptimisation(mootools.C3DScene* s)
        {
            foreach (NGeom geom in Get<NScene>(s).Root.Subtree().Where(n => n.Object != null && n.Object.Geom != null).Select(n => n.Object.Geom).Distinct())
            {
                Dictionary<string, int> first = new Dictionary<string, int>();
                Compact(geom.Points, geom.Faces, i =>
                {
                    NPoint p = geom.Points[i];
                    string key = string.Format(CultureInfo.InvariantCulture, "{0:R} {1:R} {2:R}", p.X, p.Y, p.Z);
                    int at;
                    if (!first.TryGetValue(key, out at)) first.Add(key, at = i);
                    return at;
                });
            }
        }

        // Moves the transform that all children of the node share up into the node.
        public static bool C3DScene___native_ShiftLocalTMToParent(mootools.C3DScene* s, mootools.C3DSceneNode* n)
        {
            NNode node = Get<NNode>(n);
            if (node.Children.Count == 0 || node.Children.Any(c => !Matrix.Same(c.TM, node.Children[0].TM))) return false;
            node.TM = Matrix.Multiply(node.TM, node.Children[0].TM);
            foreach (NNode child in node.Children) child.TM = Matrix.Identity();
            return true;
        }

        // Merges the geometry below the node into one mesh on the node, in its own
        // space (or, not local, in its parent's space with the node's transform reset).
        public static mootools.C3DSceneNode* C3DScene___native_CollapseNode(mootools.C3DScene* s, mootools.C3DSceneNode* n, bool local, uint filterId)
        {
            NNode node = Get<NNode>(n);
            NObject merged = Merge(node.Subtree(), local ? Matrix.Identity() : node.TM, node);
            if (merged == null) return null;
            if (node.Object != null) foreach (KeyValuePair<uint, int> c in node.Object.Custom) merged.Custom[c.Key] = c.Value;
            foreach (NNode child in node.Children.ToList()) if (child.Object == null || child.Object.Geom != null || child.Object.Type == "group") child.Detach();
            node.Object = merged;
            if (!local) node.TM = Matrix.Identity();
            return n;
        }

        // One mesh node a material, in world space, in place of all the meshes.
        public static void C3DScene___native_CollapseByMaterial(mootools.C3DScene* s)
        {
            NScene scene = Get<NScene>(s);
            List<NNode> meshes = scene.Root.Subtree().Where(n => n.Object != null && n.Object.Geom != null).ToList();
            foreach (IGrouping<int, NFace> byMaterial in meshes.SelectMany(n => n.Object.Geom.Faces).GroupBy(f => f.Material).ToList())
            {
                HashSet<NFace> faces = new HashSet<NFace>(byMaterial);
                NNode node = new NNode { Parent = scene.Root, Name = byMaterial.Key >= 0 && byMaterial.Key < scene.Materials.Count ? scene.Materials[byMaterial.Key].Name : "Default" };
                node.Object = Merge(meshes, null, null, faces.Contains);
                scene.Root.Children.Add(node);
            }
            Prune(meshes);
        }

        // One mesh node for the nodes whose custom data on the filter channel holds each id.
        public static void C3DScene___native_CollapseSceneByFilter(mootools.C3DScene* s, uint filterId, int[] ids, string[] names)
        {
            NScene scene = Get<NScene>(s);
            for (int i = 0; i < ids.Length; i++)
            {
                List<NNode> matching = scene.Root.Subtree().Where(n => n.Object != null && n.Object.Custom.TryGetValue(filterId, out int v) && v == ids[i]).ToList();
                List<NNode> meshes = matching.SelectMany(n => n.Subtree()).Distinct().ToList();
                NObject merged = Merge(meshes, null, null);
                if (merged == null) continue;
                merged.Custom[filterId] = ids[i];
                Prune(matching);
                NNode node = new NNode { Parent = scene.Root, Name = names[i], Object = merged };
                scene.Root.Children.Add(node);
            }
        }

        // Geometry of the nodes, in the space of 'into' (null: world) moved by 'tm'.
        static NObject Merge(IEnumerable<NNode> nodes, float[] tm, NNode into, Func<NFace, bool> keep = null)
        {
            NGeom geom = new NGeom { UV = new NChannel() };
            bool any = false;
            foreach (NNode node in nodes)
            {
                if (node.Object == null || node.Object.Geom == null) continue;
                float[] toTarget = node.World();
                if (into != null) toTarget = Relative(into, node);
                if (tm != null) toTarget = Matrix.Multiply(tm, toTarget);
                NGeom source = node.Object.Geom;
                int offset = geom.Points.Count, uvOffset = geom.UV.Points.Count;
                geom.Points.AddRange(source.Points.Select(p => Matrix.Apply(toTarget, p)));
                if (source.UV != null) geom.UV.Points.AddRange(source.UV.Points.Select(p => new NPoint { X = p.X, Y = p.Y, Z = p.Z }));
                for (int f = 0; f < source.Faces.Count; f++)
                {
                    if (keep != null && !keep(source.Faces[f])) continue;
                    any = true;
                    geom.Faces.Add(new NFace { Index = source.Faces[f].Index.Select(x => x + offset).ToArray(), Material = source.Faces[f].Material });
                    if (source.UV != null && f < source.UV.Faces.Count)
                        geom.UV.Faces.Add(new NFace { Index = source.UV.Faces[f].Index.Select(x => x + uvOffset).ToArray() });
                }
            }
            if (!any) return null;
            RemoveUnusedPoints(geom);
            NObject o = new NObject { Kind = 1, Type = "mesh", Geom = geom };
            return o;
        }

        static float[] Relative(NNode ancestor, NNode node)
        {
            float[] tm = Matrix.Identity();
            for (NNode n = node; n != null && n != ancestor; n = n.Parent) tm = Matrix.Multiply(n.TM, tm);
            return tm;
        }

        // Removes the nodes, and the group nodes that they leave without children.
        static void Prune(IEnumerable<NNode> nodes)
        {
            foreach (NNode node in nodes.ToList())
            {
                NNode parent = node.Parent;
                node.Detach();
                while (parent != null && parent.Parent != null && parent.Children.Count == 0 && (parent.Object == null || parent.Object.Type == "group"))
                {
                    NNode up = parent.Parent;
                    parent.Detach();
                    parent = up;
                }
            }
        }

        public static void C3DScene___native_Delete(mootools.C3DScene* s)
        {
            NScene scene = Get<NScene>(s);
            scene.Root.Children.Clear();
            scene.Materials.Clear();
            Handles.Free(s);
        }

        // export options and files
        public static mootools.CSceneExportOptions* CSceneExportOptions___native_constructor(int flags) { return Handles.Of<mootools.CSceneExportOptions>(new NOptions()); }
        public static void CSceneExportOptions___native_SetEmbeddedCustomData(mootools.CSceneExportOptions* o, bool embed) { Get<NOptions>(o).Embed = embed; }
        public static mootools.C3DIo* C3DIo___native_constructor(string path, int flags) { return Handles.Of<mootools.C3DIo>(new NIo { Path = path }); }
        public static void C3DIo___native_destructor(mootools.C3DIo* io) { Handles.Free(io); }

        // Writes the scene as text to the path of the C3DIo; 1 when written.
        public static int C3DIo___native_Save(mootools.C3DIo* io, mootools.C3DScene* s, mootools.CSceneExportOptions* o)
        {
            NIo file = Get<NIo>(io);
            NScene scene = Get<NScene>(s);
            try
            {
                File.WriteAllText(file.Path, Write(scene, Get<NOptions>(o).Embed, Path.GetDirectoryName(Path.GetFullPath(file.Path))));
                return 1;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        static string F(float[] values) { return string.Join(",", values.Select(v => v.ToString("R", CultureInfo.InvariantCulture))); }
        static string Q(string text) { return "\"" + (text ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""; }

        internal static string Write(NScene scene, bool embed, string directory)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("mootools-scene 1 scale=" + scene.Scale.ToString(CultureInfo.InvariantCulture));
            List<NObject> objects = new List<NObject>();
            Dictionary<NGeom, int> geoms = new Dictionary<NGeom, int>();
            foreach (NNode n in scene.Root.Subtree())
            {
                int geomId = 0;
                if (n.Object != null && n.Object.Geom != null && !geoms.TryGetValue(n.Object.Geom, out geomId))
                    geoms.Add(n.Object.Geom, geomId = geoms.Count + 1);
                sb.Append("node ").Append(n.Id).Append(" name=").Append(Q(n.Name))
                  .Append(" guid=").Append(n.Guid).Append(" parent=").Append(n.Parent == null ? 0 : n.Parent.Id)
                  .Append(" tm=").Append(F(n.TM)).Append(" hidden=").Append(n.Hidden ? 1 : 0).Append(" selected=").Append(n.Selected ? 1 : 0)
                  .Append(" collapse=").Append(Q(n.CollapseName)).Append(':').Append(n.CollapseGuid)
                  .Append(" instance=").Append(n.InstanceGuid)
                  .Append(" object=").Append(n.Object == null ? "none" : n.Object.Type)
                  .Append(" geometry=").Append(geomId);
                if (n.Object != null && n.Object.Custom.Count > 0)
                    sb.Append(" custom=").Append(string.Join(",", n.Object.Custom.Select(c => c.Key + ":" + c.Value)));
                if (n.Json != "") sb.Append(" json=").Append(Q(n.Json));
                if (n.Key != "") sb.Append(" key=").Append(Q(n.Key));
                if (n.Parameters != null)
                    sb.Append(" parameters=").Append(Q(string.Join(";", n.Parameters.Select(p => p.Key + "=" + string.Join("|", p.Value)))));
                sb.AppendLine();
            }
            foreach (KeyValuePair<NGeom, int> g in geoms)
            {
                NGeom geom = g.Key;
                sb.Append("geometry ").Append(g.Value).Append(" points=").Append(geom.Points.Count).Append(" faces=").Append(geom.Faces.Count)
                  .Append(" uvs=").Append(geom.UV == null ? 0 : geom.UV.Points.Count).AppendLine();
                foreach (NPoint p in geom.Points) sb.AppendLine("p " + F(new[] { p.X, p.Y, p.Z }));
                foreach (NFace f in geom.Faces) sb.AppendLine("f " + string.Join(",", f.Index) + " m=" + f.Material);
                if (geom.UV == null) continue;
                foreach (NPoint p in geom.UV.Points) sb.AppendLine("uv " + F(new[] { p.X, p.Y, p.Z }));
                foreach (NFace f in geom.UV.Faces) sb.AppendLine("uvf " + string.Join(",", f.Index));
            }
            foreach (NMaterial m in scene.Materials)
            {
                sb.Append("material ").Append(m.Id).Append(" name=").Append(Q(m.Name)).Append(" diffuse=").Append(F(m.Diffuse))
                  .Append(" transparency=").Append(m.Transparency.ToString("R", CultureInfo.InvariantCulture))
                  .Append(" map=").Append(Q(m.Map)).Append(" guid=").Append(m.Guid).Append(" key=").Append(Q(m.Key));
                if (m.Json != "") sb.Append(" json=").Append(Q(m.Json));
                sb.AppendLine();
                string mapFile = Path.Combine(directory, m.Map.Replace('\\', Path.DirectorySeparatorChar));
                if (embed && m.Map != "" && File.Exists(mapFile))
                    sb.Append("embedded ").Append(Q(m.Map)).Append(' ').AppendLine(Convert.ToBase64String(File.ReadAllBytes(mapFile)));
            }
            return sb.ToString();
        }

        // synch with the viewer (Twinmotion) listening on the port
        public static int C3DIo___native_BeginSynch(mootools.C3DIo* io, long session, bool reset, ref long[] knownIds, ref long[] removedIds, int collapseMode, int version, ref int status, int port, bool extended)
        {
            NIo link = Get<NIo>(io);
            if (port <= 0) port = 4767; // the viewer's default synch port
            if (!Twinmotion.Viewer.Accept(port, session, reset, out status)) return 1;
            link.Port = port;
            link.Session = session;
            knownIds = knownIds ?? new long[0];
            removedIds = removedIds ?? new long[0];
            return 0;
        }

        public static int C3DIo___native_Synch(mootools.C3DIo* io, mootools.C3DScene* s, bool incremental, bool force, long[] deletedIds)
        {
            NIo link = Get<NIo>(io);
            if (link.Port < 0) return 0;
            return Twinmotion.Viewer.Receive(link.Port, link.Session, incremental && !force, deletedIds, Write(Get<NScene>(s), false, Directory.GetCurrentDirectory()));
        }

        public static int C3DIo___native_EndSynch(mootools.C3DIo* io)
        {
            NIo link = Get<NIo>(io);
            if (link.Port < 0) return 1;
            Twinmotion.Viewer.End(link.Session);
            link.Port = -1;
            return 0;
        }

        public static void ViewCleaner___native_CleanUp() { Twinmotion.Viewer.Forget(); }

        // library: the stand-in has no native state to set up or release
        public static void Library___native_Initialize() { }
        public static void Library___native_Shutdown() { }
    }
}
