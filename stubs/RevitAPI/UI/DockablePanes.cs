// Stand-in for Revit's API (dockable panes): a pane registered with its provider is kept in the
// session; Show and Hide only flip whether it is shown. The pane's WPF element is kept in an object
// field: Mono has no WPF, and a class with a WPF-typed field would not load.
using System;
using System.Windows;

namespace Autodesk.Revit.UI
{
    public enum DockPosition { Top, Left, Right, Bottom, Floating, Tabbed }

    public class DockablePaneId : IEquatable<DockablePaneId>
    {
        public DockablePaneId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
        public bool Equals(DockablePaneId other) => other is not null && other.Guid == Guid;
        public override bool Equals(object obj) => Equals(obj as DockablePaneId);
        public override int GetHashCode() => Guid.GetHashCode();
    }

    public class DockablePaneState
    {
        public DockablePaneState() { }
        public DockPosition DockPosition { get; set; } = DockPosition.Floating;
        public DockablePaneId TabBehind { get; set; }
    }

    public class DockablePaneProviderData
    {
        private object frameworkElement;
        public FrameworkElement FrameworkElement { get => (FrameworkElement)frameworkElement; set => frameworkElement = value; }
        public DockablePaneState InitialState { get; set; }
        public bool VisibleByDefault { get; set; } = true;
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class DockablePane
    {
        private bool shown;
        private readonly string title;

        private DockablePane(DockablePaneId id, string title, DockablePaneProviderData data)
        {
            Id = id;
            this.title = title;
            ProviderData = data;
            shown = data.VisibleByDefault;
        }

        public DockablePaneId Id { get; }
        public void Show() => shown = true;
        public void Hide() => shown = false;
        public bool IsShown() => shown;
        public string GetTitle() => title;
        /// <summary>What the provider set up at registration (a stand-in member).</summary>
        public DockablePaneProviderData ProviderData { get; }

        /// <summary>Whether the id is registered in the session of UIApplication.Current.</summary>
        public static bool PaneIsRegistered(DockablePaneId id) =>
            id != null && UIApplication.Current?.Application?.DockablePanes.ContainsKey(id.Guid) == true;

        /// <summary>As in Revit, the provider sets the pane up at registration.</summary>
        internal static void Register(Autodesk.Revit.ApplicationServices.Application session, DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));
            if (provider == null) throw new ArgumentNullException(nameof(provider));
            if (session.DockablePanes.ContainsKey(id.Guid)) throw new ArgumentException($"A dockable pane with the id {id.Guid} is already registered.", nameof(id));
            var data = new DockablePaneProviderData();
            provider.SetupDockablePane(data);
            session.DockablePanes[id.Guid] = new DockablePane(id, title, data);
        }

        internal static DockablePane Get(Autodesk.Revit.ApplicationServices.Application session, DockablePaneId id) =>
            id != null && session.DockablePanes.TryGetValue(id.Guid, out var pane) ? pane
                : throw new InvalidOperationException($"No dockable pane with the id {id?.Guid} is registered.");
    }
}
