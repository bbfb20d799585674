/*
 * Loads the pump catalogue once and splits it into three sets by the "Água potável", "Incêndio"
 * and "Piscina" text in each pump's Application. Each set keeps a source list, a computed list, a
 * filtered list and a page-sized list for binding. The constructor starts LoadPumps, which fills
 * every set. The FilterItems methods compute work points from the user's system data, sort by
 * power, filter and trim to the page size. FilterByType and FilterByTypePisc narrow the page by
 * pump type and post the first five ranked pumps through PumpResult, LoadMore methods grow the
 * page by 20, and ResetList returns every set to its unfiltered first 15.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using static System.Net.Mime.MediaTypeNames;

namespace elletor.core
{
    /// <summary>
    /// Only the three page-sized lists notify when replaced; the other collections report item
    /// changes through ObservableCollection itself.
    /// </summary>
    public class PumpItemList : INotifyPropertyChanged
    {
        /// <summary>
        /// Search summaries kept between calls; each is null until its FilterItems method builds
        /// it.
        /// </summary>
        private PumpSearchResult pumpSearchResult;
        private PumpSearchResult pumpSearchResultHydrants;
        private PumpSearchResult pumpSearchResultPisc;
        public ObservableCollection<PumpItem> FilteredItems { get; set; } = new ObservableCollection<PumpItem>();
        public ObservableCollection<PumpItem> FilteredItemsHydrant { get; set; } = new ObservableCollection<PumpItem>();
        public ObservableCollection<PumpItem> FilteredItemsPisc { get; set; } = new ObservableCollection<PumpItem>();
        /// <summary>
        /// Page sizes start at 15, grow by 20 per LoadMore call (15, 35, 55 and so on) and go back
        /// to 15 in ResetList.
        /// </summary>
        public int listSize { get; set; } = 15;
        public int listSizeHydrant { get; set; } = 15;
        public int listSizePisc { get; set; } = 15;

        public PumpItemList()
        {
            // Both type lists must exist before LoadPumps runs, because Populate adds to them
            // while reading the catalogue.
            PumpTypes = new ObservableCollection<PumpType>();
            PumpTypesPisc = new ObservableCollection<PumpType>();
            // Not awaited, so the constructor returns while the fetch is running; Source and its
            // siblings stay null until it finishes, and the filter methods need them filled.
            LoadPumps();
        }
        public List<PumpItem> Source { get; set; }
        public List<PumpItem> SourceHydrants { get; set; }
        public List<PumpItem> SourcePisc { get; set; }

        /// <summary>
        /// Work-point results for the latest system inputs, replaced on each calculate call; pumps
        /// whose work point comes back null are dropped.
        /// </summary>
        public List<PumpItem> SourceCalculate { get; set; }
        public List<PumpItem> SourceCalculateHydrants { get; set; }
        public List<PumpItem> SourceCalculatePisc { get; set; }
        public ObservableCollection<PumpType> PumpTypes { get; set; }
        public ObservableCollection<PumpType> PumpTypesPisc { get; set; }
        /// <summary>
        /// The view binds to these slices; each is replaced with a new collection rather than
        /// edited, so the setter's notification is what refreshes the view.
        /// </summary>
        private ObservableCollection<PumpItem> _FilteredItemsLimited { get; set; }
        public ObservableCollection<PumpItem> FilteredItemsLimited { get { return _FilteredItemsLimited; } set { _FilteredItemsLimited = value; OnNotifyPropertyChanged("FilteredItemsLimited"); } }
        private ObservableCollection<PumpItem> _FilteredItemsLimitedHydrants { get; set; }
        public ObservableCollection<PumpItem> FilteredItemsLimitedHydrants { get { return _FilteredItemsLimitedHydrants; } set { _FilteredItemsLimitedHydrants = value; OnNotifyPropertyChanged("FilteredItemsLimitedHydrants"); } }
        private ObservableCollection<PumpItem> _FilteredItemsLimitedPisc { get; set; }
        public ObservableCollection<PumpItem> FilteredItemsLimitedPisc { get { return _FilteredItemsLimitedPisc; } set { _FilteredItemsLimitedPisc = value; OnNotifyPropertyChanged("FilteredItemsLimitedPisc"); } }

        public async Task LoadPumps()
        {
            // Empties the bound list while the fetch is awaited; it is cleared again once the data
            // arrives.
            FilteredItems.Clear();

            var src = await Populate();
            Source = src[0];
            SourceHydrants = src[1];
            SourcePisc = src[2];
            FilteredItems.Clear();
            Source.ForEach(item => FilteredItems.Add(item));
            // Pages start as the first listSize pumps in catalogue order; nothing is sorted until
            // a FilterItems call.
            FilteredItemsLimited = new ObservableCollection<PumpItem>(FilteredItems.Take(listSize));

            FilteredItemsHydrant.Clear();
            SourceHydrants.ForEach(item => FilteredItemsHydrant.Add(item));
            FilteredItemsLimitedHydrants = new ObservableCollection<PumpItem>(SourceHydrants.Take(listSizeHydrant));

            FilteredItemsPisc.Clear();
            SourcePisc.ForEach(item => FilteredItemsPisc.Add(item));
            FilteredItemsLimitedPisc = new ObservableCollection<PumpItem>(SourcePisc.Take(listSizePisc));
        }
        /// <summary>
        /// Returns three lists in a fixed order, general, hydrant and pool, which LoadPumps reads
        /// by index 0, 1 and 2.
        /// </summary>
        private async Task<List<List<PumpItem>>> Populate()
        {
            var items = new List<PumpItem>();
            var itemsPisc = new List<PumpItem>();
            var itemsHydrant = new List<PumpItem>();
            try
            {
                var pumps = await Api.Fetch<List<PumpData>>("pumps");
                foreach (var pump in pumps)
                {
                    // The three checks are independent, so a pump whose Application text contains
                    // several tags lands in several lists.
                    if (pump.Application.Contains("Incêndio")) itemsHydrant.Add(new PumpItem { Pump = pump });
                    if (pump.Application.Contains("Água potável"))
                    {
                        items.Add(new PumpItem { Pump = pump });
                        // The type is the text after the last comma of PumpType, e.g. "a,b,c"
                        // gives "c"; it is added only when no listed Type contains it, so a name
                        // that is part of an already listed name is skipped.
                        if (!PumpTypes.Any(x => x.Type.Contains(pump.PumpType.Split(',').Last()))) PumpTypes.Add(new PumpType { Type = pump.PumpType.Split(',').Last() });
                    }
                    if (pump.Application.Contains("Piscina"))
                    {
                        itemsPisc.Add(new PumpItem { Pump = pump });
                        if(!PumpTypesPisc.Any(x => x.Type.Contains(pump.PumpType.Split(',').Last()))) PumpTypesPisc.Add(new PumpType { Type = pump.PumpType.Split(',').Last() });
                    }
                }
                // "Todas" is appended last and only to PumpTypes, and FilterByType lets it match
                // every pump; it is not added if the fetch or the loop throws.
                PumpTypes.Add(new PumpType { Type = "Todas" });
            }
            catch (Exception e)
            {
                // On failure the message is shown and whatever was collected so far is still
                // returned, so the lists may be empty or partial.
                MessageBox.Show(e.Message);
            }

            return new List<List<PumpItem>>() { items, itemsHydrant, itemsPisc };
        }

        private void CalculatePumps(PumpSystemInfoPost pumpSystemInfo)
        {
            // Hg and Temperature come from the posted system info; the pipe coefficients are
            // passed through as given.
            var sysCoeficients = new SystemCoeficients { Hg = pumpSystemInfo.HG, Temperature = pumpSystemInfo.Temperature };

            SourceCalculate = Source
                .Select(pump => FluidMechanics.CalculateWorkPoint(pump.Pump, sysCoeficients, pumpSystemInfo.pipeCoeficients, 1E-12))
                .Where(workpoint => workpoint != null)
                .ToList();

            // CallerMemberName is overridden here with the method name, so listeners receive
            // "CalculatePumps" rather than a property name.
            OnNotifyPropertyChanged(nameof(CalculatePumps));
        }
        private void CalculatePumpsPisc(PumpSystemInfoPost pumpSystemInfo)
        {
            // Unlike CalculatePumps, Hg is fixed at 0 for pool pumps, although FilterItemsPisc
            // still stamps the posted HG onto each item.
            var sysCoeficients = new SystemCoeficients { Hg = 0, Temperature = pumpSystemInfo.Temperature };

            SourceCalculatePisc = SourcePisc
                .Select(pump => FluidMechanics.CalculateWorkPoint(pump.Pump, sysCoeficients, pumpSystemInfo.pipeCoeficients, 1E-12))
                .Where(workpoint => workpoint != null)
                .ToList();

            OnNotifyPropertyChanged(nameof(CalculatePumpsPisc));
        }
        public void CalculateHydrants(HydrantSystemInfo hydrantSysInfo, List<PumpSystemInfoCalculate> pumpSysInfo)
        {
            // Each hydrant pump is evaluated against both hydrant pipe setups, the required total
            // flow and HM.
            SourceCalculateHydrants = SourceHydrants
                .Select(pump => FluidMechanics.CalculateWorkPointHydrant(pump, pumpSysInfo, hydrantSysInfo.XH1H2, hydrantSysInfo.VazaoMinTotal, hydrantSysInfo.HM))
                .Where(workpoint => workpoint != null)
                .ToList();

            OnNotifyPropertyChanged(nameof(CalculateHydrants));
        }
        public void FilterItemsHydrant(HydrantSystemInfo hydrantSystemInfo)
        {
            // Index 0 describes the first hydrant and is the only entry carrying pMin; its HG also
            // becomes GeometricHeight in the posted result.
            var pumpsysInfo = new List<PumpSystemInfoCalculate>
                {
                    new PumpSystemInfoCalculate
                    {diameter = hydrantSystemInfo.FirstHydrant.DnI , lTotal = hydrantSystemInfo.FirstHydrant.LTotal, roughness = hydrantSystemInfo.FirstHydrant.E, pMin = hydrantSystemInfo.FirstHydrant.PressaoMinH, HG = hydrantSystemInfo.FirstHydrant.HG},
                    new PumpSystemInfoCalculate
                    {diameter = hydrantSystemInfo.SecondHydrant.DnI , lTotal = hydrantSystemInfo.SecondHydrant.LTotal, roughness = hydrantSystemInfo.SecondHydrant.E, HG = hydrantSystemInfo.SecondHydrant.HG}
                };

            CalculateHydrants(hydrantSystemInfo, pumpsysInfo);
            // Ascending by power, so the lowest-power pump comes first and later gets rank 1.
            SourceCalculateHydrants.Sort((x, y) => x.power.CompareTo(y.power));

            FilteredItemsHydrant.Clear();

            foreach (var item in SourceCalculateHydrants)
            {
                // XH1H2 is copied onto each item so it travels with the item into the page.
                item.HydrantXH1H2 = hydrantSystemInfo.XH1H2;
                FilteredItemsHydrant.Add(item);
            }
            FilteredItemsLimitedHydrants = new ObservableCollection<PumpItem>(FilteredItemsHydrant.Take(listSizeHydrant));
            
            // Unlike the other two sets, the hydrant result is built with its items and posted at
            // once, with Temperature fixed at 20.
            pumpSearchResultHydrants = new PumpSearchResult()
            {
                ProjectId = ProjectInfo.ProjectId,
                PumpType = "Incêndio",
                PumpApplication = "Incêndio",
                HeadHeight = hydrantSystemInfo.HM,
                GeometricHeight = pumpsysInfo.First().HG,
                Flow = hydrantSystemInfo.VazaoMinTotal,
                Temperature = 20,
                Items = FilteredItemsLimitedHydrants.Take(5).Select((x, index) => new PumpSearchResultItem { PumpId = x.Pump.ID, ResultsRank = index + 1 }).ToList()
            };
            PumpResult.PostPumpResult(pumpSearchResultHydrants);
        }

        public void FilterItems(PumpSystemInfoPost pumpSystemInfo, PumpSystemInfo pumpSystem)
        {
            CalculatePumps(pumpSystemInfo);
            // Ascending by power, so cheaper pumps lead the page and the ranking.
            SourceCalculate.Sort((x, y) => x.power.CompareTo(y.power));
            FilteredItems.Clear();
            // Keeps only pumps whose flow Q is strictly above FlowRateD: with 10 required, a pump
            // at exactly 10 is dropped. The user's inputs are stamped onto each kept item.
            foreach (var item in SourceCalculate)
                if(item.Q > pumpSystem.FlowRateD)
                {
                    item.NPSHInput = pumpSystem.NPSHD;
                    item.TemperatureInput = pumpSystem.TemperatureD;
                    item.Hg = pumpSystemInfo.HG;
                    item.roughness = pumpSystem.E;
                    item.diameter = pumpSystem.DnI;
                    item.lTotal = pumpSystem.LTotal;
                    FilteredItems.Add(item);
                }
                    
            FilteredItemsLimited = new ObservableCollection<PumpItem>(FilteredItems.Take(listSize));
            // Built without Items or PumpType; FilterByType fills both and posts it, so nothing is
            // posted when no type is checked.
            pumpSearchResult = new PumpSearchResult()
            {
                ProjectId = ProjectInfo.ProjectId,
                PumpApplication = "Água potável",
                HeadHeight = pumpSystem.HM,
                GeometricHeight = pumpSystem.HG_Rounded,
                Flow = pumpSystem.FlowRateD,
                Temperature = pumpSystem.TemperatureD,

            };
            // Reapplies the first checked type so an earlier type choice survives a new
            // calculation.
            if (PumpTypes.Any(x => x.isChecked)) FilterByType(PumpTypes.First(x => x.isChecked).Type);
            OnNotifyPropertyChanged(nameof(FilterItems));
        }
        public void FilterItemsPisc(PumpSystemInfoPost pumpSystemInfo, PumpSystemInfo pumpSystem)
        {
            CalculatePumpsPisc(pumpSystemInfo);
            SourceCalculatePisc.Sort((x, y) => x.power.CompareTo(y.power));
            FilteredItemsPisc.Clear();
            foreach (var item in SourceCalculatePisc)
                if(item.Q > pumpSystem.FlowRateD)
                {
                    item.NPSHInput = pumpSystem.NPSHD;
                    item.TemperatureInput = pumpSystem.TemperatureD;
                    item.Hg = pumpSystemInfo.HG;
                    item.roughness = pumpSystem.E;
                    item.diameter = pumpSystem.DnI;
                    item.lTotal = pumpSystem.LTotal;
                    FilteredItemsPisc.Add(item);
                }
            
            FilteredItemsLimitedPisc = new ObservableCollection<PumpItem>(FilteredItemsPisc.Take(listSizePisc));
            pumpSearchResultPisc = new PumpSearchResult()
            {
                ProjectId = ProjectInfo.ProjectId,
                PumpApplication = "Piscina",
                HeadHeight = pumpSystem.HM,
                GeometricHeight = pumpSystem.HG_Rounded,
                Flow = pumpSystem.FlowRateD,
                Temperature = pumpSystem.TemperatureD,
            };
            // Always checks and applies the first pool type; First throws if PumpTypesPisc is
            // empty.
            PumpTypesPisc.First().isChecked = true;
            FilterByTypePisc(PumpTypesPisc.First().Type);
            OnNotifyPropertyChanged(nameof(FilterItemsPisc));
        }

        public void LoadMoreItems()
        {
            // When a type is checked the larger page is rebuilt through the type filter, so the
            // filter is kept.
            listSize += 20;
            if (PumpTypes.Any(x => x.isChecked)) FilterByType(PumpTypes.First(x => x.isChecked).Type);
            else FilteredItemsLimited = new ObservableCollection<PumpItem>(FilteredItems.Take(listSize));
        }
        public void LoadMoreItemsPisc()
        {
            listSizePisc += 20;
            if (PumpTypesPisc.Any(x => x.isChecked)) FilterByTypePisc(PumpTypesPisc.First(x => x.isChecked).Type);
            else FilteredItemsLimitedPisc = new ObservableCollection<PumpItem>(FilteredItemsPisc.Take(listSizePisc));
        }
        public void LoadMoreItemsHydrant()
        {
            listSizeHydrant += 20;
            // Hydrant pages have no type filter, so they are simply re-sliced.
            FilteredItemsLimitedHydrants = new ObservableCollection<PumpItem>(FilteredItemsHydrant.Take(listSizeHydrant));
        }
        public void FilterByType(string type)
        {
            ObservableCollection<PumpItem> filteredlist = new ObservableCollection<PumpItem>();
            // Reads FilteredItems without changing it, so every type switch starts again from the
            // full sorted, flow-filtered set.
            foreach(var pump in FilteredItems)
                if (type == "Todas" || pump.Pump.PumpType.Contains(type)) filteredlist.Add(pump);
            FilteredItemsLimited = new ObservableCollection<PumpItem>(filteredlist.Take(listSize));

            // pumpSearchResult exists only after FilterItems, so filtering by type before any
            // calculation posts nothing.
            if (pumpSearchResult != null)
            {
                // The first five pumps of the page get ranks 1 to 5 in page order; a shorter page
                // yields fewer ranks.
                pumpSearchResult.Items = FilteredItemsLimited.Take(5).Select((x, index) => new PumpSearchResultItem { PumpId = x.Pump.ID, ResultsRank = index + 1 }).ToList();
                pumpSearchResult.PumpType = type;
                PumpResult.PostPumpResult(pumpSearchResult);
            }
        }
        public void FilterByTypePisc(string type)
        {
            ObservableCollection<PumpItem> filteredlist = new ObservableCollection<PumpItem>();
            foreach (var pump in FilteredItemsPisc)
                if (pump.Pump.PumpType.Contains(type)) filteredlist.Add(pump);
            FilteredItemsLimitedPisc = new ObservableCollection<PumpItem>(filteredlist.Take(listSizePisc));

            if (pumpSearchResultPisc != null)
            {
                pumpSearchResultPisc.Items = FilteredItemsLimitedPisc.Take(5).Select((x, index) => new PumpSearchResultItem { PumpId = x.Pump.ID, ResultsRank = index + 1 }).ToList();
                pumpSearchResultPisc.PumpType = type;
                PumpResult.PostPumpResult(pumpSearchResultPisc);
            }
        }
        /// <summary>
        /// Restores catalogue order and pages of 15 from the Source lists; search results and
        /// checked types are left as they are.
        /// </summary>
        public void ResetList()
        {
            FilteredItems.Clear();
            FilteredItemsPisc.Clear();
            FilteredItemsHydrant.Clear();
            listSize = 15;
            listSizePisc = 15;
            listSizeHydrant = 15;
            foreach (var item in Source) FilteredItems.Add(item);
            foreach (var item in SourcePisc) FilteredItemsPisc.Add(item);
            foreach (var item in SourceHydrants) FilteredItemsHydrant.Add(item);
            FilteredItemsLimited = new ObservableCollection<PumpItem>(FilteredItems.Take(listSize));
            FilteredItemsLimitedPisc = new ObservableCollection<PumpItem>(FilteredItemsPisc.Take(listSizePisc));
            FilteredItemsLimitedHydrants = new ObservableCollection<PumpItem>(FilteredItemsHydrant.Take(listSizeHydrant));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the caller's name when none is passed, which is why the
        /// calculate and filter methods raise events named after themselves.
        /// </summary>
        protected void OnNotifyPropertyChanged([CallerMemberName] string memberName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }
    }
}
