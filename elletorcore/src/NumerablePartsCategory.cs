/*
 * Holds the JSON-saved settings for one Revit category's part numbering: its name, parameter name,
 * per-system parts and on/off switch. ParamName and NumberingIsEnabled raise PropertyChanged so
 * bound views update; Doc and Category are not serialized.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using elletor.core;
using Newtonsoft.Json;

namespace elletor.core
{
    public class NumerablePartsCategory : INotifyPropertyChanged
    {
        [JsonIgnore]
        private string _paramName;

        /// <summary>
        /// Not written to JSON, so it must be set again after loading.
        /// </summary>
        [JsonIgnore]
        public Document Doc { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("paramName")]
        public string ParamName
        {
            get => _paramName;
            set
            {
                _paramName = value;
                // Only this setter and NumberingIsEnabled's notify; changes to Name or Category
                // raise nothing.
                OnNotifyPropertyChanged("ParamName");
            }
        }

        [JsonIgnore]
        public BuiltInCategory Category { get; set; }

        public List<NumerableParts> NumerablePartsPerSystem { get; set; }

        [JsonIgnore]
        private bool _NumberingIsEnabled = true;
        public bool NumberingIsEnabled
        {
            get
            {
                return this._NumberingIsEnabled;
            }
            set
            {
                this._NumberingIsEnabled = value;
                this.OnNotifyPropertyChanged("NumberingIsEnabled");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnNotifyPropertyChanged([CallerMemberName] string memberName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }

        public NumerableParts GeneralPrefix { get; set; } = new NumerableParts { Name = "Todos", IsChecked = false };
    }
}
