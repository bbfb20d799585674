// Stand-in for the product's web API (the calls of the add-in's Api, Authentication, FamilyFavorites
// and UpdatePlugin): an HttpListener on 127.0.0.1 and a given port. GET of a path answers the JSON
// file data/<path>.json, with each "{server}" replaced by this server's own address; GET and HEAD of
// files/<path> serve data/files/<path>; GET of the root answers 204 (the connection check). Every
// POST body is kept in Posts; the account calls are in Accounts.cs.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Elletor.Server
{
    /// <summary>A POST the server received; Account is the e-mail of its bearer token, or null.</summary>
    public class PostedBody
    {
        public string Path { get; set; }
        public string Body { get; set; }
        public string Account { get; set; }
        public int Status { get; set; }
    }

    public partial class ElletorServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<PostedBody> posts = new List<PostedBody>();
        private readonly Dictionary<string, Func<JToken, Account, Reply>> postRoutes;

        public ElletorServer(int port, string dataFolder = null)
        {
            Port = port;
            DataFolder = Path.GetFullPath(dataFolder ?? Path.Combine(Path.GetDirectoryName(new Uri(typeof(ElletorServer).Assembly.CodeBase).LocalPath), "data"));
            listener.Prefixes.Add(BaseUrl);
            postRoutes = new Dictionary<string, Func<JToken, Account, Reply>>
            {
                ["auth/login"] = Login,
                ["auth/refresh"] = Refresh,
                ["auth/logout"] = Logout,
                ["auth/password/request"] = RequestPasswordCode,
                ["auth/password/change"] = ChangePassword,
                ["users/phone"] = ChangePhone,
                ["users/favorites"] = UpdateFavorites,
                ["subscription/cancel"] = CancelSubscription,
                ["uses/list"] = (body, account) => account == null ? Unauthorized() : Received(),
                ["itemuses/list"] = (body, account) => account == null ? Unauthorized() : Received(),
                ["pumps/searchresults"] = (body, account) => Received(),
                ["pressurizers/searchresults"] = (body, account) => Received(),
            };
        }

        public int Port { get; }

        public string DataFolder { get; }

        public string BaseUrl => $"http://127.0.0.1:{Port}/";

        public IReadOnlyList<PostedBody> Posts
        {
            get { lock (posts) return posts.ToList(); }
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            if (listener.IsListening) listener.Stop();
        }

        public void Dispose()
        {
            Stop();
            listener.Close();
        }

        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.WriteLine("usage: ElletorServer.exe PORT [DATA_FOLDER]");
                return 1;
            }
            using (var server = new ElletorServer(port, args.Length > 1 ? args[1] : null))
            {
                server.Start();
                Console.WriteLine($"ElletorServer (stand-in for the ElleTor web API) at {server.BaseUrl}, data in {server.DataFolder}; Ctrl+C stops it.");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/');
            Reply reply;
            try
            {
                if (request.HttpMethod == "POST")
                {
                    string body;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    reply = Post(path, body, AccountOf(request.Headers["Authorization"]));
                }
                else if (request.HttpMethod == "GET" || request.HttpMethod == "HEAD")
                    reply = Get(path);
                else
                    reply = Message(405, "Método não permitido.");
            }
            catch (Exception e)
            {
                reply = Message(500, e.Message);
            }

            var response = context.Response;
            try
            {
                response.StatusCode = reply.Status;
                response.ContentType = reply.Type;
                if (reply.Body != null && reply.Status != 204)
                {
                    response.ContentLength64 = reply.Body.Length;
                    if (request.HttpMethod != "HEAD") response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                }
            }
            finally
            {
                response.Close();
            }
        }

        private Reply Get(string path)
        {
            if (path == "")
                return new Reply(204, null, null);
            if (path.StartsWith("files/"))
            {
                var file = Path.GetFullPath(Path.Combine(DataFolder, path));
                return file.StartsWith(DataFolder + Path.DirectorySeparatorChar) && File.Exists(file)
                    ? new Reply(200, File.ReadAllBytes(file), "application/octet-stream")
                    : Message(404, "Arquivo não encontrado.");
            }
            var json = Path.GetFullPath(Path.Combine(DataFolder, path + ".json"));
            if (!json.StartsWith(DataFolder + Path.DirectorySeparatorChar) || !File.Exists(json))
                return Message(404, "Recurso não encontrado.");
            var text = JToken.Parse(File.ReadAllText(json), new JsonLoadSettings { CommentHandling = CommentHandling.Ignore }).ToString(Formatting.None).Replace("{server}", BaseUrl);
            return new Reply(200, Encoding.UTF8.GetBytes(text), "application/json");
        }

        private Reply Post(string path, string body, Account account)
        {
            Reply reply;
            JToken json = null;
            try
            {
                json = JToken.Parse(body);
            }
            catch (JsonException)
            {
            }
            if (!postRoutes.TryGetValue(path, out var route))
                reply = Message(404, "Recurso não encontrado.");
            else if (json == null)
                reply = Message(400, "Corpo JSON inválido.");
            else
                lock (accounts)
                    reply = route(json, account);
            lock (posts)
                posts.Add(new PostedBody { Path = path, Body = body, Account = account?.Email, Status = reply.Status });
            return reply;
        }

        private static Reply Received() => Message(200, "Recebido.");

        private static Reply Unauthorized() => Message(401, "Faça login para continuar.");

        private static Reply Message(int status, string message) => Json(status, new JObject { ["message"] = message, ["code"] = status.ToString() });

        private static Reply Json(int status, JToken json) => new Reply(status, Encoding.UTF8.GetBytes(json.ToString(Formatting.None)), "application/json");

        private class Reply
        {
            public Reply(int status, byte[] body, string type)
            {
                Status = status;
                Body = body;
                Type = type;
            }

            public int Status { get; }
            public byte[] Body { get; }
            public string Type { get; }
        }
    }
}
