using Newtonsoft.Json;

namespace elletor.core
{
    /// <summary>
    /// A manufacturer as the API sends it with its products: name, logo and site.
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
