/*
 * Keeps, per document path, the hidden and isolated element ids and a private copy of a bounding
 * box, all held in one shared instance returned by GetInstance. Hidden ids are set in two steps:
 * SetHiddenIds with a set only stages it, and a later call with null files the staged set under
 * the document's path. StoreBounds compares a new box with the stored one, replaces it when it
 * differs and reports whether it changed. RemoveDocument drops a document's hidden ids and bounds
 * but keeps its isolated ids.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RevitDocumentCache
{
	// Caches hidden and isolated element ids and bounds per document.
	internal partial class DocumentElementCache
	{
		/// <summary>
		/// The constructor also writes this field, so building another instance, for example from a
		/// subclass, replaces the one GetInstance returns.
		/// </summary>
		private static DocumentElementCache instance;
		/// <summary>
		/// Staged ids that belong to no document yet; they wait here until SetHiddenIds is called
		/// with null.
		/// </summary>
		private HashSet<long> pendingHiddenIds;
		/// <summary>
		/// The three maps are keyed by Document.PathName.
		/// </summary>
		private Dictionary<string, HashSet<long>> hiddenIds;
		private Dictionary<string, HashSet<long>> isolatedIds;
		private Dictionary<string, BoundingBoxXYZ> bounds;
		
		protected DocumentElementCache()
		{
			this.hiddenIds = new Dictionary<string, HashSet<long>>();
			this.isolatedIds = new Dictionary<string, HashSet<long>>();
			this.bounds = new Dictionary<string, BoundingBoxXYZ>();
			InitializeInstance(this);
		}

		private static void InitializeInstance(DocumentElementCache cache)
		{
			DocumentElementCache.instance = cache;
		}

		internal static DocumentElementCache GetInstance()
		{
			if (DocumentElementCache.instance == null)
			{
				DocumentElementCache.instance = new DocumentElementCache();
			}

			return DocumentElementCache.instance;
		}

		/// <summary>
		/// Stores a pending set of hidden ids; a null set commits the pending ids
		/// (or an empty set) to the document.
		/// </summary>
		internal void SetHiddenIds(Document document, HashSet<long> ids)
		{
			// With a set, only the staged ids change and the document's filed set stays as it was.
			if (ids != null)
			{
				this.pendingHiddenIds = ids;
			}
			else
			{
				// Remove comes before Add because Dictionary.Add throws when the key already
				// exists.
				this.hiddenIds.Remove(document.PathName);
				if (this.pendingHiddenIds != null)
				{
					this.hiddenIds.Add(document.PathName, this.pendingHiddenIds);
					this.pendingHiddenIds = null;
				}
				else
				{
					// Committing with nothing staged files an empty set, so the document then
					// reports no hidden elements.
					this.hiddenIds.Add(document.PathName, new HashSet<long>());
				}
			}
		}

		/// <summary>
		/// Checks whether the element is hidden in the document
		/// </summary>
		internal bool IsHidden(Document document, long elementId)
		{
			HashSet<long> ids;
			if (!this.hiddenIds.TryGetValue(GetPathName(document), out ids) || ids == null || !ids.Contains(elementId))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// gets the hidden element ids of the document
		/// </summary>
		internal HashSet<long> GetHiddenIds(Document document)
		{
			HashSet<long> ids;
			if (!this.hiddenIds.TryGetValue(document.PathName, out ids))
			{
				// The empty set is not stored, so anything added to it is lost.
				return new HashSet<long>();
			}

			// Returns the stored set itself, so changes made by the caller change the cache.
			return ids;
		}

		/// <summary>
		/// Replaces the isolated element ids of the document
		/// </summary>
		internal void SetIsolatedIds(Document document, HashSet<long> ids)
		{
			this.isolatedIds.Remove(document.PathName);
			// A null set is stored as given; IsIsolated then returns false, while GetIsolatedIds
			// returns null.
			this.isolatedIds.Add(document.PathName, ids);
		}

		internal HashSet<long> GetIsolatedIds(Document document)
		{
			HashSet<long> ids;
			if (!this.isolatedIds.TryGetValue(document.PathName, out ids))
			{
				return new HashSet<long>();
			}

			return ids;
		}

		internal bool IsIsolated(Document document, long elementId)
		{
			HashSet<long> ids;
			if (!this.isolatedIds.TryGetValue(document.PathName, out ids) || ids == null || !ids.Contains(elementId))
			{
				return false;
			}
			return true;
		}


		/// <summary>
		/// gets true, if positioning changed
		/// </summary>
		internal bool StoreBounds(Document document, BoundingBoxXYZ boundingBox)
		{
			BoundingBoxXYZ stored = null;
			BoundingBoxXYZ copy;
			if (this.bounds.TryGetValue(GetPathName(document), out stored))
			{
				// Clearing a stored box counts as a change.
				if (boundingBox == null)
				{
					this.bounds.Remove(GetPathName(document));
					return true;
				}

				if (stored != null)
				{
					// The result is false only when Max, Min and Transform all match within
					// Revit's tolerance.
					if (stored.Max.IsAlmostEqualTo(GetMax(boundingBox)))
					{
						if (GetMin(stored).IsAlmostEqualTo(boundingBox.Min) && GetTransform(stored).AlmostEqual(boundingBox.Transform))
						{
							return false;
						}
					}
				}

				// New XYZ and Transform objects are built so that later changes to the caller's
				// box can't alter the stored one.
				copy = new BoundingBoxXYZ();
				copy.Max = new XYZ(GetMax(boundingBox).X, boundingBox.Max.Y, boundingBox.Max.Z);
				copy.Min = new XYZ(boundingBox.Min.X, boundingBox.Min.Y, boundingBox.Min.Z);
				copy.Transform = new Transform(GetTransform(boundingBox));
				this.bounds.Remove(GetPathName(document));
			}
			else
			{
				if (boundingBox == null)
				{
					// No stored box and no new box means nothing changed.
					return false;
				}

				copy = new BoundingBoxXYZ();
				SetMax(copy, new XYZ(boundingBox.Max.X, boundingBox.Max.Y, GetZ(boundingBox.Max)));
				copy.Min = new XYZ(boundingBox.Min.X, boundingBox.Min.Y, GetMin(boundingBox).Z);
				copy.Transform = new Transform(GetTransform(boundingBox));
			}

			this.bounds.Add(document.PathName, copy);
			return true;
		}

		/// <summary>
		/// if Revit file is closed, its hidden ids and bounds are removed
		/// </summary>
		internal void RemoveDocument(Document document)
		{
			// Isolated ids are left in place.
			this.hiddenIds.Remove(document.PathName);
			this.bounds.Remove(document.PathName);
		}

		internal static string GetPathName(Document document) { return document.PathName; }
		internal static double GetZ(XYZ point) { return point.Z; }
		internal static void SetMax(BoundingBoxXYZ boundingBox, XYZ point) { boundingBox.Max = point; }
		internal static XYZ GetMin(BoundingBoxXYZ boundingBox) { return boundingBox.Min; }
		internal static Transform GetTransform(BoundingBoxXYZ boundingBox) { return boundingBox.Transform; }
		internal static XYZ GetMax(BoundingBoxXYZ boundingBox) { return boundingBox.Max; }
	}
}
