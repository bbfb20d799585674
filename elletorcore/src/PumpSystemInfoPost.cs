/*
 * Request payload that serializes the head as "Hg" plus the per-pipe coefficients, never the
 * Temperature.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace elletor.core
{
    public class PumpSystemInfoPost
    {
        [JsonProperty("Hg")]
        public double HG { get; set; }

        [JsonIgnore]
        public double Temperature { get; set; }

        [JsonProperty("pipeCoeficients")]
        public List<PipeCoeficients> pipeCoeficients { get; set; }
    }
}
