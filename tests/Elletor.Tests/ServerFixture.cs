/*
 * Sets up the shared environment for tests that need the server. It hosts the server in-process,
 * reroutes application settings to a provider that keeps values in memory, and clears any
 * logged-in state both on start and on dispose. Static helpers find a free port, copy the bundled
 * data folder to a temp folder a test may change, and poll for conditions such as a POST reaching
 * the server.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using elletor.core;
using elletor.core.Properties;
using Elletor.Server;

namespace Elletor.Tests
{
    /// <summary>
    /// The server stand-in hosted in-process on a free port of 127.0.0.1, with the apiUrl setting
    /// pointed at it and nobody logged in. Settings are kept in memory, so Save() writes nothing.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// Settings are switched to memory before apiUrl is written, so the fixture never persists
        /// them. BaseUrl is read only after Start.
        /// </summary>
        public ServerFixture(string dataFolder = null)
        {
            KeepSettingsInMemory();
            Server = new ElletorServer(FreePort(), dataFolder);
            Server.Start();
            Settings.Default.apiUrl = Server.BaseUrl;
            Settings.Default.refreshToken = "";
            LoginResponse.User = null;
            LoginResponse.RefreshToken = null;
        }

        public ElletorServer Server { get; }

        public void Dispose()
        {
            Server.Dispose();
            LoginResponse.User = null;
            LoginResponse.RefreshToken = null;
        }

        /// <summary>
        /// Binding port 0 lets the OS pick an unused loopback port. The listener is stopped at once
        /// so the server can bind that port.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A copy of the stand-in's data folder in a new temp folder, for a test to change.</summary>
        public static string CopyOfData()
        {
            var source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            var target = Path.Combine(Path.GetTempPath(), "elletor-data-" + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // Adding 1 to source.Length also drops the path separator, leaving the file's path
                // relative to the data folder.
                var copy = Path.Combine(target, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            return target;
        }

        /// <summary>Waits until the server has received a POST to the path, and returns it.</summary>
        public PostedBody WaitForPost(string path, int timeoutMs = 10000)
        {
            PostedBody post = null;
            // Takes the latest matching post. If the timeout passes first, Until returns false and
            // null is returned.
            Until(() => (post = Server.Posts.LastOrDefault(p => p.Path == path)) != null, timeoutMs);
            return post;
        }

        /// <summary>
        /// The condition is checked before the deadline, so a condition that already holds returns
        /// true even with a zero timeout. It then polls every 20 ms.
        /// </summary>
        public static bool Until(Func<bool> condition, int timeoutMs = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Static and guarded by a lock on the type, so the provider swap happens once per process
        /// however many fixtures are created.
        /// </summary>
        private static bool inMemory;

        private static void KeepSettingsInMemory()
        {
            lock (typeof(ServerFixture))
            {
                if (inMemory) return;
                var provider = new MemorySettingsProvider();
                provider.Initialize(nameof(MemorySettingsProvider), new NameValueCollection());
                foreach (SettingsProperty property in Settings.Default.Properties) property.Provider = provider;
                Settings.Default.Providers.Clear();
                Settings.Default.Providers.Add(provider);
                inMemory = true;
            }
        }

        private class MemorySettingsProvider : SettingsProvider
        {
            public override string ApplicationName { get; set; } = "Elletor.Tests";

            /// <summary>
            /// Each call returns new values built from the property definitions, so reads yield the
            /// declared defaults unless Settings.Default already holds a value in memory.
            /// </summary>
            public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
            {
                var values = new SettingsPropertyValueCollection();
                foreach (SettingsProperty property in collection) values.Add(new SettingsPropertyValue(property));
                return values;
            }

            public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection) { }
        }
    }
}
