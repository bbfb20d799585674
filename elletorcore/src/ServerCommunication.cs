/*
 * JSON shapes for server replies, each mapping lowercase keys onto properties through
 * JsonProperty: a message paired with a code, with a url, or with an email.
 */
using Newtonsoft.Json;
using System.Net.Http;

namespace elletor.core
{
    public class ServerMessage
    {
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("code")]
        public string Code { get; set; }
    }

    public class ServerMessageUrl
    {
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
    }

    public class ChangePasswordMessage
    {
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
