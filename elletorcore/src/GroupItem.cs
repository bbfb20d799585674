using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Newtonsoft.Json;

namespace elletor.core
{
    /// <summary>
    /// A model group as GET "groups" sends it. Declared in elletor.core so that it wins over WPF's
    /// GroupItem in the files that import System.Windows.Controls.
    /// </summary>
    public class GroupItem : INotifyPropertyChanged
    {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("isPremium")]
        public bool Premium { get; set; }

        /// <summary>
        /// Empty lists by default, so a response without these keys leaves lists rather than null.
        /// </summary>
        [JsonProperty("manufacturers")]
        public List<ManufacturerItem> Manufacturers { get; set; } = new List<ManufacturerItem>();

        [JsonProperty("tags")]
        public List<FamilyTag> Tags { get; set; } = new List<FamilyTag>();

        [JsonProperty("keywords")]
        public List<string> Keywords { get; set; } = new List<string>();

        [JsonProperty("downloadLinks")]
        public List<DownloadLink> downloadLinks { get; set; }

        /// <summary>
        /// Not read from JSON. It is the card's visibility, separate from the Premium flag.
        /// </summary>
        [JsonIgnore]
        public Visibility isPremium { get; set; }

        /// <summary>
        /// Not read from JSON; it is filled on the client.
        /// </summary>
        [JsonIgnore]
        public string ManufacturersConcat { get; set; }

        [JsonIgnore]
        public bool CanUserDownload { get; set; }

        [JsonIgnore]
        private bool isCheckedp;

        [JsonIgnore]
        public bool isChecked
        {
            get { return isCheckedp; }
            // Notifies only on a real change.
            set { if (isCheckedp != value) { isCheckedp = value; OnNotifyPropertyChanged(); } }
        }

        [JsonIgnore]
        private int currentImgIndexp;

        /// <summary>
        /// The slide the group's card shows (0 to 3).
        /// </summary>
        [JsonIgnore]
        public int currentImgIndex
        {
            get { return currentImgIndexp; }
            // The setter does not keep the value within 0 to 3; callers must.
            set { if (currentImgIndexp != value) { currentImgIndexp = value; OnNotifyPropertyChanged(); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnNotifyPropertyChanged([CallerMemberName] string memberName = "")
        {
            // CallerMemberName supplies the property name, for example "isChecked".
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }
    }
}
