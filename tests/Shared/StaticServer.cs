/*
 * Serves files from one folder over HTTP on a loopback port picked at construction, answering each
 * request with the file's bytes or with a 404. The port is found by starting a TcpListener on port
 * 0 and stopping it again, after which HttpListener binds that port. A background task loops on
 * GetContext until Dispose closes the listener; the closed listener makes GetContext throw, and
 * the catch ends the loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SparkleClient.Tests
{
    /// <summary>The server's stand-in in tests: a static web server on 127.0.0.1 over one folder.</summary>
    sealed class StaticServer : IDisposable
    {
        public readonly string Folder;
        public readonly string Url;
        readonly HttpListener listener = new HttpListener();

        public StaticServer(string folder)
        {
            Folder = folder;
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    // The unescaped request path without its leading slash is combined with
                    // Folder, so /SparkleClientInstaller/version.txt maps to
                    // Folder/SparkleClientInstaller/version.txt.
                    string file = Path.Combine(Folder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
                    if (File.Exists(file))
                    {
                        byte[] body = File.ReadAllBytes(file);
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            });
        }

        public void Dispose() => listener.Close();
    }
}
