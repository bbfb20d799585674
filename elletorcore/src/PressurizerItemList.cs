using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using elletor.core.wpf.viewmodels;

namespace elletor.core
{
    /// <summary>
    /// The pressurizer catalogue and the pressurizers that serve a system: those whose curve reaches
    /// the design flow with at least the required pressure, the smallest head first.
    /// </summary>
    public class PressurizerItemList : INotifyPropertyChanged
    {
        public List<PressurizerItem> Source { get; set; } = new List<PressurizerItem>();
        public ObservableCollection<PressurizerItem> FilteredItems { get; set; } = new ObservableCollection<PressurizerItem>();

        public PressurizerItemList()
        {
            LoadPressurizers();
        }

        /// <summary>
        /// A failed fetch is shown and leaves the list empty.
        /// </summary>
        public async Task LoadPressurizers()
        {
            try
            {
                Source = await Api.Fetch<List<PressurizerItem>>("pressurizers");
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            FilteredItems = new ObservableCollection<PressurizerItem>(Source);
            OnNotifyPropertyChanged(nameof(FilteredItems));
        }

        /// <summary>
        /// Keeps the pressurizers whose maximum flow reaches the design flow and whose head there is
        /// at least the required pressure, ranks them by that head and posts the first five.
        /// </summary>
        public void FilterItems(PressurizerSystemInfo systemInfo)
        {
            var items = Source
                .Where(x => x.maxFlow >= systemInfo.FlowRateD && x.HeadAt(systemInfo.FlowRateD) >= systemInfo.PressureD)
                .OrderBy(x => x.HeadAt(systemInfo.FlowRateD))
                .ToList();
            items.ForEach(x => x.FlowRateD = systemInfo.FlowRateD);
            FilteredItems = new ObservableCollection<PressurizerItem>(items);
            OnNotifyPropertyChanged(nameof(FilteredItems));

            PumpResult.PostPressurizerResult(new PressurizerSearchResult
            {
                ProjectId = ProjectInfo.ProjectId,
                Flow = systemInfo.FlowRateD,
                RequiredPressure = systemInfo.PressureD,
                Items = items.Take(5).Select((x, index) => new PressurizerSearchResultItem { PressurizerId = x.ID, ResultsRank = index + 1 }).ToList()
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnNotifyPropertyChanged([CallerMemberName] string memberName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }
    }
}
