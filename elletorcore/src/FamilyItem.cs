using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Newtonsoft.Json;

namespace elletor.core
{
    /// <summary>
    /// A family as GET "families" sends it; FileName is the name its file is saved and loaded under.
    /// </summary>
    public class FamilyItem : INotifyPropertyChanged
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("isPremium")]
        public bool Premium { get; set; }

        /// <summary>
        /// Starts as an empty list, so a response without "tags" still gives a usable list.
        /// </summary>
        [JsonProperty("tags")]
        public List<FamilyTag> Tags { get; set; } = new List<FamilyTag>();

        [JsonProperty("manufacturer")]
        public ManufacturerItem Manufacturer { get; set; }

        [JsonProperty("downloadLinks")]
        public List<DownloadLink> downloadLinks { get; set; }

        /// <summary>
        /// Not read from JSON. Premium holds the server flag; this holds only its visibility on the
        /// card.
        /// </summary>
        [JsonIgnore]
        public Visibility isPremium { get; set; }

        /// <summary>
        /// Set on the client, not sent by the server.
        /// </summary>
        [JsonIgnore]
        public bool CanUserDownload { get; set; }

        [JsonIgnore]
        private bool isFavoritep;

        [JsonIgnore]
        public bool isFavorite
        {
            get { return isFavoritep; }
            // Notifies only on a real change, so bound views do not refresh for the same value.
            set { if (isFavoritep != value) { isFavoritep = value; OnNotifyPropertyChanged(); } }
        }

        [JsonIgnore]
        private Visibility isDownloadedp = Visibility.Collapsed;

        /// <summary>
        /// Shown on the card once the family has been imported.
        /// </summary>
        [JsonIgnore]
        public Visibility isDownloaded
        {
            get { return isDownloadedp; }
            set { if (isDownloadedp != value) { isDownloadedp = value; OnNotifyPropertyChanged(); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, for example "isFavorite".
        /// </summary>
        protected void OnNotifyPropertyChanged([CallerMemberName] string memberName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
        }
    }
}
