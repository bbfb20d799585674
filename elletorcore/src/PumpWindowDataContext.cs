/*
 * Serves as the window's binding source, exposing the pump and pressurizer lists and the system
 * input objects. The two list properties read and write static backing properties, so every
 * instance shares one PumpItemList and one PressurizerItemList. The first instance creates them,
 * which starts the pump catalogue load, and later instances reuse them. Setting a list through one
 * instance changes it for all, but only that instance raises PropertyChanged. Pressurizer and
 * hydrant inputs are new per instance, while the two pump system inputs stay null until assigned.
 */
using GalaSoft.MvvmLight;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace elletor.core
{
    public class PumpWindowDataContext : INotifyPropertyChanged
    {
        public static PumpItemList _pumpItemList { get; set; }
        public PumpItemList pumpItemList
        {
            get { return _pumpItemList; }
            set { _pumpItemList = value; OnNotifyPropertyChanged("pumpItemList"); }
        }
        public static PressurizerItemList _pressurizerItemList { get; set; }
        public PressurizerItemList pressurizerItemList
        {
            get { return _pressurizerItemList; }
            set { _pressurizerItemList = value; OnNotifyPropertyChanged("pressurizerItemList"); }
        }
        /// <summary>
        /// Public fields behind the properties below; writing them directly skips the change
        /// notification.
        /// </summary>
        public PumpSystemInfo pumpSystemInfop;
        public PumpSystemInfo pumpSystemInfo
        {
            get { return pumpSystemInfop; }
            set { pumpSystemInfop = value; OnNotifyPropertyChanged("pumpSystemInfo"); }
        }
        public PumpSystemInfo pumpSystemInfoPiscp;
        public PumpSystemInfo pumpSystemInfoPisc
        {
            get { return pumpSystemInfoPiscp; }
            set { pumpSystemInfoPiscp = value; OnNotifyPropertyChanged("pumpSystemInfoPisc"); }
        }
        public PressurizerSystemInfo pressurizerSystemInfop;
        public PressurizerSystemInfo pressurizerSystemInfo
        {
            get { return pressurizerSystemInfop; }
            set { pressurizerSystemInfop = value; OnNotifyPropertyChanged("pressurizerSystemInfo"); }
        }
        private HydrantSystemInfo _hydrantSystemInfo { get; set; }
        public HydrantSystemInfo hydrantSystemInfo
        {
            get { return _hydrantSystemInfo; }
            set { _hydrantSystemInfo = value; OnNotifyPropertyChanged("hydrantSystemInfo"); }
        }
        public PumpWindowDataContext()
        {
            // The null check confines creating PumpItemList, and so its catalogue fetch, to the
            // first instance.
            if(_pumpItemList == null) _pumpItemList = new PumpItemList();
            pumpItemList = _pumpItemList;
            if(_pressurizerItemList == null) _pressurizerItemList = new PressurizerItemList();
            pressurizerItemList = _pressurizerItemList;
            pressurizerSystemInfo = new PressurizerSystemInfo();
            hydrantSystemInfo = new HydrantSystemInfo();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnNotifyPropertyChanged([CallerMemberName] string memberName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }
    }
}
