using Newtonsoft.Json;

namespace elletor.core.wpf.viewmodels
{
    /// <summary>
    /// A pressurizer of the catalogue (GET "pressurizers"). Its head curve (mca) is the cubic
    /// aH·Q³ + bH·Q² + cH·Q + dH in the flow; FlowRateD is the design flow it was selected for.
    /// </summary>
    public class PressurizerItem
    {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("maxFlow")]
        public double maxFlow { get; set; }

        [JsonProperty("aH")]
        public double aH { get; set; }
        [JsonProperty("bH")]
        public double bH { get; set; }
        [JsonProperty("cH")]
        public double cH { get; set; }
        [JsonProperty("dH")]
        public double dH { get; set; }

        [JsonIgnore]
        public double FlowRateD { get; set; }

        /// <summary>
        /// The head at a flow, from the cubic.
        /// </summary>
        public double HeadAt(double flow)
        {
            return FluidMechanics.Cubic(aH, bH, cH, dH, flow);
        }
    }
}
