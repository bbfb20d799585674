// Stand-in for Revit's API (UIApplication, UIDocument, UIView, ExternalCommandData): the user
// interface over the session. There is one UIDocument per document, so what a test queues on its
// Selection is what the add-in sees; what the add-in shows, opens or places is recorded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public class UIApplication
    {
        /// <summary>Builds a UIApplication over the session; it becomes the Current one.</summary>
        public UIApplication(Autodesk.Revit.ApplicationServices.Application application)
        {
            Application = application;
            Current = this;
        }

        private UIApplication(Autodesk.Revit.ApplicationServices.Application application, bool quiet) { Application = application; }

        /// <summary>The UIApplication external events run with: the last one constructed (a stand-in member, settable by tests).</summary>
        public static UIApplication Current { get; set; }

        internal static UIApplication For(Autodesk.Revit.ApplicationServices.Application application) =>
            Current != null && Current.Application == application ? Current : new UIApplication(application, true);

        public Autodesk.Revit.ApplicationServices.Application Application { get; }

        /// <summary>The UIDocument over the active document (the same object for the same document), or null.</summary>
        public UIDocument ActiveUIDocument
        {
            get
            {
                var document = Application?.ActiveDocument;
                if (document == null) return null;
                var uiDocument = UIDocument.Of(document);
                uiDocument.application ??= this;
                return uiDocument;
            }
        }

        public IntPtr MainWindowHandle => IntPtr.Zero;

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider) =>
            DockablePane.Register(Application, id, title, provider);

        public DockablePane GetDockablePane(DockablePaneId id) => DockablePane.Get(Application, id);
    }

    public class UIDocument
    {
        private static readonly ConditionalWeakTable<Document, UIDocument> uiDocuments = new ConditionalWeakTable<Document, UIDocument>();
        internal UIApplication application;
        private readonly List<ICollection<ElementId>> shownElements;
        private readonly List<FamilySymbol> placementPrompts;
        private readonly List<UIView> openViews;

        /// <summary>
        /// A UIDocument over the document. Every UIDocument of one document shares its selection and
        /// records; a document without an Application is opened in a new one.
        /// </summary>
        public UIDocument(Document document)
        {
            Document = document;
            if (document.Application == null) new Autodesk.Revit.ApplicationServices.Application().OpenDocument(document);
            var first = uiDocuments.GetValue(document, _ => this);
            Selection = first == this ? new Autodesk.Revit.UI.Selection.Selection(document) : first.Selection;
            shownElements = first == this ? new List<ICollection<ElementId>>() : first.shownElements;
            placementPrompts = first == this ? new List<FamilySymbol>() : first.placementPrompts;
            openViews = first == this ? new List<UIView>() : first.openViews;
        }

        internal static UIDocument Of(Document document) => uiDocuments.TryGetValue(document, out var u) ? u : new UIDocument(document);

        public Document Document { get; }
        public UIApplication Application => application ??= UIApplication.For(Document.Application);
        public Autodesk.Revit.UI.Selection.Selection Selection { get; }

        /// <summary>Forwards to Document.ActiveView; a view made active is open.</summary>
        public View ActiveView
        {
            get => Document.ActiveView;
            set { Open(value); Document.ActiveView = value; }
        }

        public void ShowElements(ICollection<ElementId> elementIds)
        {
            if (elementIds == null || elementIds.Count == 0) throw new ArgumentException("The collection of elements to show is empty.", nameof(elementIds));
            shownElements.Add(elementIds.ToList());
        }

        public void ShowElements(ElementSet elements) =>
            ShowElements(elements?.Cast<Element>().Select(e => e.Id).ToList());

        public void ShowElements(ElementId elementId) => ShowElements(new List<ElementId> { elementId });

        /// <summary>The views open in windows: the active view and those made active, until closed.</summary>
        public IList<UIView> GetOpenUIViews()
        {
            Open(Document.ActiveView);
            return openViews.ToList();
        }

        /// <summary>Makes the view active. Revit does it once the API call ends; the stand-in at once.</summary>
        public void RequestViewChange(View view)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            ActiveView = view;
        }

        /// <summary>
        /// Records the symbol, then ends as Revit's placement does when the user presses Esc: with
        /// OperationCanceledException ("The user aborted the pick operation.").
        /// </summary>
        public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol)
        {
            if (familySymbol == null) throw new ArgumentNullException(nameof(familySymbol));
            if (Document.IsModifiable) throw new InvalidOperationException("The document is modifiable: placement cannot start inside a transaction.");
            placementPrompts.Add(familySymbol);
            throw new Autodesk.Revit.Exceptions.OperationCanceledException();
        }

        // ---- members of the stand-in that tests read ----

        /// <summary>The ids passed to each ShowElements call, in order.</summary>
        public IReadOnlyList<ICollection<ElementId>> ShownElements => shownElements;
        /// <summary>The symbols passed to PromptForFamilyInstancePlacement, in order.</summary>
        public IReadOnlyList<FamilySymbol> PlacementPrompts => placementPrompts;

        private void Open(View view)
        {
            if (view != null && !openViews.Any(v => v.ViewId == view.Id)) openViews.Add(new UIView(this, view.Id));
        }

        internal bool Close(UIView view)
        {
            if (openViews.Count <= 1 || !openViews.Remove(view)) return false;
            if (Document.ActiveView?.Id == view.ViewId)
                Document.ActiveView = Document.GetElement(openViews[openViews.Count - 1].ViewId) as View;
            return true;
        }
    }

    /// <summary>A view's window.</summary>
    public class UIView
    {
        private readonly UIDocument owner;
        internal UIView(UIDocument owner, ElementId viewId) { this.owner = owner; ViewId = viewId; }
        public ElementId ViewId { get; }
        /// <summary>Closes the window; the last open view cannot be closed (returns false).</summary>
        public bool Close() => owner.Close(this);
    }

    public class ExternalCommandData
    {
        /// <summary>Command data as Revit passes it to IExternalCommand.Execute (a stand-in constructor).</summary>
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }
}
