using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;

namespace elletor.core
{
    /// <summary>
    /// The current login: both stay null while nobody is logged in. The API's login and refresh
    /// replies have the same two fields.
    /// </summary>
    public class LoginResponse
    {
        public static User User { get; set; }

        public static string RefreshToken { get; set; }

        [JsonProperty("user")]
        public User user { get; set; }

        [JsonProperty("refreshToken")]
        public string refreshToken { get; set; }

        /// <summary>
        /// Makes this reply the current login (null logs out) and tells the listeners.
        /// </summary>
        internal void Apply()
        {
            User = user;
            RefreshToken = refreshToken;
            Messenger.Default.Send(new LoggedInUserChangedMessage(user));
        }
    }

    /// <summary>
    /// Sent through MvvmLight's Messenger whenever the logged-in user changes; user is null after
    /// a logout.
    /// </summary>
    public class LoggedInUserChangedMessage
    {
        public LoggedInUserChangedMessage(User user)
        {
            this.user = user;
        }

        public User user { get; }
    }
}
