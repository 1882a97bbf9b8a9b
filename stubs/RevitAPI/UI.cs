// Stand-in for the Revit API (not Revit itself): the UI side, with no human and no window.
// - The running host is the last UIApplication made (new UIApplication(app) { ActiveUIDocument = new UIDocument(doc) }).
// - ExternalEvent.Raise runs the handler's Execute at once, with that UIApplication.
// - TaskDialog.Show records (title, text) in TaskDialog.Shown and answers Close.
// - Selection picks answer from Selection.Picks, which a test fills with element ids; when it is empty the
//   pick throws OperationCanceledException, as if the user pressed Esc. Ids the selection filter refuses are skipped.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }
    public enum TaskDialogResult { None, Ok, Cancel, Retry, Yes, No, Close }
    public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

    public partial class UIApplication
    {
        internal static UIApplication Running;
        public UIApplication(ApplicationServices.Application application) { Application = application; Running = this; }
        public ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; set; }
        /// <summary>
        /// The stub starts with a zero handle that only a test changes; Revit gives the handle of
        /// its main window.
        /// </summary>
        public IntPtr MainWindowHandle { get; set; } = IntPtr.Zero;
    }

    public partial class UIDocument
    {
        public UIDocument(Document document) { Document = document; Selection = new Selection.Selection(document); }
        public Document Document { get; }
        public Selection.Selection Selection { get; }
        public View ActiveView { get => Document.ActiveView; set => Document.ActiveView = value; }
        /// <summary>
        /// Does nothing in this stub; in Revit it redraws the active view.
        /// </summary>
        public void RefreshActiveView() { }
        public void ShowElements(ElementId id) => ShowElements(new List<ElementId> { id });
        /// <summary>
        /// Only the checks run here and no view is moved or zoomed, unlike Revit, which shows the
        /// elements in a view.
        /// </summary>
        public void ShowElements(ICollection<ElementId> ids)
        {
            if (ids.Count == 0 || ids.Any(id => Document.GetElement(id) == null)) throw new Exceptions.ArgumentException("The elements cannot be shown.");
        }
    }

    public partial class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    public partial interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public partial interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public partial interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public partial class ExternalEvent : IDisposable
    {
        private readonly IExternalEventHandler _handler;
        private ExternalEvent(IExternalEventHandler handler) { _handler = handler; }
        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);
        /// <summary>
        /// Runs the handler at once, on the calling thread; in Revit, Raise only queues the request
        /// and Revit calls Execute later.
        /// </summary>
        public ExternalEventRequest Raise()
        {
            if (UIApplication.Running == null) return ExternalEventRequest.Denied;
            _handler.Execute(UIApplication.Running);
            return ExternalEventRequest.Accepted;
        }
        public void Dispose() { }
    }

    public partial class TaskDialog
    {
        public static List<Tuple<string, string>> Shown { get; } = new List<Tuple<string, string>>();
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Shown.Add(Tuple.Create(title, mainInstruction));
            return TaskDialogResult.Close;
        }
    }

    public partial class UIControlledApplication
    {
        private readonly List<string> _tabs = new List<string>();
        private readonly List<Tuple<string, RibbonPanel>> _panels = new List<Tuple<string, RibbonPanel>>();
        public IList<string> Tabs => _tabs.ToList();
        public void CreateRibbonTab(string tabName)
        {
            if (_tabs.Contains(tabName)) throw new Exceptions.ArgumentException("The tab already exists.");
            _tabs.Add(tabName);
        }
        public RibbonPanel CreateRibbonPanel(string panelName) => CreateRibbonPanel("Add-Ins", panelName);
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (tabName != "Add-Ins" && !_tabs.Contains(tabName)) throw new Exceptions.ArgumentException("The tab does not exist.");
            if (GetRibbonPanels(tabName).Any(p => p.Name == panelName)) throw new Exceptions.ArgumentException("The panel already exists.");
            var panel = new RibbonPanel(panelName);
            _panels.Add(Tuple.Create(tabName, panel));
            return panel;
        }
        public List<RibbonPanel> GetRibbonPanels(string tabName) => _panels.Where(p => p.Item1 == tabName).Select(p => p.Item2).ToList();
    }

    public partial class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; }
        public IList<RibbonItem> GetItems() => _items.ToList();
        /// <summary>
        /// Adds nothing in this stub, so GetItems lists no separator; in Revit a separator is added
        /// to the panel.
        /// </summary>
        public void AddSeparator() { }
        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (_items.Any(i => i.Name == itemData.Name)) throw new Exceptions.ArgumentException("An item with this name is already in the panel.");
            // Only PushButtonData is accepted here: other item data, such as PulldownButtonData,
            // fails this cast with InvalidCastException, while Revit adds those items.
            var d = (PushButtonData)itemData;
            var b = new PushButton { Name = d.Name, ItemText = d.Text, AssemblyName = d.AssemblyName, ClassName = d.ClassName, ToolTip = d.ToolTip, Images = d.Images };
            _items.Add(b);
            return b;
        }
    }

    public abstract partial class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }
        public string Name { get; }
        public string ToolTip { get; set; }
    }

    public partial class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name) { Text = text; AssemblyName = assemblyName; ClassName = className; }
        public string Text { get; set; }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        // The images are kept as objects, so the class loads where the WPF assemblies are missing (Mono).
        internal object[] Images = new object[2];
        public System.Windows.Media.ImageSource LargeImage { get => (System.Windows.Media.ImageSource)Images[0]; set => Images[0] = value; }
        public System.Windows.Media.ImageSource Image { get => (System.Windows.Media.ImageSource)Images[1]; set => Images[1] = value; }
    }

    public partial class RibbonItem
    {
        public string Name { get; internal set; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
    }

    public partial class PushButton : RibbonItem
    {
        public string AssemblyName { get; internal set; }
        public string ClassName { get; internal set; }
        // The images are kept as objects, so the class loads where the WPF assemblies are missing (Mono).
        internal object[] Images = new object[2];
        public System.Windows.Media.ImageSource LargeImage { get => (System.Windows.Media.ImageSource)Images[0]; set => Images[0] = value; }
        public System.Windows.Media.ImageSource Image { get => (System.Windows.Media.ImageSource)Images[1]; set => Images[1] = value; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face, LinkedElement, Subelement }

    public partial interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public partial class Selection
    {
        private readonly Document _doc;
        internal Selection(Document doc) { _doc = doc; }
        public Queue<ElementId> Picks { get; } = new Queue<ElementId>();

        // The selection belongs to the document, so every UIDocument of it sees the same one.
        public ICollection<ElementId> GetElementIds() => _doc.SelectedIds.ToList();
        public void SetElementIds(ICollection<ElementId> ids) => _doc.SelectedIds = ids.Where(id => _doc.GetElement(id) != null).Distinct().ToList();

        public Reference PickObject(ObjectType objectType, string statusPrompt) => PickObject(objectType, null, statusPrompt);
        public Reference PickObject(ObjectType objectType, ISelectionFilter filter, string statusPrompt)
        {
            while (Picks.Count > 0)
            {
                var e = _doc.GetElement(Picks.Dequeue());
                if (e != null && (filter == null || filter.AllowElement(e))) return new Reference(e);
            }
            throw new Exceptions.OperationCanceledException();
        }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual = 1, ReadOnly = 2 }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public partial class IdlingEventArgs : Autodesk.Revit.DB.Events.RevitAPIEventArgs { }
}

namespace Autodesk.Revit.DB.Events
{
    public partial class RevitAPIEventArgs : System.EventArgs { }
}

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        internal List<ElementId> SelectedIds = new List<ElementId>();
    }
}
