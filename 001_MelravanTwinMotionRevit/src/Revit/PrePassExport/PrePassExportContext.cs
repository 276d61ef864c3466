/*
 * Runs a first export pass over a Revit model that records which elements, lights, RPC nodes,
 * links and 3D views do not pass the visibility check, without producing geometry. The exporter
 * calls these callbacks while it walks the model. Three stacks track the current document, element
 * and selection, and they are pushed and popped as links and elements open and close. Each
 * recorded item gets a numeric handle from UniqueIdFactory and is stored in exportedNames. Finish
 * then writes the hidden and isolated id sets to DocumentElementCache. The per-link index map and
 * the last name map are static, so they outlive a single export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Globalization;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Melravan.TwinMotion.Revit;
using RevitDocumentCache;

namespace Revit.PrePassExport
{
	internal class PrePassExportContext : IModelExportContext
	{
		/// <summary>
		/// For each host document, maps a link instance's integer id to the index first assigned to
		/// it. Because the field is static, a link keeps the same index in later exports of the
		/// same document.
		/// </summary>
		private static Dictionary<Document, Dictionary<int, int>> linkIndexByDocument = new Dictionary<Document, Dictionary<int, int>>();

		/// <summary>
		/// Holds the exportedNames map from the most recent Finish.
		/// </summary>
		private static Dictionary<long, string> lastExportedNames = new Dictionary<long, string>();

		/// <summary>
		/// Sub-node counter that feeds handle building. OnElementBegin resets it to linkIndex, and
		/// instances, lights and RPCs each increase it by one.
		/// </summary>
		private int nodeIndex;

		private UIDocument uiDocument;

		private Document hostDocument;

		private DisplayMode displayMode;

		private ExportSettings settings;

		/// <summary>
		/// Maps a handle to a display name for each item recorded as hidden. The key set becomes
		/// the hidden ids in Finish.
		/// </summary>
		private Dictionary<long, string> exportedNames;

		/// <summary>
		/// Ids of elements in category -2000500 that failed the visibility check. OnViewEnd matches
		/// 3D views against these by name.
		/// </summary>
		private HashSet<ElementId> hiddenCameraIds;

		/// <summary>
		/// The top is the document being walked: the host at first, then each linked document
		/// between OnLinkBegin and OnLinkEnd.
		/// </summary>
		private System.Collections.Generic.Stack<Document> documentStack;

		private System.Collections.Generic.Stack<ElementId> elementStack;

		/// <summary>
		/// Index of the link being walked, or 0 in the host. It becomes the base value of
		/// nodeIndex, so handles from different links do not collide.
		/// </summary>
		private int linkIndex;

		/// <summary>
		/// Selected element ids for each document level, used only in Selection mode. A link pushes
		/// its own document's selection.
		/// </summary>
		private System.Collections.Generic.Stack<ICollection<ElementId>> selectionStack;

		/// <summary>
		/// Element whose subtree is treated as selected, so its children skip the selection test.
		/// It is cleared when that element or link ends.
		/// </summary>
		private ElementId selectedRootId;

		private ElementId firstElementId;

		/// <summary>
		/// Returns InvalidElementId outside any element, so callers such as OnLight still get a
		/// usable id.
		/// </summary>
		private ElementId GetCurrentElementId()
		{
			if (elementStack.Count <= 0)
			{
				return ElementId.InvalidElementId;
			}
			return elementStack.Peek();
		}

		private Element GetCurrentElement()
		{
			return documentStack.Peek().GetElement(GetCurrentElementId());
		}

		/// <summary>
		/// Forces "." as the decimal separator on the current thread by using a cloned culture,
		/// because the shared culture object may be read-only.
		/// </summary>
		public bool Start()
		{
			CultureInfo cultureInfo = (CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
			cultureInfo.NumberFormat.NumberDecimalSeparator = ".";
			System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
			FilteredElementCollector filteredElementCollector;
			if (documentStack.Peek().ActiveView != null)
			{
				filteredElementCollector = new FilteredElementCollector(documentStack.Peek(), documentStack.Peek().ActiveView.Id);
			}
			else
			{
				filteredElementCollector = new FilteredElementCollector(documentStack.Peek());
			}
			filteredElementCollector.WhereElementIsNotElementType();
			try
			{
				// The host's current selection becomes the bottom of selectionStack, which
				// OnElementBegin peeks for top-level elements.
				if (settings.ExportContent == ExportSettings.ExportContentMode.Selection)
				{
					ICollection<ElementId> value = uiDocument.Selection.GetElementIds();
					selectionStack.Push(value);
				}
			}
			catch (Exception ex)
			{
				Diagnostics.ErrorLogger.LogException("MooPrePassExportContext:Start", ex);
			}
			return true;
		}

		/// <summary>
		/// Marks every recorded handle as hidden. Ids that the cache listed as hidden before, but
		/// that this pass did not record, become the isolated set.
		/// </summary>
		public void Finish()
		{
			HashSet<long> hashSet = new HashSet<long>();
			foreach (KeyValuePair<long, string> item in exportedNames)
			{
				hashSet.Add(item.Key);
			}
			HashSet<long> hashSet2 = DocumentElementCache.GetInstance().GetHiddenIds(hostDocument);
			HashSet<long> hashSet3 = new HashSet<long>();
			foreach (long item2 in hashSet2)
			{
				if (!exportedNames.ContainsKey(item2))
				{
					hashSet3.Add(item2);
				}
			}
			DocumentElementCache.GetInstance().SetHiddenIds(documentStack.Peek(), hashSet);
			DocumentElementCache.GetInstance().SetIsolatedIds(hostDocument, hashSet3);
			lastExportedNames = exportedNames;
		}

		public void OnPolymesh(PolymeshTopology node)
		{
		}

		public void OnMaterial(MaterialNode node)
		{
		}

		public bool IsCanceled()
		{
			return false;
		}

		/// <summary>
		/// Views need no per-view state here, and all of the work happens in OnViewEnd.
		/// </summary>
		public RenderNodeAction OnViewBegin(ViewNode node)
		{
			return RenderNodeAction.Proceed;
		}

		/// <summary>
		/// Records 3D views as hidden. When the display mode is synchronized, a view is recorded
		/// only if some hidden camera element has the same name. Otherwise every non-template 3D
		/// view is recorded.
		/// </summary>
		public void OnViewEnd(ElementId elementId)
		{
			try
			{
				IEnumerator<Element> enumerator = new FilteredElementCollector(documentStack.Peek()).OfClass(typeof(View3D)).GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						View3D view3D = (View3D)enumerator.Current;
						if (view3D.IsTemplate)
						{
							continue;
						}
						bool flag2;
						if (displayMode.GetSyncState() == DisplayMode.SyncState.Synchronized)
						{
							flag2 = false;
							foreach (ElementId item in hiddenCameraIds)
							{
								Element element = documentStack.Peek().GetElement(item);
								if (element == null)
								{
									continue;
								}
								if (AreNamesEqual(GetElementName(element), GetElementName(view3D)) || (string)GetElementName(element) == view3D.ViewName)
								{
									flag2 = true;
									break;
								}
							}
						}
						else
						{
							flag2 = true;
						}
						if (flag2)
						{
							// Uses the current nodeIndex, so the handle depends on the last
							// element or sub-node visited.
							long item2 = UniqueIdFactory.GetInstance().BuildHandle(UniqueIdFactory.IdSource.View, view3D.Id.IntegerValue, nodeIndex);
							if (!exportedNames.ContainsKey(item2))
							{
								exportedNames.Add(item2, (string)GetElementName(view3D));
							}
						}
					}
				}
				finally
				{
					if (enumerator != null)
					{
						enumerator.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				Diagnostics.ErrorLogger.LogException("MooPrePassExportContext:OnViewEnd", ex);
			}
		}

		/// <summary>
		/// Decides whether an element is walked and records the ones that fail the visibility
		/// check. Link instances, unselected elements and visible elements return Proceed with
		/// nothing recorded.
		/// </summary>
		public RenderNodeAction OnElementBegin(ElementId elementId)
		{
			try
			{
				// Each element restarts its sub-node count at the link base. For example, in link
				// 2 the element starts at 2 and a first light inside it gets 3.
				nodeIndex = linkIndex;
				// Pushed before any early return, because OnElementEnd always pops.
				elementStack.Push(elementId);
				Element element = documentStack.Peek().GetElement(elementId);
				long uniqueId = CreateUniqueId(GetIdFactory(), UniqueIdFactory.IdSource.Element, GetIntegerValue(elementId), nodeIndex);
				ICollection<ElementId> value = null;
				if (settings.ExportContent == ExportSettings.ExportContentMode.Selection)
				{
					value = selectionStack.Peek();
				}
				// Link instances bypass the selection and visibility tests; OnLinkBegin handles
				// them.
				if (element is RevitLinkInstance)
				{
					if (!IsLinkExportEnabled(settings))
					{
						return RenderNodeAction.Skip;
					}
					return RenderNodeAction.Proceed;
				}
				// In Selection mode and outside a selected subtree, an element that is neither
				// selected nor in a selected group is walked but not recorded.
				if (settings.ExportContent == ExportSettings.ExportContentMode.Selection && selectedRootId == ElementId.InvalidElementId && !value.Contains(element.Id))
				{
					if (element.GroupId == ElementId.InvalidElementId || !value.Contains((ElementId)GetElementId(GetElementById(documentStack.Peek(), element.GroupId))))
					{
						if (firstElementId == ElementId.InvalidElementId)
						{
							firstElementId = elementId;
						}
						return RenderNodeAction.Proceed;
					}
				}
				// The first element that passes the selection test becomes the root, so its
				// descendants skip the test until OnElementEnd clears it.
				if (selectedRootId == ElementId.InvalidElementId)
				{
					selectedRootId = elementId;
				}
				if (IsElementVisible(documentStack.Peek(), element, hostDocument.ActiveView, settings))
				{
					if (firstElementId == ElementId.InvalidElementId)
					{
						firstElementId = elementId;
					}
					return RenderNodeAction.Proceed;
				}
				// Failing elements of category -2000500 are not recorded directly. They are
				// skipped and kept for the name match in OnViewEnd.
				if (element.Category != null && element.Category.Id.IntegerValue == -2000500)
				{
					hiddenCameraIds.Add((ElementId)GetElementId(element));
					return RenderNodeAction.Skip;
				}
				if (!exportedNames.ContainsKey(uniqueId))
				{
					exportedNames.Add(uniqueId, (string)GetElementName(element));
				}
				return RenderNodeAction.Proceed;
			}
			catch (Exception ex)
			{
				Diagnostics.ErrorLogger.LogException("MooPrePassExportContext:OnElementBegin", ex);
			}
			return RenderNodeAction.Proceed;
		}

		/// <summary>
		/// Clears the selected root when its own element closes, then pops the element pushed in
		/// OnElementBegin.
		/// </summary>
		public void OnElementEnd(ElementId elementId)
		{
			if (selectedRootId == elementId)
			{
				selectedRootId = ElementId.InvalidElementId;
			}
			elementStack.Pop();
		}

		public RenderNodeAction OnFaceBegin(FaceNode node)
		{
			return RenderNodeAction.Proceed;
		}

		public void OnFaceEnd(FaceNode node)
		{
		}

		/// <summary>
		/// Instances are skipped, but each one still advances nodeIndex so later light and RPC
		/// handles stay distinct.
		/// </summary>
		public RenderNodeAction OnInstanceBegin(InstanceNode node)
		{
			nodeIndex++;
			return RenderNodeAction.Skip;
		}

		public void OnInstanceEnd(InstanceNode node)
		{
		}

		/// <summary>
		/// Finds the host link instance behind this link, assigns it a stable link index, records
		/// the link's path, and pushes the linked document and its selection.
		/// </summary>
		public RenderNodeAction OnLinkBegin(LinkNode node)
		{
			if (!IsLinkExportEnabled(settings))
			{
				return RenderNodeAction.Skip;
			}
			Document document = node.GetDocument();
			// Id of the link type. It is used to find the matching instance and is kept as a
			// fallback when none matches.
			ElementId elementId = (ElementId)GetGroupSymbolId(node);
			if (document != null)
			{
				try
				{
					FilteredElementCollector filteredElementCollector = new FilteredElementCollector(documentStack.Peek());
					filteredElementCollector.OfClass(typeof(RevitLinkInstance));
					filteredElementCollector.ToElements();
					ElementId elementId2 = elementId;
					IEnumerator<Element> enumerator = filteredElementCollector.GetEnumerator();
					try
					{
						while (enumerator.MoveNext())
						{
							RevitLinkInstance revitLinkInstance = (RevitLinkInstance)enumerator.Current;
							RevitLinkType revitLinkType = GetElementById(documentStack.Peek(), revitLinkInstance.GetTypeId()) as RevitLinkType;
							// A match needs a top-level link type (no parent), the same type id,
							// and a transform almost equal to the node's transform, so several
							// instances of one link can be told apart.
							if (revitLinkType.GetParentId() == ElementId.InvalidElementId && revitLinkType.Id == elementId && revitLinkInstance.GetTransform().AlmostEqual(((GroupNode)node).GetTransform()))
							{
								elementId2 = revitLinkInstance.Id;
								break;
							}
						}
					}
					finally
					{
						if (enumerator != null)
						{
							enumerator.Dispose();
						}
					}
					Dictionary<int, int> value = null;
					// A new link gets the count of links already known for the host plus one. For
					// example, with 2 links stored the next one gets 3, while a link seen before
					// reuses its stored index.
					linkIndex = (linkIndexByDocument.ContainsKey(hostDocument) ? linkIndexByDocument[hostDocument].Count : 0) + 1;
					if (!linkIndexByDocument.TryGetValue(hostDocument, out value))
					{
						value = new Dictionary<int, int>();
						value.Add(GetIntegerValue(elementId2), linkIndex);
						linkIndexByDocument.Add(hostDocument, value);
					}
					else
					{
						int value2 = 0;
						if (!value.TryGetValue(elementId2.IntegerValue, out value2))
						{
							value.Add(elementId2.IntegerValue, linkIndex);
						}
						else
						{
							linkIndex = value2;
						}
					}
					long item = CreateUniqueId(UniqueIdFactory.GetInstance(), UniqueIdFactory.IdSource.Link, elementId2.IntegerValue, linkIndex);
					if (!exportedNames.ContainsKey(item))
					{
						exportedNames.Add(item, document.PathName);
					}
					FilteredElementCollector filteredElementCollector2;
					if (document.ActiveView != null)
					{
						filteredElementCollector2 = new FilteredElementCollector(document, document.ActiveView.Id);
					}
					else
					{
						filteredElementCollector2 = new FilteredElementCollector(document);
					}
					filteredElementCollector2.WhereElementIsNotElementType();
					if (settings.ExportContent == ExportSettings.ExportContentMode.Selection)
					{
						// If the host selection contains the link instance, the whole link is
						// treated as selected.
						if (selectionStack.Peek().Contains(elementId2))
						{
							selectedRootId = elementId2;
						}
						try
						{
							ICollection<ElementId> value3 = new UIDocument(document).Selection.GetElementIds();
							selectionStack.Push(value3);
						}
						catch (Exception)
						{
							// An empty selection is pushed on failure so the pop in OnLinkEnd
							// stays balanced.
							selectionStack.Push(new List<ElementId>());
						}
					}
				}
				catch (Exception ex)
				{
					Diagnostics.ErrorLogger.LogException("MooPrePassExportContext:OnLinkBegin", ex);
				}
			}
			// Pushed even when the linked document is null, so OnLinkEnd can always pop.
			documentStack.Push(document);
			return RenderNodeAction.Proceed;
		}

		/// <summary>
		/// Reverses OnLinkBegin: it clears a root, resets linkIndex to the host value 0, and pops
		/// the selection and document stacks.
		/// </summary>
		public void OnLinkEnd(LinkNode node)
		{
			if (!settings.GetIncludeLinkedFiles())
			{
				return;
			}
			if (selectedRootId == GetCurrentElementId())
			{
				selectedRootId = ElementId.InvalidElementId;
			}
			linkIndex = 0;
			try
			{
				if (node.GetDocument() != null && settings.ExportContent == ExportSettings.ExportContentMode.Selection)
				{
					selectionStack.Pop();
				}
				documentStack.Pop();
			}
			catch (Exception ex)
			{
				Diagnostics.ErrorLogger.LogException("MooPrePassExportContext:OnLinkEnd", ex);
			}
		}

		/// <summary>
		/// Advances nodeIndex and keys the light by the current element's id. Repeated callbacks
		/// with the same handle keep the first name.
		/// </summary>
		public void OnLight(LightNode node)
		{
			nodeIndex++;
			long item = CreateUniqueId(UniqueIdFactory.GetInstance(), UniqueIdFactory.IdSource.Light, GetCurrentElementId().IntegerValue, nodeIndex);
			if (!exportedNames.ContainsKey(item))
			{
				exportedNames.Add(item, (string)ConcatStrings("Light_", ((RenderNode)node).NodeName));
			}
		}

		/// <summary>
		/// Same handle scheme as OnLight, under the Rpc source and with an "RPC_" prefix.
		/// </summary>
		public void OnRPC(RPCNode node)
		{
			nodeIndex++;
			long item = ((UniqueIdFactory)GetIdFactory()).BuildHandle(UniqueIdFactory.IdSource.Rpc, GetIntegerValue(GetCurrentElementId()), nodeIndex);
			if (!exportedNames.ContainsKey(item))
			{
				exportedNames.Add(item, "RPC_" + (string)GetNodeName(node));
			}
		}

		/// <summary>
		/// Curves, polylines and points are skipped because this pass records names, not geometry.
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

		/// <summary>
		/// The helpers below cast object arguments to their Revit or plugin types and forward to a
		/// single call. A wrong argument type throws InvalidCastException.
		/// </summary>
		internal static object GetIdFactory()
		{
			return UniqueIdFactory.GetInstance();
		}

		internal static object GetElementId(object element)
		{
			return ((Element)element).Id;
		}

		internal static int GetIntegerValue(object elementId)
		{
			return ((ElementId)elementId).IntegerValue;
		}

		internal static long CreateUniqueId(object factory, UniqueIdFactory.IdSource source, int id, int index)
		{
			return ((UniqueIdFactory)factory).BuildHandle(source, id, index);
		}

		internal static object GetElementName(object element)
		{
			return ((Element)element).Name;
		}

		internal static bool AreNamesEqual(object first, object second)
		{
			return (string)first == (string)second;
		}

		internal static bool IsLinkExportEnabled(object exportSettings)
		{
			return ((ExportSettings)exportSettings).GetIncludeLinkedFiles();
		}

		internal static object GetElementById(object document, object elementId)
		{
			return ((Document)document).GetElement((ElementId)elementId);
		}

		/// <summary>
		/// Checks the element against the view that is passed in; OnElementBegin always passes the
		/// host's active view, even inside links.
		/// </summary>
		internal static bool IsElementVisible(object document, object element, object view, object exportSettings)
		{
			return ElementVisibility.A9By7VOL86((Document)document, (Element)element, (View)view, (ExportSettings)exportSettings);
		}

		internal static object GetGroupSymbolId(object node)
		{
			return ((GroupNode)node).GetSymbolId();
		}

		internal static object ConcatStrings(object first, object second)
		{
			return string.Concat((string)first, (string)second);
		}

		internal static object GetNodeName(object node)
		{
			return ((RenderNode)node).NodeName;
		}
	}
}
