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
			this.documentStack = new Stack<Document>();
			this.documentStack.Push(document);
			this.elementStack = new Stack<ElementId>();
			this.selectionStack = new Stack<ICollection<ElementId>>();
			this.selectionRootId = ElementId.InvalidElementId;
			this.unselectedRootId = ElementId.InvalidElementId;
		}

		private ElementId CurrentElementId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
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
				return this.documentStack.Peek().GetElement(this.CurrentElementId);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Start()
		{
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
				bool flag = this.exportSettings.ExportContent == ExportSettings.ExportContentMode.Selection;
				if (flag)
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
			HashSet<long> visibleIds = new HashSet<long>();
			HashSet<long> knownIds = DocumentCache.GetInstance().GetElementIds(this.document);
			foreach (KeyValuePair<long, string> keyValuePair in this.nodeNames)
			{
				visibleIds.Add(keyValuePair.Key);
			}
			HashSet<long> pinnedIds = new HashSet<long>();
			foreach (long num in knownIds)
			{
				bool flag = this.nodeNames.ContainsKey(num);
				if (!flag)
				{
					pinnedIds.Add(num);
				}
			}
			DocumentCache.GetInstance().SetElementIds(this.documentStack.Peek(), visibleIds);
			DocumentCache.GetInstance().SetPinnedIds(this.document, pinnedIds);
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
				FilteredElementCollector filteredElementCollector = new FilteredElementCollector(this.documentStack.Peek()).OfClass(typeof(View3D));
				bool flag = false;
				using (IEnumerator<Element> enumerator = filteredElementCollector.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						View3D view3D = (View3D)enumerator.Current;
						if (view3D.IsTemplate)
						{
							continue;
						}
						bool flag2 = this.sceneExporter.GetSyncState() == SceneExporter.SyncState.Synchronized;
						if (flag2)
						{
							flag = false;
							foreach (ElementId cameraId in this.cameraIds)
							{
								Element element = this.documentStack.Peek().GetElement(cameraId);
								if (element == null)
								{
									continue;
								}
								if (element.Name == view3D.Name)
								{
									flag = true;
									break;
								}
							}
						}
						else
						{
							flag = true;
						}
						if (flag)
						{
							long num = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.View, view3D.Id.IntegerValue, this.instanceIndex);
							bool flag3 = !this.nodeNames.ContainsKey(num);
							if (flag3)
							{
								this.nodeNames.Add(num, view3D.Name);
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
				this.instanceIndex = this.linkIndex;
				this.elementStack.Push(elementId);
				Element element = this.documentStack.Peek().GetElement(elementId);
				long num = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.Element, elementId.IntegerValue, this.instanceIndex);
				ICollection<ElementId> collection = null;
				bool flag = this.exportSettings.ExportContent == ExportSettings.ExportContentMode.Selection;
				if (flag)
				{
					collection = this.selectionStack.Peek();
				}
				bool flag2 = element is RevitLinkInstance;
				if (flag2)
				{
					if (this.exportSettings.GetIncludeLinkedFiles())
					{
						return RenderNodeAction.Proceed;
					}
					return RenderNodeAction.Skip;
				}
				bool flag3 = this.exportSettings.ExportContent == ExportSettings.ExportContentMode.Selection && this.selectionRootId == ElementId.InvalidElementId;
				if (flag3)
				{
					bool flag4 = collection.Contains(element.Id);
					if (!flag4 && element.GroupId != ElementId.InvalidElementId)
					{
						flag4 = collection.Contains(this.documentStack.Peek().GetElement(element.GroupId).Id);
					}
					if (!flag4)
					{
						if (this.unselectedRootId == ElementId.InvalidElementId)
						{
							this.unselectedRootId = elementId;
						}
						return RenderNodeAction.Proceed;
					}
				}
				if (this.selectionRootId == ElementId.InvalidElementId)
				{
					this.selectionRootId = elementId;
				}
				bool flag5 = MaterialLibraryHelper.ShouldExportElement(this.documentStack.Peek(), element, this.document.ActiveView, this.exportSettings);
				if (flag5)
				{
					if (this.unselectedRootId == ElementId.InvalidElementId)
					{
						this.unselectedRootId = elementId;
					}
					return RenderNodeAction.Proceed;
				}
				bool flag6 = element.Category != null && element.Category.Id.IntegerValue == -2000500;
				if (flag6)
				{
					this.cameraIds.Add(element.Id);
					return RenderNodeAction.Skip;
				}
				bool flag7 = !this.nodeNames.ContainsKey(num);
				if (flag7)
				{
					this.nodeNames.Add(num, element.Name);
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
			bool flag = this.exportSettings.GetIncludeLinkedFiles();
			if (!flag)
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
					foreach (Element obj in filteredElementCollector)
					{
						RevitLinkInstance revitLinkInstance = (RevitLinkInstance)obj;
						RevitLinkType revitLinkType = this.documentStack.Peek().GetElement(revitLinkInstance.GetTypeId()) as RevitLinkType;
						bool flag2 = revitLinkType.GetParentId() == ElementId.InvalidElementId && revitLinkType.Id == groupTypeId;
						if (!flag2)
						{
							continue;
						}
						revitLinkInstance.GetTransform();
						bool flag3 = revitLinkInstance.GetTransform().AlmostEqual(linkNode.GetTransform());
						if (flag3)
						{
							elementId = revitLinkInstance.Id;
							break;
						}
					}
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
						int num = 0;
						bool flag4 = !dictionary.TryGetValue(elementId.IntegerValue, out num);
						if (flag4)
						{
							dictionary.Add(elementId.IntegerValue, this.linkIndex);
						}
						else
						{
							this.linkIndex = num;
						}
					}
					long key = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.Link, elementId.IntegerValue, this.linkIndex);
					bool flag5 = !this.nodeNames.ContainsKey(key);
					if (flag5)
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
					bool flag6 = this.exportSettings.ExportContent == ExportSettings.ExportContentMode.Selection;
					if (flag6)
					{
						bool flag7 = this.selectionStack.Peek().Contains(elementId);
						if (flag7)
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
			this.documentStack.Push(document);
			return RenderNodeAction.Proceed;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnLinkEnd(LinkNode node)
		{
			bool flag = this.exportSettings.GetIncludeLinkedFiles();
			if (!flag)
			{
				return;
			}
			if (this.selectionRootId == this.CurrentElementId)
			{
				this.selectionRootId = ElementId.InvalidElementId;
			}
			this.linkIndex = 0;
			try
			{
				bool flag2 = node.GetDocument() != null && this.exportSettings.ExportContent == ExportSettings.ExportContentMode.Selection;
				if (flag2)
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
			this.instanceIndex++;
			long num = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.Light, this.CurrentElementId.IntegerValue, this.instanceIndex);
			bool flag = !this.nodeNames.ContainsKey(num);
			if (flag)
			{
				this.nodeNames.Add(num, "Light_" + node.NodeName);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnRPC(RPCNode node)
		{
			this.instanceIndex++;
			long num = GuidFactory.GetInstance().BuildHandle(GuidFactory.GuidKind.Rpc, this.CurrentElementId.IntegerValue, this.instanceIndex);
			bool flag = !this.nodeNames.ContainsKey(num);
			if (flag)
			{
				this.nodeNames.Add(num, "RPC_" + node.NodeName);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RenderNodeAction OnCurve(CurveNode node)
		{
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

		private int instanceIndex;

		private UIDocument uiDocument;

		private Document document;

		private SceneExporter sceneExporter;

		private ExportSettings exportSettings;

		private Dictionary<long, string> nodeNames;

		private HashSet<ElementId> cameraIds;

		private Stack<Document> documentStack;

		private Stack<ElementId> elementStack;

		private int linkIndex;

		private Stack<ICollection<ElementId>> selectionStack;

		private ElementId selectionRootId;

		private ElementId unselectedRootId;

		private static Dictionary<Document, Dictionary<int, int>> linkIndices = new Dictionary<Document, Dictionary<int, int>>();

		private static Dictionary<long, string> lastNodeNames = new Dictionary<long, string>();
	}
}
