using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Color = System.Windows.Media.Color;

using Autodesk.Revit.DB;

#if (REVIT2018 || REVIT2019 || REVIT2020 || REVIT2021)
using System.Windows.Controls;
#endif
namespace elletor.core
{
    public class MemorialDataContext : INotifyPropertyChanged
    {
        private ObservableCollection<SanitaryUnitMemorial> _SanitaryUnitMemorial;
        public List<Element> SanitaryUnits { get; set; }


        public ObservableCollection<SanitaryUnitMemorial> Source { get; set; }
        public int _listSize { get; set; } = 30;
        public int listSize
        {
            get { return _listSize; }
            set
            {
                _listSize = value;
                OnNotifyPropertyChanged();
            }
        }
     

        public ObservableCollection<SanitaryUnitMemorial> SanitaryUnitMemorial
        {
            get { return _SanitaryUnitMemorial; }
            set
            {
                _SanitaryUnitMemorial = value;
                OnNotifyPropertyChanged();
            }
        }
        public ObservableCollection<string> WaterDistributionData { get; set; }
        public bool IsPerPoint { get; set; } = false;
        public MemorialDataContext(List<SanitaryUnitMemorial> source, List<string> waterDistributionData, List<Element> sanitaryUnits)
        {
            SanitaryUnits = sanitaryUnits;
            Source = new ObservableCollection<SanitaryUnitMemorial>(source.OrderBy(x => x.AvailablePressure).ThenBy(x=> x.Level).ThenBy(x=> x.Ambient));
            this.SanitaryUnitMemorial = new ObservableCollection<SanitaryUnitMemorial>(Source.Take(listSize));
            if (waterDistributionData != null)
                WaterDistributionData = new ObservableCollection<string>(waterDistributionData);
            OnNotifyPropertyChanged();
        }
        public async void Recalculate(RevitTask recalculateTask)
        {
            MemorialDataContext memorial = await recalculateTask.Run(app =>
            CalculatePressure.GetMemorial(app.ActiveUIDocument, SanitaryUnits));

            if (memorial != null)
            {
                Source = memorial.Source;
                this.SanitaryUnitMemorial = new ObservableCollection<SanitaryUnitMemorial>(Source.Take(listSize));

                if (memorial.WaterDistributionData != null)
                    WaterDistributionData = new ObservableCollection<string>(memorial.WaterDistributionData);
                OnNotifyPropertyChanged(nameof(Source));
                OnNotifyPropertyChanged(nameof(WaterDistributionData));
            }

        }
        public void LoadMoreItems()
        {
            int i = 0;
            
            for (i = listSize; i < Source.Count && i < (listSize + 20); i++)
            {
                SanitaryUnitMemorial.Add(Source[i]);
            }
            listSize = i;
        }
        #region 'NotifyPropertyChanged'
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnNotifyPropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName] string memberName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }
        #endregion
    }


    public class SanitaryUnitMemorial : INotifyPropertyChanged
    {
        private List<Element> _pipes;
        public List<Element> _elementsUpstream;
        public Element _utPoint;
        public List<Section_Data> _sections;
        public string _Name;
        public bool _isAQ = false;
        public BitmapImage _Thumbnail;
        public string _Level;
        public string _Ambient;
        public double _AvailablePressure;

        public List<Element> pipes
        {
            get { return _pipes; }
            set
            {
                _pipes = value;
                OnNotifyPropertyChanged();
            }
        }
        public List<Element> elementsUpstream
        {
            get { return _elementsUpstream; }
            set
            {
                _elementsUpstream = value;
                OnNotifyPropertyChanged();
            }
        }
        public Element utPoint
        {
            get { return _utPoint; }
            set
            {
                _utPoint = value;
                OnNotifyPropertyChanged();
            }
        }
        public List<Section_Data> sections
        {
            get { return _sections; }
            set
            {
                _sections = value;
                OnNotifyPropertyChanged();
            }
        }
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                OnNotifyPropertyChanged();
            }
        }
        public bool isAQ
        {
            get { return _isAQ; }
            set
            {
                _isAQ = value;
                OnNotifyPropertyChanged();
            }
        }
        public BitmapImage Thumbnail
        {
            get { return _Thumbnail; }
            set
            {
                _Thumbnail = value;
                OnNotifyPropertyChanged();
            }
        }
        public string Level
        {
            get { return _Level; }
            set
            {
                _Level = value;
                OnNotifyPropertyChanged();
            }
        }
        public string Ambient
        {
            get { return _Ambient; }
            set
            {
                _Ambient = value;
                OnNotifyPropertyChanged();
            }
        }
        public double AvailablePressure
        {
            get { return _AvailablePressure; }
            set
            {
                _AvailablePressure = value;
                OnNotifyPropertyChanged();
            }
        }
        public Brush PressureColor
        {
            get
            {
                if(AvailablePressure > 40 || AvailablePressure < 0)
                    return new SolidColorBrush(Color.FromRgb(245,100,84));// #f56454
                else if (AvailablePressure < 1)
                    return new SolidColorBrush(Color.FromRgb(128, 190, 140));// #80be8c
                return new SolidColorBrush(Color.FromRgb(75,170,110));// #4BAA6E
            }
        }
        #region 'NotifyPropertyChanged'
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnNotifyPropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName] string memberName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }
        #endregion
    }
    public class Section_Data : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public List<Element> Elements { get; set; }
        public double Peso { get; set; }
        public double Q { get; set; }
        public double Qlmin { get => Q * 60; }
        public double DN { get; set; }
        public double DI { get; set; }
        public double V { get; set; }
        public double LReal { get; set; }
        public double LEq { get; set; }
        public double Ltotal { get => LEq + LReal; }
        public double PCd { get; set; }
        public double PCl { get; set; }
        public double PCt { get => PCl + PCd; }
        public double PCun { get => PCt / Ltotal; }
        public double Hinicial { get; set; }
        public double Hfinal { get; set; }
        public double DH { get => Hinicial - Hfinal; }
        public double Pmontante { get; set; }
        public double Pjusante { get; set; }


        #region 'NotifyPropertyChanged'
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnNotifyPropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName] string memberName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }
        #endregion
    }
}
