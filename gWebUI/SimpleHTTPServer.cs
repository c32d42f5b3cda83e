/*
 * Serves files from one folder over HTTP on a loopback port found at construction. A throwaway
 * TcpListener finds the free port, and an HttpListener is bound to it. A background thread then
 * runs Listen, which hands each request to Process until Stop closes the listener. Process maps
 * the URL path to a file under the root, sends it with a content type looked up from its
 * extension, and answers 404 otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace gWebUI
{
    /// <summary>
    /// Serves the files under one folder at http://localhost:PORT/, on a free TCP port, in the
    /// background from construction until Stop.
    /// </summary>
    public class SimpleHTTPServer
    {
        #region Private Definitions

        /// <summary>
        /// Extensions match case-insensitively, so .PNG also gets image/png. Any extension not
        /// listed, or none at all, falls back to application/octet-stream in Process.
        /// </summary>
        private static readonly Dictionary<string, string> _contentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html" }, { ".js", "application/javascript" }, { ".css", "text/css" }, { ".json", "application/json" },
            { ".png", "image/png" }, { ".jpg", "image/jpeg" }, { ".gif", "image/gif" }, { ".svg", "image/svg+xml" }, { ".ico", "image/x-icon" }
        };

        private readonly string _rootDirectory;
        private readonly HttpListener _listener = new HttpListener();

        #endregion

        #region Constructor

        public SimpleHTTPServer(string path)
        {
            _rootDirectory = path;

            // Port 0 lets the system pick a free port, which the listener then takes.
            TcpListener _PortProbe = new TcpListener(IPAddress.Loopback, 0);
            _PortProbe.Start();
            this.Port = ((IPEndPoint)_PortProbe.LocalEndpoint).Port;
            // The probe must release the port so that the HttpListener can bind it.
            _PortProbe.Stop();

            _listener.Prefixes.Add(string.Format("http://localhost:{0}/", this.Port));
            _listener.Start();
            // The thread is a background thread, so it does not keep the process alive once the
            // foreground threads end.
            new Thread(Listen) { IsBackground = true }.Start();
        }

        #endregion

        public int Port { get; private set; }

        public void Stop()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                try
                {
                    Process(_listener.GetContext());
                }
                catch (Exception)
                {
                    // GetContext throws once Stop closes the listener, and a write throws when the
                    // client has gone.
                }
            }
        }

        private void Process(HttpListenerContext context)
        {
            // AbsolutePath leaves out the query, so a.html?options=1 maps to root/a.html. Percent
            // escapes are decoded, so my%20page.html becomes my page.html. The leading slash is
            // trimmed because Path.Combine would otherwise return the rooted path alone.
            string _FileName = Path.Combine(_rootDirectory, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
            if (File.Exists(_FileName))
            {
                string _ContentType;
                byte[] _Data = File.ReadAllBytes(_FileName);
                // For example, d.bin is not in the table and is sent as application/octet-stream.
                context.Response.ContentType = _contentTypes.TryGetValue(Path.GetExtension(_FileName), out _ContentType) ? _ContentType : "application/octet-stream";
                context.Response.ContentLength64 = _Data.Length;
                context.Response.OutputStream.Write(_Data, 0, _Data.Length);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            // Closing the response sends it, including a 404, which has no body.
            context.Response.Close();
        }
    }
}
