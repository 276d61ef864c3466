// Stand-in for the native mootools 3D library (C++), which can't be had here.
// It keeps the scene in memory for real (nodes, names, GUIDs, transforms, points,
// faces, UVs, materials, custom data, collapse) behind the pointer types and the
// Module1 entry points that DalnoRo.Framework calls. A pointer is a handle into
// a table of managed objects. C3DIo writes the scene as plain text: no package
// served here writes FBX.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace mootools
{
    public struct C3DBaseObject { }
    public struct C3DCamera { }
    public struct C3DDummy { }
    public struct C3DScene { }
    public struct C3DSceneNode { }
    public struct C3DMaterial { }
    public struct C3DIo { }
    public struct CSceneExportOptions { }
    public struct CCustomData { }
    public struct CElementArray { }
    public struct C3DPointList { }
    public struct C3DVectorList { }
    public struct CUVWPointList { }
    public struct CUVWPoint { }
    public struct CPt { }
    public struct pe { }
    public struct oz { }
    public struct C3DFace { }
    public struct CFace { }
    public struct CNormalFace { }
    public struct C3DFaceList { }
    public struct CNormalFaceList { }
    public struct CUVWFaceList { }
    public struct CChannel { }
    public struct CPointNormalChannel { }
    public struct CFaceList { public enum SetSizeMode { SET_SIZE_NORMAL = 0, SET_SIZE_KEEP = 1 } }
    public enum _POINT_PROPERTIES : uint { POINT_SELECTED = 1, POINT_HIDDEN = 2 }
    public enum _FACE_PROPERTIES : uint { FACE_SELECTED = 1, FACE_HIDDEN = 2 }

    internal class NPoint { public float X, Y, Z; public int Flags; }
    internal class NPointList : List<NPoint> { }
    internal class NFace { public int[] Index = new int[0]; public int Material = -1; public int Flags; }
    internal class NFaceList : List<NFace> { public HashSet<int> Channels = new HashSet<int>(); }
    internal class NChannel { public NPointList Points = new NPointList(); public NFaceList Faces = new NFaceList(); }
    internal class NGeom { public NPointList Points = new NPointList(); public NFaceList Faces = new NFaceList(); public NChannel UV; }

    internal class NObject
    {
        public static int Count;
        public int Id = ++Count;
        public int Kind; // C3DBaseObject.OBJECT_KINDOF: 0 unknown (dummy, camera), 1 mesh, 8 group
        public string Type = "group";
        public NGeom Geom;
        public bool Instanced;
        public Dictionary<uint, int> Custom = new Dictionary<uint, int>();
    }

    internal class NMaterial
    {
        public int Id;
        public string Name = "", Map = "", Json = "", Key = "";
        public float[] Diffuse = { 0, 0, 0 };
        public float Transparency;
        public long Guid;
    }

    internal class NNode
    {
        public static int Count;
        public int Id = ++Count;
        public NNode Parent;
        public List<NNode> Children = new List<NNode>();
        public string Name = "", CollapseName = "", Json = "", Key = "";
        public long Guid, CollapseGuid, InstanceGuid;
        public bool Hidden, Selected;
        public float[] TM = Matrix.Identity();
        public Dictionary<string, string[]> Parameters;
        public NObject Object;

        public IEnumerable<NNode> Subtree() { yield return this; foreach (NNode c in Children.ToList()) foreach (NNode n in c.Subtree()) yield return n; }
        public float[] World() { return Parent == null ? TM : Matrix.Multiply(Parent.World(), TM); }
        public void Detach() { if (Parent != null) Parent.Children.Remove(this); Parent = null; }
    }

    internal class NScene
    {
        public NNode Root = new NNode();
        public List<NMaterial> Materials = new List<NMaterial>();
        public float Scale = 1f;
    }

    internal class NIo { public string Path; public int Port = -1; public long Session; }
    internal class NOptions { public bool Embed; }

    // 4x4 matrices as 16 floats, column after column (column-vector convention).
    internal static class Matrix
    {
        public static float[] Identity() { return new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }; }

        public static float[] Multiply(float[] a, float[] b)
        {
            float[] r = new float[16];
            for (int c = 0; c < 4; c++)
                for (int row = 0; row < 4; row++)
                    for (int k = 0; k < 4; k++)
                        r[c * 4 + row] += a[k * 4 + row] * b[c * 4 + k];
            return r;
        }

        public static NPoint Apply(float[] m, NPoint p)
        {
            return new NPoint
            {
                X = m[0] * p.X + m[4] * p.Y + m[8] * p.Z + m[12],
                Y = m[1] * p.X + m[5] * p.Y + m[9] * p.Z + m[13],
                Z = m[2] * p.X + m[6] * p.Y + m[10] * p.Z + m[14],
                Flags = p.Flags
            };
        }

        public static bool Same(float[] a, float[] b)
        {
            for (int i = 0; i < 16; i++) if (Math.Abs(a[i] - b[i]) > 1e-5f) return false;
            return true;
        }
    }

    internal sealed class ReferenceComparer : IEqualityComparer<object>
    {
        public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
        public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
    }

    // The pointers handed to the framework: an index into a table of objects.
    internal static unsafe class Handles
    {
        static readonly List<object> items = new List<object> { null };
        static readonly Dictionary<object, int> ids = new Dictionary<object, int>(new ReferenceComparer());

        public static T* Of<T>(object o) where T : unmanaged
        {
            if (o == null) return null;
            int id;
            if (!ids.TryGetValue(o, out id)) { id = items.Count; items.Add(o); ids.Add(o, id); }
            return (T*)(IntPtr)id;
        }

        public static T Get<T>(void* p) where T : class { return items[(int)(IntPtr)p] as T; }

        public static void Set(void* p, object o) { items[(int)(IntPtr)p] = o; ids[o] = (int)(IntPtr)p; }

        public static void Free(void* p)
        {
            int id = (int)(IntPtr)p;
            if (id <= 0 || id >= items.Count || items[id] == null) return;
            ids.Remove(items[id]);
            items[id] = null;
        }
    }
}
