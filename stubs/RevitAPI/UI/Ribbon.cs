// Stand-in for Revit's API (UIControlledApplication and the ribbon): tabs, panels and buttons are
// kept in the session as built, so a test can read them back (GetRibbonPanels, GetItems). Images
// are kept in object fields: Mono has no WPF, and a class with a WPF-typed field would not load.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.UI
{
    public class UIControlledApplication
    {
        /// <summary>The application an add-in's OnStartup receives (a stand-in constructor).</summary>
        public UIControlledApplication(ControlledApplication controlledApplication) { ControlledApplication = controlledApplication; }

        public ControlledApplication ControlledApplication { get; }
        private Autodesk.Revit.ApplicationServices.Application Session => ControlledApplication.Application;

        public event EventHandler<Autodesk.Revit.UI.Events.ApplicationClosingEventArgs> ApplicationClosing;

        /// <summary>Raises ApplicationClosing, as Revit does when it exits (a stand-in member).</summary>
        public void RaiseApplicationClosing() => ApplicationClosing?.Invoke(this, new Autodesk.Revit.UI.Events.ApplicationClosingEventArgs());

        public void CreateRibbonTab(string tabName)
        {
            if (string.IsNullOrEmpty(tabName)) throw new ArgumentException("The tab name is empty.", nameof(tabName));
            if (Session.RibbonTabs.ContainsKey(tabName)) throw new ArgumentException($"A tab with the name '{tabName}' already exists.", nameof(tabName));
            Session.RibbonTabs[tabName] = new List<RibbonPanel>();
        }

        public RibbonPanel CreateRibbonPanel(string panelName) => CreateRibbonPanel("Add-Ins", panelName);

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var panels = Panels(tabName);
            if (panels.Any(p => p.Name == panelName)) throw new ArgumentException($"A panel '{panelName}' already exists in the tab '{tabName}'.", nameof(panelName));
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels() => GetRibbonPanels("Add-Ins");
        public List<RibbonPanel> GetRibbonPanels(string tabName) => Panels(tabName).ToList();

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider) =>
            DockablePane.Register(Session, id, title, provider);

        private List<RibbonPanel> Panels(string tabName) =>
            Session.RibbonTabs.TryGetValue(tabName ?? "", out var panels) ? panels : throw new ArgumentException($"There is no tab '{tabName}'.", nameof(tabName));
    }

    public enum ContextualHelpType { None, ContextId, ChmFile, Url }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath) { HelpType = helpType; HelpPath = helpPath; }
        public ContextualHelpType HelpType { get; set; }
        public string HelpPath { get; set; }
    }

    public abstract class RibbonItemData
    {
        private ContextualHelp help;
        protected RibbonItemData(string name) { Name = name; }
        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        internal object toolTipImage;
        public ImageSource ToolTipImage { get => (ImageSource)toolTipImage; set => toolTipImage = value; }
        public void SetContextualHelp(ContextualHelp contextualHelp) => help = contextualHelp;
        public ContextualHelp GetContextualHelp() => help;
    }

    public abstract class ButtonData : RibbonItemData
    {
        internal object image, largeImage;
        protected ButtonData(string name, string text) : base(name) { Text = text; }
        public ImageSource Image { get => (ImageSource)image; set => image = value; }
        public ImageSource LargeImage { get => (ImageSource)largeImage; set => largeImage = value; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }
    }

    public class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text) : base(name, text) { }
    }

    public class RibbonItem
    {
        private ContextualHelp help;

        internal RibbonItem(RibbonItemData data)
        {
            Name = data.Name;
            ItemText = data.Text;
            ToolTip = data.ToolTip;
            LongDescription = data.LongDescription;
            toolTipImage = data.toolTipImage;
            help = data.GetContextualHelp();
        }

        public string Name { get; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        private object toolTipImage;
        public ImageSource ToolTipImage { get => (ImageSource)toolTipImage; set => toolTipImage = value; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public void SetContextualHelp(ContextualHelp contextualHelp) => help = contextualHelp;
        public ContextualHelp GetContextualHelp() => help;
    }

    public class RibbonButton : RibbonItem
    {
        private object image, largeImage;
        internal RibbonButton(ButtonData data) : base(data) { image = data.image; largeImage = data.largeImage; }
        public ImageSource Image { get => (ImageSource)image; set => image = value; }
        public ImageSource LargeImage { get => (ImageSource)largeImage; set => largeImage = value; }
    }

    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data) : base(data)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            AvailabilityClassName = data.AvailabilityClassName;
        }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }
    }

    public class PulldownButton : RibbonButton
    {
        private readonly List<PushButton> items = new List<PushButton>();
        internal PulldownButton(PulldownButtonData data) : base(data) { }

        public PushButton AddPushButton(PushButtonData buttonData)
        {
            if (items.Any(i => i.Name == buttonData.Name)) throw new ArgumentException($"An item named '{buttonData.Name}' already exists in '{Name}'.", nameof(buttonData));
            var button = new PushButton(buttonData);
            items.Add(button);
            return button;
        }

        public void AddSeparator() => SeparatorCount++;
        public IList<PushButton> GetItems() => items.ToList();
        /// <summary>How many separators were added (a stand-in member).</summary>
        public int SeparatorCount { get; private set; }
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();
        internal RibbonPanel(string name) { Name = name; Title = name; }

        public string Name { get; }
        public string Title { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            var item = Create(itemData);
            items.Add(item);
            return item;
        }

        /// <summary>
        /// In this stub a separator is only counted, so GetItems never shows where it falls among
        /// the items; in Revit, a separator is placed between the items added before and after it.
        /// </summary>
        public void AddSeparator() => SeparatorCount++;

        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2) => Stack(item1, item2);
        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2, RibbonItemData item3) => Stack(item1, item2, item3);

        public IList<RibbonItem> GetItems() => items.ToList();
        /// <summary>How many separators were added (a stand-in member).</summary>
        public int SeparatorCount { get; private set; }

        private IList<RibbonItem> Stack(params RibbonItemData[] data)
        {
            var created = data.Select(Create).ToList();
            if (created.Select(i => i.Name).Distinct().Count() != created.Count) throw new ArgumentException("Stacked items must have distinct names.");
            items.AddRange(created);
            return created;
        }

        private RibbonItem Create(RibbonItemData data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (items.Any(i => i.Name == data.Name)) throw new ArgumentException($"An item named '{data.Name}' already exists in the panel '{Name}'.");
            // Only push and pulldown button data can be added here or stacked; any other item
            // data, such as SplitButtonData or ComboBoxData, which Revit's panels accept, throws
            // ArgumentException in this stub.
            switch (data)
            {
                case PushButtonData push: return new PushButton(push);
                case PulldownButtonData pulldown: return new PulldownButton(pulldown);
                default: throw new ArgumentException($"The stand-in cannot add a {data.GetType().Name}.");
            }
        }
    }
}
