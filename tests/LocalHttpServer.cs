/*
 * The constructor finds a free loopback port, starts an HttpListener on it, and starts a
 * background thread that hands each request to the thread pool. This lets the parallel range
 * requests of a multi-threaded download be served at once. Answer looks the path up in the file
 * table, which it only reads, and writes either the whole body or the requested range. Dispose
 * closes the listener, which ends the listening thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZenneVio.RenmeVex.Utils.Tests
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 for the download tests. It serves the given files by
    /// path, answers a Range request with 206 and sends Accept-Ranges: bytes; any other path gets
    /// 404.
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, byte[]> _files;

        public LocalHttpServer(Dictionary<string, byte[]> files)
        {
            _files = files;
            // Binding port 0 lets the system pick a free port. The probe is stopped so the
            // HttpListener can take that same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            // A background thread, so a listener thread still running doesn't keep the test
            // process alive.
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public string BaseUrl { get; private set; }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                try
                {
                    // GetContext blocks until a request arrives. Once Dispose closes the listener,
                    // it throws, and the catch ends the loop and the thread.
                    HttpListenerContext context = _listener.GetContext();
                    // context is a local declared inside the loop, so each work item answers its
                    // own request.
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                byte[] body;
                // Matches on the path alone, so a query string doesn't change which file is
                // served.
                if (!_files.TryGetValue(context.Request.Url.AbsolutePath, out body))
                {
                    response.StatusCode = 404;
                    response.Close();
                    return;
                }

                // Without a Range header the whole body is sent with the default status 200.
                int from = 0, to = body.Length - 1;
                string range = context.Request.Headers["Range"];
                if (range != null && range.StartsWith("bytes="))
                {
                    // For bytes=349527-699053 on the 1,048,583-byte photo, from is 349527 and to
                    // is 699053. That gives a 206 with Content-Range bytes 349527-699053/1048583
                    // and a 349527-byte body. An open end such as bytes=699054- keeps to at the
                    // last byte, and an end past the body is clamped to it.
                    string[] bounds = range.Substring(6).Split('-');
                    // A suffix range such as bytes=-500 leaves this part empty, so int.Parse
                    // throws and the catch aborts the response.
                    from = int.Parse(bounds[0]);
                    if (bounds[1].Length > 0)
                    {
                        to = Math.Min(to, int.Parse(bounds[1]));
                    }
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + body.Length);
                }
                response.AddHeader("Accept-Ranges", "bytes");
                // Both ends are inclusive, hence the + 1.
                response.ContentLength64 = to - from + 1;
                response.OutputStream.Write(body, from, to - from + 1);
                response.Close();
            }
            catch (Exception)
            {
                // The client may close the connection before the whole body is sent.
                response.Abort();
            }
        }

        /// <summary>
        /// The UTF-8 bytes of a string, so that text can be served like a file.
        /// </summary>
        public static byte[] Text(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        public void Dispose()
        {
            // Stops the listener, so the blocked GetContext in Listen throws and the thread ends.
            _listener.Close();
        }
    }
}
