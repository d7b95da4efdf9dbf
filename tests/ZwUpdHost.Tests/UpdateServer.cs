/*
 * Supplies a throwaway HTTP server on the loopback address, plus helpers that point the host's
 * shared LocalConfig at it. The constructor picks a free port, starts an HttpListener on it, and
 * serves requests on a background thread until Dispose closes the listener. Tests fill Files
 * before making requests and then read Requests and LastBody to see what the host sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using ZwUpdateHost.Model;

// The Model's singletons are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZwUpdHost.Tests
{
    /// <summary>
    /// Plays the update server on 127.0.0.1: each path answers with its bytes, any other with 404.
    /// </summary>
    internal sealed class UpdateServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Keys are URL paths with a leading slash, such as "/update.xml".
        /// </summary>
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        /// <summary>
        /// Filled by the server thread and read by tests; writes are made under a lock on this
        /// list.
        /// </summary>
        public readonly List<string> Requests = new List<string>();
        /// <summary>
        /// The body of the most recent request, which is empty for a GET.
        /// </summary>
        public string LastBody;
        /// <summary>
        /// The port is chosen once, at construction; the trailing slash is required by HttpListener
        /// prefixes.
        /// </summary>
        public readonly string Url = "http://127.0.0.1:" + FreePort() + "/";

        public UpdateServer()
        {
            listener.Prefixes.Add(Url);
            listener.Start();
            // A background thread, so a server that is never disposed does not keep the test
            // process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// A port that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            // Port 0 lets the OS pick an unused port; stopping the listener right after leaves
            // that port with no listener.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        /// <summary>
        /// Points the host's command line at url, as the CAD would start it.
        /// </summary>
        public static void StartHost(string url, string version, string year)
        {
            // Mode "hand" and an empty plugIn are fixed; version, year and URL vary per test, and
            // the year also names the registry key and the pipe.
            LocalConfig.Instance.ParseCommandLine(new[] { "/year", year, "/plugIn", "", "/version", version, "/mode", "hand", "/xmlSourceUrl", url });
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext throws once Dispose closes the listener, and the return ends the
                    // thread.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string path = context.Request.Url.AbsolutePath;
                lock (Requests)
                {
                    Requests.Add(path);
                }
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    // Read for every request, so a POST's body can be checked after SendUpdateInfo
                    // returns.
                    LastBody = reader.ReadToEnd();
                }
                byte[] body;
                if (Files.TryGetValue(path, out body))
                {
                    // Setting the length before writing sends the body with an exact
                    // Content-Length.
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                // Closing the response sends it; the status stays at the default 200 unless it was
                // set to 404 above.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
