/*
 * Tests use this server as a local target. The constructor claims a free port, starts the
 * HttpListener and runs Serve in the background. Serve logs each request path into Requests and
 * answers it until Dispose closes the listener.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace quameVik.CoreCefSharp.Tests
{
    /// <summary>
    ///     A loopback HTTP server: /redirect/N answers N redirects in a row, /slow answers after two seconds
    /// </summary>
    internal sealed class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public Server()
        {
            Root = $"127.0.0.1:{FreePort()}/";
            _listener.Prefixes.Add("http://" + Root);
            _listener.Start();
            Task.Run(Serve);
        }

        public string Root { get; }

        public List<string> Requests { get; } = new List<string>();

        /// <summary>
        /// Binding to port 0 lets the system pick a free port, and the socket is stopped again so
        /// HttpListener can take that port.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                var path = context.Request.Url.AbsolutePath;
                // Serve adds paths from a pool thread while tests read the list, hence the lock.
                lock (Requests) Requests.Add(path);
                if (path.StartsWith("/redirect/") && path != "/redirect/0")
                {
                    context.Response.StatusCode = 302;
                    // Substring(10) is the count after "/redirect/", so /redirect/3 sends the
                    // client to 2, then 1, then 0, and 0 gets the default answer.
                    context.Response.RedirectLocation = "/redirect/" + (int.Parse(path.Substring(10)) - 1);
                }
                else if (path == "/slow")
                {
                    // Requests are handled one at a time, so any others queue behind this delay.
                    await Task.Delay(2000);
                }

                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
