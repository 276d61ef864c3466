// Stand-in for the Revit 2019 API: the user interface side (RevitAPIUI) and the
// add-in attributes. The ribbon shows nothing: its items only keep their text.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }
    public enum RegenerationOption { Manual }
    public enum JournalingMode { NoCommandData }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute { public TransactionAttribute(TransactionMode mode) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute { public RegenerationAttribute(RegenerationOption option) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public class JournalingAttribute : Attribute { public JournalingAttribute(JournalingMode mode) { } }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        readonly Document document;
        internal Selection(Document document) { this.document = document; }
        public ICollection<ElementId> GetElementIds() { return document.Selection.ToList(); }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }
    public enum ContextualHelpType { Url }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand { Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements); }
    public interface IExternalCommandAvailability { bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories); }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public class ExternalEvent
    {
        readonly IExternalEventHandler handler;
        ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }
        public static ExternalEvent Create(IExternalEventHandler handler) { return new ExternalEvent(handler); }
        // Revit runs the handler when it is next idle; the stand-in runs it at once.
        public void Raise() { handler.Execute(new UIApplication(ApplicationServices.Application.Current)); }
    }

    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application application) { Application = application; }
        public ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get { return Application.ActiveDocument == null ? null : new UIDocument(Application.ActiveDocument); } }
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; }
        public View ActiveView { get { return Document.ActiveView; } set { Document.ActiveView = value; } }
        public Selection.Selection Selection { get { return new Selection.Selection(Document); } }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType type, string target) { }
    }

    public class RibbonItemData
    {
        public string Text { get; set; }
        internal RibbonItemData(string name, string text) { Text = text; }
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text) { }
        public System.Windows.Media.ImageSource LargeImage { get; set; }
        public System.Windows.Media.ImageSource Image { get; set; }
    }

    public class RibbonItem
    {
        internal RibbonItem(RibbonItemData data) { ItemText = data.Text; }
        public string ItemText { get; set; }
        public void SetContextualHelp(ContextualHelp help) { }
    }

    public class RibbonPanel
    {
        /// <summary>
        /// Gives a plain RibbonItem in this stub, whereas Revit gives a PushButton for
        /// PushButtonData.
        /// </summary>
        public RibbonItem AddItem(RibbonItemData data) { return new RibbonItem(data); }
    }

    public class UIControlledApplication
    {
        /// <summary>
        /// Does nothing in this stub, while Revit throws when a tab with the same name already
        /// exists.
        /// </summary>
        public void CreateRibbonTab(string name) { }
        public RibbonPanel CreateRibbonPanel(string tab, string name) { return new RibbonPanel(); }
    }
}
