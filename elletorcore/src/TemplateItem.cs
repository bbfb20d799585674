/*
 * Maps a template catalog entry from JSON, including a nested manufacturer and a list of download
 * links. It adds properties that the application sets, not JSON: a premium-badge Visibility, a
 * download permission and a checked flag. Only the checked flag raises PropertyChanged, so only
 * selection changes reach bound views.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Windows;
using System.ComponentModel;

namespace elletor.core
{
    public class TemplateItem : INotifyPropertyChanged
    {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("template")]
        public string Template { get; set; }

        [JsonProperty("tag")]
        public string TAG { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("isPremium")]
        public bool Premium { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("urlImg")]
        public string URL_IMG { get; set; }

        [JsonProperty("urlDownload")]
        public string URL_Download { get; set; }

        [JsonProperty("downloadLinks")]
        public List<DownloadLink> downloadLinks { get; set; }

        [JsonProperty("urlCatalog")]
        public string URL_Catalog { get; set; }

        [JsonProperty("youtube")]
        public string Youtube { get; set; }

        [JsonProperty("manufacturer")]
        public ManufacturerItem Manufacturer { get; set; }
        [JsonProperty("itemName")]
        public string Item_Name { get; set; }
        /// <summary>
        /// The JSON key isPremium fills the bool Premium. This Visibility of the same name is
        /// ignored by JSON and must be set separately.
        /// </summary>
        [JsonIgnore]
        public Visibility isPremium { get; set; }

        [JsonIgnore]

        public bool CanUserDownload { get;  set; }

        [JsonIgnore]
        private bool isCheckedp;

        /// <summary>
        /// This property has no JsonIgnore, so Newtonsoft still reads and writes it under the name
        /// isChecked.
        /// </summary>
        public bool isChecked
        {
            get { return isCheckedp; }
            set { if (isCheckedp != value) { isCheckedp = value; OnNotifyPropertyChanged(); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnNotifyPropertyChanged
         ([CallerMemberName] string memberName = "")
        {
            PropertyChanged?.Invoke(this, new
            PropertyChangedEventArgs(memberName));
        }
    }

 
}
