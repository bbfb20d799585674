/*
 * Posts pump and pressurizer search results through Api.PostNoWarning; the data classes name their
 * body fields with Newtonsoft JsonProperty attributes. A result with no items is not sent, and
 * every error is dropped without notice.
 */
using System;
using System.Collections.Generic;

namespace elletor.core
{
    public class PumpResult
    {
        /// <summary>
        /// As async void, it hands the caller no task, so the outcome cannot be awaited or
        /// observed. A null argument or a null Items list throws inside the try and is swallowed
        /// like a failed request.
        /// </summary>
        public static async void PostPumpResult(PumpSearchResult pumpSearchResult)
        {
            try
            {
                if (pumpSearchResult.Items.Count > 0)
                    await Api.PostNoWarning<System.Net.Http.HttpResponseMessage>("pumps/searchresults", pumpSearchResult);
            }
            catch
            {

            }

        }

        /// <summary>
        /// Same pattern as PostPumpResult, posting to "pressurizers/searchresults".
        /// </summary>
        public static async void PostPressurizerResult(PressurizerSearchResult pumpSearchResult)
        {
            try
            {
                if (pumpSearchResult.Items.Count > 0)
                    await Api.PostNoWarning<System.Net.Http.HttpResponseMessage>("pressurizers/searchresults", pumpSearchResult);
            }
            catch
            {

            }

        }
    }

    /// <summary>
    /// Search inputs plus the list of ranked pumps; Items must be non-null for PostPumpResult to
    /// send anything.
    /// </summary>
    public class PumpSearchResult
    {
        [Newtonsoft.Json.JsonProperty("projectId")]
        public string ProjectId { get; set; }
        [Newtonsoft.Json.JsonProperty("pumpType")]
        public string PumpType { get; set; }
        [Newtonsoft.Json.JsonProperty("pumpApplication")]
        public string PumpApplication { get; set; }
        [Newtonsoft.Json.JsonProperty("headHeight")]
        public double HeadHeight { get; set; }
        [Newtonsoft.Json.JsonProperty("geometricHeight")]
        public double GeometricHeight { get; set; }
        [Newtonsoft.Json.JsonProperty("flow")]
        public double Flow { get; set; }
        [Newtonsoft.Json.JsonProperty("temperature")]
        public double Temperature { get; set; }
        [Newtonsoft.Json.JsonProperty("items")]
        public List<PumpSearchResultItem> Items { get; set; }
    }
    public class PumpSearchResultItem
    {
        [Newtonsoft.Json.JsonProperty("pumpId")]
        public int PumpId { get; set; }
        [Newtonsoft.Json.JsonProperty("resultsRank")]
        public int ResultsRank { get; set; }
    }
    /// <summary>
    /// Pressurizer counterpart of PumpSearchResult, carrying a required pressure in place of the
    /// pump type, application and heights.
    /// </summary>
    public class PressurizerSearchResult
    {
        [Newtonsoft.Json.JsonProperty("projectId")]
        public string ProjectId { get; set; }
        [Newtonsoft.Json.JsonProperty("flow")]
        public double Flow { get; set; }
        [Newtonsoft.Json.JsonProperty("requiredPressure")]
        public double RequiredPressure { get; set; }
        [Newtonsoft.Json.JsonProperty("items")]
        public List<PressurizerSearchResultItem> Items { get; set; }
    }
    public class PressurizerSearchResultItem
    {
        [Newtonsoft.Json.JsonProperty("pressurizerId")]
        public int PressurizerId { get; set; }
        [Newtonsoft.Json.JsonProperty("resultsRank")]
        public int ResultsRank { get; set; }
    }
}
