/*
 * JSON shape of one usage record. projectId is computed on each read from ProjectInfo.ProjectId,
 * and becomes "NO ID" when that is null.
 */
using Newtonsoft.Json;
using System;

namespace elletor.core
{
    public class UseInfoPost
    {
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("resourceId")]
        public int ResourceId { get; set; }
        [JsonProperty("code")]
        public string Code { get; set; }
        [JsonProperty("projectId")]
        public string ProjectId { get => ProjectInfo.ProjectId != null? ProjectInfo.ProjectId : "NO ID"; }
    }
}
