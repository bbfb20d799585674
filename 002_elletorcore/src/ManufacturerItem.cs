using Newtonsoft.Json;

namespace elletor.core
{
    /// <summary>
    /// A manufacturer as the API lists it with families, templates and pumps.
    /// </summary>
    public class ManufacturerItem
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("urlImgL")]
        public string URL_IMG_L { get; set; }

        [JsonProperty("urlSite")]
        public string URL_Site { get; set; }
    }
}
