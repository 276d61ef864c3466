/*
 * Holds per-document state keyed by the document's PathName: a set of element ids, a set of pinned
 * ids and a last-seen bounding box. One shared instance is created lazily by GetInstance. Element
 * ids are set in two calls: a call with a set stages it, and a later call with null stores it
 * under the document. UpdateBounds keeps its own copy of the box and reports whether it changed,
 * and RemoveDocument drops all three entries for a document.
 */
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
        /// <summary>
        /// The constructor assigns this through InitializeInstance, so constructing a derived
        /// instance replaces the shared one.
        /// </summary>
        private static DocumentCache instance;
        /// <summary>
        /// Not keyed by document, so a staged set goes to whichever document next calls
        /// SetElementIds with null.
        /// </summary>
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
        /// <summary>
        /// Example: SetElementIds(doc, {1,2}) only stages the set; SetElementIds(doc, null) then
        /// replaces doc's entry with {1,2} and clears the staged set; a second null call stores an
        /// empty set.
        /// </summary>
        internal void SetElementIds(Document document, HashSet<long> ids)
        {
            if (ids != null)
            {pendingElementIds = ids;
                return;
            }elementIds.Remove(document.PathName);
            if (pendingElementIds != null)
            {elementIds.Add(document.PathName, pendingElementIds);pendingElementIds = null;
                return;
            }elementIds.Add(document.PathName, new HashSet<long>());}
        internal bool ContainsElementId(Document document, long elementId)
        {
            HashSet<long> ids = null;
            elementIds.TryGetValue(document.PathName, out ids);
            if (ids == null)
            { return false; }
            if (ids.Contains(elementId))
            { return true; }
            return false;
        }
        /// <summary>
        /// Returns the stored set itself, so changes made by the caller change the cache; on a miss
        /// the empty set is not stored.
        /// </summary>
        internal HashSet<long> GetElementIds(Document document)
        {HashSet<long> ids = null;if (elementIds.TryGetValue(document.PathName, out ids))
            { return ids; }
            return new HashSet<long>();}
        /// <summary>
        /// Remove then Add replaces any earlier entry; a null set can be stored, after which
        /// GetPinnedIds returns null.
        /// </summary>
        internal void SetPinnedIds(Document document, HashSet<long> ids)
        {pinnedIds.Remove(document.PathName);pinnedIds.Add(document.PathName, ids);}
        internal HashSet<long> GetPinnedIds(Document document)
        {
            HashSet<long> ids = null;
            if (pinnedIds.TryGetValue(document.PathName, out ids))
            { return ids; }
            return new HashSet<long>();
        }
        internal bool ContainsPinnedId(Document document, long elementId)
        {
            HashSet<long> ids = null;
            pinnedIds.TryGetValue(document.PathName, out ids);
            if (ids == null)
            { return false; }
            if (ids.Contains(elementId))
            { return true; }
            return false;
        }
        /// <summary>
        /// Returns true only when the stored state changes: a stored box with null input is
        /// removed; with no stored box, null input gives false; a box equal within tolerance in
        /// Max, Min and Transform gives false.
        /// </summary>
        internal bool UpdateBounds(Document document, BoundingBoxXYZ boundingBox)
        {
            BoundingBoxXYZ stored = null;
            BoundingBoxXYZ copy;
            if (bounds.TryGetValue(document.PathName, out stored))
            {
                if (boundingBox == null)
                {
                    bounds.Remove(document.PathName);
                    return true;
                }
                if ((stored != null) && stored.Max.IsAlmostEqualTo(boundingBox.Max) && stored.Min.IsAlmostEqualTo(boundingBox.Min) && stored.Transform.AlmostEqual(boundingBox.Transform))
                { return false; }
            }
            else if (boundingBox == null)
            { return false; }
            // New XYZ and Transform objects keep later changes to the caller's box from reaching
            // the stored copy.
            copy = new BoundingBoxXYZ();
            copy.Max = new XYZ(boundingBox.Max.X, boundingBox.Max.Y, boundingBox.Max.Z);
            copy.Min = new XYZ(boundingBox.Min.X, boundingBox.Min.Y, boundingBox.Min.Z);
            copy.Transform = new Transform(boundingBox.Transform);
            bounds.Remove(document.PathName);
            bounds.Add(document.PathName, copy);
            return true;
        }
        internal void RemoveDocument(Document document)
        {elementIds.Remove(document.PathName);pinnedIds.Remove(document.PathName);bounds.Remove(document.PathName);}
    }
}
