/*
 * Walks a Revit model through the custom-export callbacks without writing any geometry, and builds
 * a map from numeric handles to display names for elements, 3D views, links, lights and RPC nodes.
 * Start switches the decimal separator to "." and captures the current selection. Begin and end
 * callbacks push and pop a document stack, an element stack and a selection stack, so they must
 * arrive in matched pairs. instanceIndex and linkIndex go into each GuidFactory handle, and link
 * indices persist across runs in a static dictionary keyed by host document. Finish restores the
 * culture, writes the visible and pinned id sets to DocumentCache and keeps the names in a static
 * field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Melravan.TwinMotion.Revit;
using Application;
using Diagnostics2;
using DocumentModel;
using RevitMaterialExport;
using ObjectHandles;

namespace RevitTwinMotionExport
{
	/// <summary>
	/// Instance fields hold state for one export pass, while linkIndices and lastNodeNames are
	/// static and shared by every instance.
	/// </summary>
	internal class PrePassExportContext : IModelExportContext, IExportContext
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal PrePassExportContext(UIDocument uiDocument, Document document, SceneExporter sceneExporter, ExportSettings exportSettings)
		{
			this.uiDocument = uiDocument;
			this.document = document;
			this.sceneExporter = sceneExporter;
			this.exportSettings = exportSettings;
			this.nodeNames = new Dictionary<long, string>();
			this.cameraIds = new HashSet<ElementId>();
			// The host document is pushed first, so Peek returns a document even outside any link.
			this.documentStack = new Stack<Document>();
			this.documentStack.Push(document);
			this.elementStack = new Stack<ElementId>();
			this.selectionStack = new Stack<ICollection<ElementId>>();
			// InvalidElementId in these two fields means that no root element is currently active.
			this.selectionRootId = ElementId.InvalidElementId;
			this.unselectedRootId = ElementId.InvalidElementId;
		}

		private ElementId CurrentElementId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// With no element open, for example a light reached outside an element, this
				// returns InvalidElementId instead of throwing on Peek.
				if (this.elementStack.Count <= 0)
				{
					return ElementId.InvalidElementId;
				}
				return this.elementStack.Peek();
			}
		}

		private Element CurrentElement
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// The lookup uses the document on top of the stack, so inside a link it resolves
				// against the linked document.
				return this.documentStack.Peek().GetElement(this.CurrentElementId);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Start()
		{
			// The culture is cloned so that only the decimal separator changes, and 1.5 is written
			// as "1.5" and not "1,5". Finish puts the saved culture back.
			this.previousCulture = Thread.CurrentThread.CurrentCulture;
			CultureInfo cultureInfo = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
			cultureInfo.NumberFormat.NumberDecimalSeparator = ".";
			Thread.CurrentThread.CurrentCulture = cultureInfo;
			FilteredElementCollector filteredElementCollector;
			if (this.documentStack.Peek().ActiveView != null)
			{
				filteredElementCollector = new FilteredElementCollector(this.documentStack.Peek(), this.documentStack.Peek().ActiveView.Id);
			}
			else
			{
				filteredElementCollector = new FilteredElementCollector(this.documentStack.Peek());
			}
			filteredElementCollector.WhereElementIsNotElementType();
			try
			{
				// In selection mode the host selection becomes the bottom entry of selectionStack,
				// which OnElementBegin peeks. If reading it throws, the error is logged and the
				// export still starts.
				if (this.exportSettings.ExportContent == ExportSettings.ExportContentMode.Selection)
				{
					ICollection<ElementId> list = this.uiDocument.Selection.GetElementIds();
					this.selectionStack.Push(list);
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("MooPrePassExportContext:Start", ex);
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Finish()
		{
			Thread.CurrentThread.CurrentCulture = this.previousCulture;
			// visibleIds collects every handle named in this pass. pinnedIds collects the cached
			// ids that got no name. For example, cache {10,11,12} and names {10,12} give visible
			// {10,12} and pinned {11}.
			HashSet<long> visibleIds = new HashSet<long>();
			HashSet<long> knownIds = DocumentCache.GetInstance().GetElementIds(this.document);
			foreach (KeyValuePair<long, string> keyValuePair in this.nodeNames)
			{
				visibleIds.Add(keyValuePair.Key);
			}
			HashSet<long> pinnedIds = new HashSet<long>();
			foreach (long id in knownIds)
			{
				if (!this.nodeNames.ContainsKey(id))
				{
					pinnedIds.Add(id);
				}
			}
			// Once the link begin and end calls have balanced, the top of the stack is the host
			// document again.
			DocumentCache.GetInstance().SetElementIds(this.documentStack.Peek(), visibleIds);
			DocumentCache.GetInstance().SetPinnedIds(this.document, pinnedIds);
			// This is static so the names stay available after this context is discarded.
			PrePassExportContext.lastNodeNames = this.nodeNames;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnPolymesh(PolymeshTopology node)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnMaterial(MaterialNode node)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsCanceled()
		{
			// The pre-pass never asks Revit to cancel.
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RenderNodeAction OnViewBegin(ViewNode node)
		{
			return RenderNodeAction.Proceed;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnViewEnd(ElementId elementId)
		{
			try
			{
				// After the view is traversed, every non-template 3D view in the current document
				// is checked.
				FilteredElementCollector filteredElementCollector = new FilteredElementCollector(this.documentStack.Peek()).OfClass(typeof(View3D));
				bool changed = false;
				using (IEnumerator<Element> enumerator = filteredElementCollector.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						View3D view3D = (View3D)enumerator.Current;
						if (view3D.IsTemplate)
						{
							continue;
						}
						// When synchronized, a view is named only if a collected camera element
						// has the same name. Otherwise every non-template 3D view is named. The
						// flag is reset for each view.
						if (this.sceneExporter.GetSyncState() == SceneExporter.SyncState.Synchronized)
						{
							changed = false;
							foreach (ElementId cameraId in this.cameraIds)
							{
								Element element = this.documentStack.Peek().GetElement(cameraId);
								if (element == null)
								{
									continue;
								}
								if (element.Name == view3D.Name)
								{
									changed = true;
									break;
								}
							}
						}
						else
						{
							changed = true;
						}
						if (changed)
						{
							long handle = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.View, view3D.Id.IntegerValue, this.instanceIndex);
							if (!this.nodeNames.ContainsKey(handle))
							{
								this.nodeNames.Add(handle, view3D.Name);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("MooPrePassExportContext:OnViewEnd", ex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RenderNodeAction OnElementBegin(ElementId elementId)
		{
			try
			{
				// The per-instance counter restarts at the link index for each element. For
				// example, inside link 2 the first light in an element gets index 3.
				this.instanceIndex = this.linkIndex;
				// The push happens before any early return, so the Pop in OnElementEnd always has
				// a matching entry.
				this.elementStack.Push(elementId);
				Element element = this.documentStack.Peek().GetElement(elementId);
				long handle = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.Element, elementId.IntegerValue, this.instanceIndex);
				ICollection<ElementId> collection = null;
				if (this.exportSettings.ExportContent == ExportSettings.ExportContentMode.Selection)
				{
					collection = this.selectionStack.Peek();
				}
				// Link instances return before the selection and naming checks, and they are
				// traversed only when linked files are included.
				if (element is RevitLinkInstance)
				{
					if (this.exportSettings.GetIncludeLinkedFiles())
					{
						return RenderNodeAction.Proceed;
					}
					return RenderNodeAction.Skip;
				}
				// The check runs only while no selected root is open, so the children of a
				// selected element are accepted without it. An element counts as selected if it,
				// or its group, is in the selection. Unselected elements still proceed so that
				// selected children can be reached, and the first one is recorded in
				// unselectedRootId.
				if (this.exportSettings.ExportContent == ExportSettings.ExportContentMode.Selection && this.selectionRootId == ElementId.InvalidElementId)
				{
					bool selected = collection.Contains(element.Id);
					if (!selected && element.GroupId != ElementId.InvalidElementId)
					{
						selected = collection.Contains(this.documentStack.Peek().GetElement(element.GroupId).Id);
					}
					if (!selected)
					{
						if (this.unselectedRootId == ElementId.InvalidElementId)
						{
							this.unselectedRootId = elementId;
						}
						return RenderNodeAction.Proceed;
					}
				}
				// The first element that passes becomes the root until its OnElementEnd call.
				if (this.selectionRootId == ElementId.InvalidElementId)
				{
					this.selectionRootId = elementId;
				}
				// Excluded elements are still traversed but receive no name.
				if (MaterialLibraryHelper.ShouldExcludeElement(this.documentStack.Peek(), element, this.document.ActiveView, this.exportSettings))
				{
					if (this.unselectedRootId == ElementId.InvalidElementId)
					{
						this.unselectedRootId = elementId;
					}
					return RenderNodeAction.Proceed;
				}
				// Elements of this category go into cameraIds for the name match in OnViewEnd and
				// are skipped.
				if (element.Category != null && element.Category.Id.IntegerValue == -2000500)
				{
					this.cameraIds.Add(element.Id);
					return RenderNodeAction.Skip;
				}
				// When two nodes produce the same handle, the first name is kept.
				if (!this.nodeNames.ContainsKey(handle))
				{
					this.nodeNames.Add(handle, element.Name);
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("MooPrePassExportContext:OnElementBegin", ex);
			}
			return RenderNodeAction.Proceed;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnElementEnd(ElementId elementId)
		{
			// Leaving the root element turns the selection check back on for the elements that
			// follow.
			if (this.selectionRootId == elementId)
			{
				this.selectionRootId = ElementId.InvalidElementId;
			}
			this.elementStack.Pop();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RenderNodeAction OnFaceBegin(FaceNode node)
		{
			return RenderNodeAction.Proceed;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnFaceEnd(FaceNode node)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RenderNodeAction OnInstanceBegin(InstanceNode node)
		{
			// Instance nodes are skipped but still counted, which shifts the handles of later
			// lights and RPC nodes in the same element.
			this.instanceIndex++;
			return RenderNodeAction.Skip;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnInstanceEnd(InstanceNode node)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RenderNodeAction OnLinkBegin(LinkNode linkNode)
		{
			// OnLinkEnd checks the same setting, so a skipped link neither pushes nor pops.
			if (!this.exportSettings.GetIncludeLinkedFiles())
			{
				return RenderNodeAction.Skip;
			}
			Document document = linkNode.GetDocument();
			ElementId groupTypeId = linkNode.GetSymbolId();
			if (document != null)
			{
				try
				{
					FilteredElementCollector filteredElementCollector = new FilteredElementCollector(this.documentStack.Peek());
					filteredElementCollector.OfClass(typeof(RevitLinkInstance));
					filteredElementCollector.ToElements();
					this.documentStack.Peek().GetElement(groupTypeId);
					ElementId elementId = groupTypeId;
					// The loop looks for a host link instance whose top-level type equals the
					// node's symbol id and whose transform almost equals the node's transform. If
					// none is found, the type id is used as the link's id.
					foreach (Element obj in filteredElementCollector)
					{
						RevitLinkInstance revitLinkInstance = (RevitLinkInstance)obj;
						RevitLinkType revitLinkType = this.documentStack.Peek().GetElement(revitLinkInstance.GetTypeId()) as RevitLinkType;
						if (!(revitLinkType.GetParentId() == ElementId.InvalidElementId && revitLinkType.Id == groupTypeId))
						{
							continue;
						}
						revitLinkInstance.GetTransform();
						if (revitLinkInstance.GetTransform().AlmostEqual(linkNode.GetTransform()))
						{
							elementId = revitLinkInstance.Id;
							break;
						}
					}
					// A new link gets one more than the number of links already indexed for this
					// host, so two existing links give 3. An instance that is already indexed
					// keeps its earlier index, which keeps handles stable across runs.
					this.linkIndex = (PrePassExportContext.linkIndices.ContainsKey(this.document) ? PrePassExportContext.linkIndices[this.document].Count : 0) + 1;
					Dictionary<int, int> dictionary;
					if (!PrePassExportContext.linkIndices.TryGetValue(this.document, out dictionary))
					{
						dictionary = new Dictionary<int, int>();
						dictionary.Add(elementId.IntegerValue, this.linkIndex);
						PrePassExportContext.linkIndices.Add(this.document, dictionary);
					}
					else
					{
						int existingIndex = 0;
						if (!dictionary.TryGetValue(elementId.IntegerValue, out existingIndex))
						{
							dictionary.Add(elementId.IntegerValue, this.linkIndex);
						}
						else
						{
							this.linkIndex = existingIndex;
						}
					}
					// The link node is named by the path of the linked document.
					long key = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.Link, elementId.IntegerValue, this.linkIndex);
					if (!this.nodeNames.ContainsKey(key))
					{
						this.nodeNames.Add(key, document.PathName);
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
					// If the link instance was selected in the parent, the whole link becomes the
					// selected root. The linked document's own selection is pushed, or an empty
					// list if it cannot be read, so OnLinkEnd always has an entry to pop.
					if (this.exportSettings.ExportContent == ExportSettings.ExportContentMode.Selection)
					{
						if (this.selectionStack.Peek().Contains(elementId))
						{
							this.selectionRootId = elementId;
						}
						try
						{
							ICollection<ElementId> elementIds = new UIDocument(document).Selection.GetElementIds();
							this.selectionStack.Push(elementIds);
						}
						catch (Exception)
						{
							this.selectionStack.Push(new List<ElementId>());
						}
					}
				}
				catch (Exception ex)
				{
					Logger.LogException("MooPrePassExportContext:OnLinkBegin", ex);
				}
			}
			// The document is pushed even when setup failed, so that the pop in OnLinkEnd stays
			// matched.
			this.documentStack.Push(document);
			return RenderNodeAction.Proceed;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnLinkEnd(LinkNode node)
		{
			if (!this.exportSettings.GetIncludeLinkedFiles())
			{
				return;
			}
			// Ends a selection root that was set on the current element.
			if (this.selectionRootId == this.CurrentElementId)
			{
				this.selectionRootId = ElementId.InvalidElementId;
			}
			// Elements after the link go back to host-level indices, which start from 0.
			this.linkIndex = 0;
			try
			{
				// The selection stack is popped only when OnLinkBegin pushed to it, that is, when
				// the link had a document and selection mode is on.
				if (node.GetDocument() != null && this.exportSettings.ExportContent == ExportSettings.ExportContentMode.Selection)
				{
					this.selectionStack.Pop();
				}
				this.documentStack.Pop();
			}
			catch (Exception ex)
			{
				Logger.LogException("MooPrePassExportContext:OnLinkEnd", ex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnLight(LightNode node)
		{
			// The counter is incremented before the handle is built, so each light in an element
			// gets its own handle.
			this.instanceIndex++;
			long handle = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.Light, this.CurrentElementId.IntegerValue, this.instanceIndex);
			if (!this.nodeNames.ContainsKey(handle))
			{
				this.nodeNames.Add(handle, "Light_" + node.NodeName);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnRPC(RPCNode node)
		{
			// RPC nodes share the same counter as lights and instances, so their indices never
			// collide within an element.
			this.instanceIndex++;
			long handle = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.Rpc, this.CurrentElementId.IntegerValue, this.instanceIndex);
			if (!this.nodeNames.ContainsKey(handle))
			{
				this.nodeNames.Add(handle, "RPC_" + node.NodeName);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RenderNodeAction OnCurve(CurveNode node)
		{
			// Curves, polylines and points carry no names for this pass and are skipped.
			return RenderNodeAction.Skip;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RenderNodeAction OnPolyline(PolylineNode node)
		{
			return RenderNodeAction.Skip;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RenderNodeAction OnPoint(PointNode node)
		{
			return RenderNodeAction.Skip;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnLineSegment(LineSegment lineSegment)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnPolylineSegments(PolylineSegments polylineSegments)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnText(TextNode node)
		{
		}

		/// <summary>
		/// Reset to linkIndex at each element and incremented by instances, lights and RPC nodes.
		/// </summary>
		private int instanceIndex;

		private CultureInfo previousCulture;

		private UIDocument uiDocument;

		private Document document;

		private SceneExporter sceneExporter;

		private ExportSettings exportSettings;

		/// <summary>
		/// Maps each GuidFactory handle to a display name, and it is the only output of the pass.
		/// </summary>
		private Dictionary<long, string> nodeNames;

		private HashSet<ElementId> cameraIds;

		private Stack<Document> documentStack;

		private Stack<ElementId> elementStack;

		/// <summary>
		/// This is 0 in the host document and is set to the link's index while inside a link.
		/// </summary>
		private int linkIndex;

		private Stack<ICollection<ElementId>> selectionStack;

		/// <summary>
		/// The element whose subtree is accepted without a selection check, or InvalidElementId
		/// when there is none.
		/// </summary>
		private ElementId selectionRootId;

		private ElementId unselectedRootId;

		/// <summary>
		/// For each host document, maps a link instance id value to its link index, starting from
		/// 1.
		/// </summary>
		private static Dictionary<Document, Dictionary<int, int>> linkIndices = new Dictionary<Document, Dictionary<int, int>>();

		private static Dictionary<long, string> lastNodeNames = new Dictionary<long, string>();
	}
}
