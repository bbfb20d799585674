using System.Net;

namespace elletor.core
{
    public class ConnectionStatus
    {
        /// <summary>
        /// GET of the given url (a fixed endpoint that answers 204 when none is given); any response
        /// without an exception counts as online.
        /// </summary>
        public static bool CheckForInternetConnection(int timeoutMs = 10000,string url = null)
        {
            try
            {
                url = url ?? "http://www.gstatic.com/generate_204";
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.KeepAlive = false;
                // Timeout is in milliseconds; the default is 10 seconds.
                request.Timeout = timeoutMs;
                using (var response = (HttpWebResponse)request.GetResponse())
                    return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends HEAD and returns true only for 200; redirects that end elsewhere, other 2xx codes
        /// and errors give false.
        /// </summary>
        public static bool CheckUrlStatus(string Website)
        {
            try
            {
                var request = WebRequest.Create(Website) as HttpWebRequest;
                request.Method = "HEAD";
                using (var response = (HttpWebResponse)request.GetResponse())
                    return response.StatusCode == HttpStatusCode.OK;
            }
            catch
            {
                return false;
            }
        }
    }
}
