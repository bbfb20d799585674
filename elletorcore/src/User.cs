using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace elletor.core
{
    /// <summary>
    /// The logged-in account as the API sends it; IsPremium and FreeTrial are the licence state.
    /// </summary>
    public class User
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        [JsonProperty("isPremium")]
        public bool IsPremium { get; set; }

        [JsonProperty("freeTrial")]
        public bool FreeTrial { get; set; }

        [JsonProperty("freeTrialEndDate")]
        public DateTime FreeTrialEndDateBR { get; set; }

        [JsonProperty("premiumEndDate")]
        public DateTime PremiumEndDateBR { get; set; }

        [JsonIgnore]
        public string PremiumEndDateS => PremiumEndDateBR.ToString("dd/MM/yyyy");

        /// <summary>
        /// The families the account has marked as favourites.
        /// </summary>
        [JsonProperty("favorites")]
        public List<UserFavorite> Favorites { get; set; } = new List<UserFavorite>();
    }

    public class UserFavorite
    {
        [JsonProperty("id")]
        public int Id { get; set; }
    }
}
