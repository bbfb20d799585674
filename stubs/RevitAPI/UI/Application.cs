// Stand-in for Revit's API (Application, ControlledApplication, document events): the session's
// version, its open documents and active document, and the document events, which tests raise.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        private readonly List<Document> documents = new List<Document>();
        private Document activeDocument;
        // Session-wide UI state, shared by UIApplication and UIControlledApplication.
        internal readonly Dictionary<string, List<Autodesk.Revit.UI.RibbonPanel>> RibbonTabs =
            new Dictionary<string, List<Autodesk.Revit.UI.RibbonPanel>> { ["Add-Ins"] = new List<Autodesk.Revit.UI.RibbonPanel>() };
        internal readonly Dictionary<Guid, Autodesk.Revit.UI.DockablePane> DockablePanes = new Dictionary<Guid, Autodesk.Revit.UI.DockablePane>();

        public Application() { }

        // Settable in the stand-in, so a test can play another release.
        public string VersionNumber { get; set; } = "2022";
        public string VersionName { get; set; } = "Autodesk Revit 2022";
        public string VersionBuild { get; set; } = "20220112_1230(x64)";

        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentSavedEventArgs> DocumentSaved;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        // ---- members of the stand-in that tests use ----

        /// <summary>The documents open in the session, in opening order.</summary>
        public IReadOnlyList<Document> OpenDocuments => documents;

        /// <summary>The document the user works in (UIApplication.ActiveUIDocument is over it); setting it opens it.</summary>
        public Document ActiveDocument
        {
            get => activeDocument;
            set { if (value != null) Register(value); activeDocument = value; }
        }

        /// <summary>Adds a document to the session and makes it active, without raising an event.</summary>
        public Document OpenDocument(Document document)
        {
            ActiveDocument = document;
            return document;
        }

        /// <summary>Opens the document (active) and raises DocumentCreated, as File > New does.</summary>
        public void RaiseDocumentCreated(Document document)
        {
            OpenDocument(document);
            DocumentCreated?.Invoke(this, new DocumentCreatedEventArgs(document));
        }

        /// <summary>Opens the document (active) and raises DocumentOpened, as File > Open does.</summary>
        public void RaiseDocumentOpened(Document document)
        {
            OpenDocument(document);
            DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));
        }

        public void RaiseDocumentSaved(Document document) => DocumentSaved?.Invoke(this, new DocumentSavedEventArgs(document));

        public void RaiseDocumentClosing(Document document) => DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(document));

        /// <summary>Raises DocumentClosing, then removes the document; the last one opened becomes active.</summary>
        public void CloseDocument(Document document)
        {
            RaiseDocumentClosing(document);
            documents.Remove(document);
            if (activeDocument == document) activeDocument = documents.Count > 0 ? documents[documents.Count - 1] : null;
        }

        private void Register(Document document)
        {
            if (!documents.Contains(document)) documents.Add(document);
            document.Application = this;
        }
    }

    /// <summary>The application as an add-in sees it at startup; it forwards to the Application.</summary>
    public class ControlledApplication
    {
        public ControlledApplication(Application application) { Application = application; }

        /// <summary>The wrapped Application (a stand-in member).</summary>
        public Application Application { get; }
        public string VersionNumber => Application.VersionNumber;
        public string VersionName => Application.VersionName;
        public string VersionBuild => Application.VersionBuild;

        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated { add => Application.DocumentCreated += value; remove => Application.DocumentCreated -= value; }
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened { add => Application.DocumentOpened += value; remove => Application.DocumentOpened -= value; }
        public event EventHandler<DocumentSavedEventArgs> DocumentSaved { add => Application.DocumentSaved += value; remove => Application.DocumentSaved -= value; }
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing { add => Application.DocumentClosing += value; remove => Application.DocumentClosing -= value; }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentCreatedEventArgs : EventArgs
    {
        public DocumentCreatedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentOpenedEventArgs : EventArgs
    {
        public DocumentOpenedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentSavedEventArgs : EventArgs
    {
        public DocumentSavedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentClosingEventArgs : EventArgs
    {
        public DocumentClosingEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }
}
