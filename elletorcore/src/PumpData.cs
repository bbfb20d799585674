using Newtonsoft.Json;

namespace elletor.core
{
    /// <summary>
    /// A pump of the catalogue (GET "pumps"). The head (aH..dH, m), required NPSH (aNPSH..dNPSH, m)
    /// and efficiency (aR..dR, %) curves are cubics in the flow in m³/h: a·Q³ + b·Q² + c·Q + d.
    /// </summary>
    public class PumpData
    {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Uses of the pump, e.g. "Água potável, Piscina" or "Incêndio".
        /// </summary>
        [JsonProperty("application")]
        public string Application { get; set; }

        [JsonProperty("pumpType")]
        public string PumpType { get; set; }

        [JsonProperty("urlCatalog")]
        public string URL_Catalog { get; set; }

        [JsonProperty("manufacturer")]
        public ManufacturerItem Manufacturer { get; set; }

        /// <summary>
        /// The end of the curves, in m³/h.
        /// </summary>
        [JsonProperty("maxFlow")]
        public double maxFlow { get; set; }

        /// <summary>
        /// Head at flow Q. For example, with aH = 0, bH = -0.01, cH = 0, dH = 40 and Q = 20 m³/h:
        /// -0.01·400 + 40 = 36 m.
        /// </summary>
        [JsonProperty("aH")]
        public double aH { get; set; }
        [JsonProperty("bH")]
        public double bH { get; set; }
        [JsonProperty("cH")]
        public double cH { get; set; }
        /// <summary>
        /// At zero flow only d remains, so dH is the head at Q = 0.
        /// </summary>
        [JsonProperty("dH")]
        public double dH { get; set; }

        [JsonProperty("aNPSH")]
        public double aNPSH { get; set; }
        [JsonProperty("bNPSH")]
        public double bNPSH { get; set; }
        [JsonProperty("cNPSH")]
        public double cNPSH { get; set; }
        /// <summary>
        /// dNPSH is the required NPSH at Q = 0.
        /// </summary>
        [JsonProperty("dNPSH")]
        public double dNPSH { get; set; }

        [JsonProperty("aR")]
        public double aR { get; set; }
        [JsonProperty("bR")]
        public double bR { get; set; }
        [JsonProperty("cR")]
        public double cR { get; set; }
        /// <summary>
        /// dR is the efficiency in % at Q = 0.
        /// </summary>
        [JsonProperty("dR")]
        public double dR { get; set; }

        [JsonProperty("rotorDiameter")]
        public double rotorDiameter { get; set; }
        [JsonProperty("suctionDiameter")]
        public double suctionDiameter { get; set; }
        [JsonProperty("dischargeDiameter")]
        public double dischargeDiameter { get; set; }
        [JsonProperty("maxPressure")]
        public double maxPressure { get; set; }
        [JsonProperty("maxTemperature")]
        public double maxTemperature { get; set; }
        [JsonProperty("weight")]
        public double weight { get; set; }
        /// <summary>
        /// Text, not a number.
        /// </summary>
        [JsonProperty("tension")]
        public string tension { get; set; }
        [JsonProperty("stage")]
        public int stage { get; set; }
        [JsonProperty("reference")]
        public string reference { get; set; }
        [JsonProperty("poles")]
        public int poles { get; set; }
        [JsonProperty("rotation")]
        public double rotation { get; set; }
        [JsonProperty("frequency")]
        public double frequency { get; set; }
    }
}
