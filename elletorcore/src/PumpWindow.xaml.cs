using System.Threading.Tasks;
using System.Windows;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using elletor.core.wpf.viewmodels;

namespace elletor.core
{
    /// <summary>
    /// The pump window: drinking water, pool, hydrant and pressurizer tabs over a
    /// PumpWindowDataContext. It is modeless, so every model read and pick goes through RevitTask.
    /// </summary>
    public partial class PumpWindow : Window
    {
        private readonly UIDocument uidoc;
        private readonly PumpWindowDataContext dataContext;
        /// <summary>
        /// One RevitTask per window. Every lambda given to it runs in Revit's API context, which
        /// this modeless window cannot reach directly.
        /// </summary>
        private readonly RevitTask revitTask;
        /// <summary>
        /// Created once and handed to the hydrant check.
        /// </summary>
        private readonly SetParameterEvent setParameterEvent;

        public PumpWindow(UIDocument uidoc)
        {
            InitializeComponent();
            this.uidoc = uidoc;
            revitTask = new RevitTask();
            setParameterEvent = new SetParameterEvent();
            dataContext = new PumpWindowDataContext();
            DataContext = dataContext;
        }

        /// <summary>
        /// Picks the system's end and walks it upstream; null when the pick is cancelled or the
        /// system has an error, which GetSystemInfo has shown.
        /// </summary>
        private async Task<PumpSystemInfo> PickPumpSystem()
        {
            try
            {
                // The pick and the upstream walk run in the same call, both in API context.
                // Pressing Esc during the pick raises OperationCanceledException.
                return await revitTask.Run(app => GetPumpSystemInfoEvent.GetSystemInfo(uidoc.Document.GetElement(uidoc.Selection.PickObject(ObjectType.Element, "Selecione o ponto final do sistema")), uidoc));
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // Only cancellation is caught; other exceptions propagate to the calling handler.
                return null;
            }
        }

        private async void SelectPumpEnd(object sender, RoutedEventArgs e)
        {
            var info = await PickPumpSystem();
            // A null result keeps the system picked before.
            if (info != null) dataContext.pumpSystemInfo = info;
        }

        private async void SelectPoolEnd(object sender, RoutedEventArgs e)
        {
            var info = await PickPumpSystem();
            // The pool tab keeps its own system, apart from the drinking-water one.
            if (info != null) dataContext.pumpSystemInfoPisc = info;
        }

        private void CalculatePumps(object sender, RoutedEventArgs e)
        {
            var info = dataContext.pumpSystemInfo;
            // Does nothing until an end has been picked.
            if (info != null) dataContext.pumpItemList.FilterItems(GetPumpSystemInfoEvent.GetSystemInfoToPost(info), info);
        }

        private void CalculatePoolPumps(object sender, RoutedEventArgs e)
        {
            var info = dataContext.pumpSystemInfoPisc;
            if (info != null) dataContext.pumpItemList.FilterItemsPisc(GetPumpSystemInfoEvent.GetSystemInfoToPost(info), info);
        }

        private void FilterByType(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is cast to PumpType.
            dataContext.pumpItemList.FilterByType(((sender as FrameworkElement).DataContext as PumpType).Type);
        }

        private void FilterByTypePisc(object sender, RoutedEventArgs e)
        {
            dataContext.pumpItemList.FilterByTypePisc(((sender as FrameworkElement).DataContext as PumpType).Type);
        }

        private void LoadMoreItems(object sender, RoutedEventArgs e)
        {
            dataContext.pumpItemList.LoadMoreItems();
        }

        private void LoadMoreItemsPisc(object sender, RoutedEventArgs e)
        {
            dataContext.pumpItemList.LoadMoreItemsPisc();
        }

        private void LoadMoreItemsHydrant(object sender, RoutedEventArgs e)
        {
            dataContext.pumpItemList.LoadMoreItemsHydrant();
        }

        /// <summary>
        /// Marks the two least favourable hydrants H1 and H2 and lists the pumps that serve them.
        /// </summary>
        private async void CheckHydrants(object sender, RoutedEventArgs e)
        {
            // Null leaves the earlier hydrant result and list in place.
            var info = await GetHydrantSystemInfoEvent.CheckLeastFavorableHydrantAsync(uidoc, setParameterEvent, revitTask);
            if (info == null) return;
            dataContext.hydrantSystemInfo = info;
            dataContext.pumpItemList.FilterItemsHydrant(info);
        }

        private async void SelectPressurizerEnd(object sender, RoutedEventArgs e)
        {
            try
            {
                // Prompt and read run together in API context. A cancelled pick keeps the previous
                // pressurizerSystemInfo.
                dataContext.pressurizerSystemInfo = await revitTask.Run(app => GetPressurizerSystemInfoEvent.GetSystemInfo(GetPressurizerSystemInfoEvent.PromptForUserSelectionElement(uidoc)));
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
            }
        }

        private void CalculatePressurizers(object sender, RoutedEventArgs e)
        {
            // Unlike the pump tabs, this passes pressurizerSystemInfo even when no end has been
            // picked yet, when it is null.
            dataContext.pressurizerItemList.FilterItems(dataContext.pressurizerSystemInfo);
        }

        private void ShowPressurizerCurve(object sender, RoutedEventArgs e)
        {
            var item = (sender as FrameworkElement).DataContext as PressurizerItem;
            // Modal: the pump window waits until the curve window is closed.
            new GraphWindowPressurizer(item).ShowDialog();
        }
    }
}
