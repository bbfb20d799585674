using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace elletor.core
{
    /// <summary>
    /// Calls to the product's web API. Paths are relative to the apiUrl setting; while someone is
    /// logged in, each call carries the refresh token as its bearer token. A reply that is not 2xx
    /// throws, and nothing is shown to the user.
    /// </summary>
    public static class Api
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// The result of the last CheckInternetConnection; false until it runs.
        /// </summary>
        public static bool HasInternetConnection { get; private set; }

        private static string BaseUrl => Properties.Settings.Default.apiUrl.TrimEnd('/') + "/";

        public static bool CheckInternetConnection()
        {
            HasInternetConnection = ConnectionStatus.CheckForInternetConnection(url: BaseUrl);
            return HasInternetConnection;
        }

        /// <summary>
        /// GET of a path whose JSON reply is read as T.
        /// </summary>
        public static async Task<T> Fetch<T>(string path)
        {
            using (var response = await client.SendAsync(Request(HttpMethod.Get, path, null)).ConfigureAwait(false))
                return await Read<T>(response).ConfigureAwait(false);
        }

        /// <summary>
        /// POST of the body as JSON. T = HttpResponseMessage gives the reply itself; any other T is
        /// read from the JSON reply.
        /// </summary>
        public static async Task<T> PostNoWarning<T>(string path, object body)
        {
            var response = await client.SendAsync(Request(HttpMethod.Post, path, body)).ConfigureAwait(false);
            if (response is T reply)
            {
                response.EnsureSuccessStatusCode();
                return reply;
            }
            using (response)
                return await Read<T>(response).ConfigureAwait(false);
        }

        /// <summary>
        /// Saves the file at an absolute address to localPath, creating its folder; false when the
        /// download fails, and then no file is left behind.
        /// </summary>
        public static bool DownloadFile(string url, string localPath)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(localPath)));
                using (var web = new WebClient())
                    web.DownloadFile(url, localPath);
                return true;
            }
            catch
            {
                if (File.Exists(localPath)) File.Delete(localPath);
                return false;
            }
        }

        private static HttpRequestMessage Request(HttpMethod method, string path, object body)
        {
            var request = new HttpRequestMessage(method, new Uri(new Uri(BaseUrl), path));
            if (LoginResponse.RefreshToken != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", LoginResponse.RefreshToken);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return request;
        }

        private static async Task<T> Read<T>(HttpResponseMessage response)
        {
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
        }
    }
}
