/*
 * Holds one named group of parts to be numbered: the Revit elements grouped by name, a prefix the
 * user can edit, and check and enable flags that a bound view can watch through PropertyChanged.
 * Newtonsoft writes and reads only Name, Prefix and IsChecked from JSON. The element groups and
 * the other flags are left out of saved data.
 */
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace elletor.core {
    public class NumerableParts : INotifyPropertyChanged {
        [JsonProperty("Name")] public string Name { get; set; }
        /// <summary>
        /// Must be assigned before Count is read, because Count enumerates it with no null check.
        /// </summary>
        [JsonIgnore] public List<Grouping<string, Element>> ElementsGroupedByName { get; set; }
        /// <summary>
        /// Label built by summing the Count of each group; groups of 3 and 5 elements give "Qnt.
        /// 8".
        /// </summary>
        [JsonIgnore] public string Count => $"Qnt. {ElementsGroupedByName.Sum(x => x.Count)}";

        [JsonIgnore] public bool ShouldNumberVertically { get; set; } = true;
        [JsonIgnore] public bool IsPlumbingFixture { get; set; } = false;

        // Prefix
        [JsonIgnore] private string _Prefix;
        [JsonProperty("Prefix")] public string Prefix {
            get => _Prefix;
            set {
                _Prefix = value;
                OnNotifyPropertyChanged();
            }
        }

        // IsChecked
        [JsonIgnore] private bool _IsChecked = false;
        [JsonProperty("IsChecked")] public bool IsChecked {
            get => _IsChecked;
            set {
                _IsChecked = value;
                OnNotifyPropertyChanged();
            }
        }

        // IsEnabled
        [JsonIgnore] private bool _IsEnabled = true;
        [JsonIgnore] public bool IsEnabled {
            get => _IsEnabled;
            set {
                _IsEnabled = value;
                OnNotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnNotifyPropertyChanged([CallerMemberName]string memberName = "") {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }
    }

}
