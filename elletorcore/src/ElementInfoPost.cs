using Newtonsoft.Json;
using System.Collections.Generic;

namespace elletor.core
{
    /// <summary>
    /// One catalogue item counted in the model: units for families, whole metres for pipes.
    /// </summary>
    public class ElementInfoPost
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("quantity")]
        public int Quantity { get; set; }
        [JsonProperty("unity")]
        public string Unity { get; set; }
        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }
    }

    /// <summary>
    /// Body of "itemuses/list"; like UseInfoPost, the project id is taken when serialised.
    /// </summary>
    public class ItemsUse
    {
        [JsonProperty("items")]
        public List<ElementInfoPost> items { get; set; }
        [JsonProperty("projectId")]
        public string ProjectId { get => ProjectInfo.ProjectId != null ? ProjectInfo.ProjectId : "NO ID"; }
    }
}
