using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit;
using Autodesk.Revit.DB.Architecture;
namespace Application
{
    internal partial class DocumentCache
    {
        private static DocumentCache instance;
        private HashSet<long> pendingElementIds;
        private Dictionary<string, HashSet<long>> elementIds;
        private Dictionary<string, HashSet<long>> pinnedIds;
        private Dictionary<string, BoundingBoxXYZ> bounds;

        protected DocumentCache()
        {
            elementIds = new Dictionary<string, HashSet<long>>();
            pinnedIds = new Dictionary<string, HashSet<long>>();
            bounds = new Dictionary<string, BoundingBoxXYZ>();
            InitializeInstance(this);
        }
        private static void InitializeInstance(DocumentCache cache)
        {instance = cache;}
        internal static DocumentCache GetInstance()
        {
            if (instance == null)
            {instance = new DocumentCache();}
            return instance;
        }
        internal void SetElementIds(Document a, HashSet<long> ids)
        {
            if (ids != null)
            {pendingElementIds = ids;
                return;
            }elementIds.Remove(a.PathName);
            if (pendingElementIds != null)
            {elementIds.Add(a.PathName, pendingElementIds);pendingElementIds = null;
                return;
            }elementIds.Add(a.PathName, new HashSet<long>());}
        internal bool ContainsElementId(Document a, long d)
        {
            HashSet<long> f = null;
            elementIds.TryGetValue(a.PathName, out f);
            if (f == null)
            { return false; }
            if (f.Contains(d))
            { return true; }
            return false;
        }
        internal HashSet<long> GetElementIds(Document a)
        {HashSet<long> d = null;if (elementIds.TryGetValue(a.PathName, out d))
            { return d; }
            return new HashSet<long>();}
        internal void SetPinnedIds(Document a, HashSet<long> ids)
        {pinnedIds.Remove(a.PathName);pinnedIds.Add(a.PathName, ids);}
        internal HashSet<long> GetPinnedIds(Document a)
        {
            HashSet<long> d = null;
            if (pinnedIds.TryGetValue(a.PathName, out d))
            { return d; }
            return new HashSet<long>();
        }
        internal bool ContainsPinnedId(Document a, long d)
        {
            HashSet<long> f = null;
            pinnedIds.TryGetValue(a.PathName, out f);
            if (f == null)
            { return false; }
            if (f.Contains(d))
            { return true; }
            return false;
        }
        internal bool UpdateBounds(Document a, BoundingBoxXYZ d)
        {
            BoundingBoxXYZ f = null;
            BoundingBoxXYZ p;
            if (bounds.TryGetValue(a.PathName, out f))
            {
                if (d == null)
                {
                    bounds.Remove(a.PathName);
                    return true;
                }
                if ((f != null) && f.Max.IsAlmostEqualTo(d.Max) && f.Min.IsAlmostEqualTo(d.Min) && f.Transform.AlmostEqual(d.Transform))
                { return false; }
            }
            else if (d == null)
            { return false; }
            p = new BoundingBoxXYZ();
            p.Max = new XYZ(d.Max.X, d.Max.Y, d.Max.Z);
            p.Min = new XYZ(d.Min.X, d.Min.Y, d.Min.Z);
            p.Transform = new Transform(d.Transform);
            bounds.Remove(a.PathName);
            bounds.Add(a.PathName, p);
            return true;
        }
        internal void RemoveDocument(Document a)
        {elementIds.Remove(a.PathName);bounds.Remove(a.PathName);}
    }
}
