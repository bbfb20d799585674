/*
 * JSON models for a plugin release, mapped by Newtonsoft.Json: version text, release date, change
 * log, a list of download links for each Revit version, and an installer link. ShowInUI stays true
 * when the JSON omits it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace elletor.core
{
    public class PluginVersionUpdate
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("releaseDate")]
        public DateTime Date { get; set; }

        [JsonProperty("changeLog")]
        public string[] ChangeLog { get; set; }

        [JsonProperty("downloadLinks")]
        public List<PluginVersionDownloadLink> DownloadLinks{ get; set; }

        [JsonProperty("exeDownload")]
        public string ExeDownloadLink { get; set; }

        [JsonProperty("showInUI")]
        public bool ShowInUI { get; set; } = true;

        /// <summary>
        /// Excluded from JSON, so a deserialized release keeps the default of true here.
        /// </summary>
        [JsonIgnore]
        public bool IsUpToDate { get; set; } = true;
    }

    public class PluginVersionDownloadLink
    {
        [JsonProperty("pluginVersionId")]
        public string pluginVersion { get; set; }

        [JsonProperty("version")]
        public int revitVersion { get; set; }

        [JsonProperty("urlDownload")]
        public string urlDownload { get; set; }
    }
}
