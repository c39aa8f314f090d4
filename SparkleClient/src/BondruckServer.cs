/*
 * Runs a TCP server on every IPv4 interface that treats each connection as one print job. All the
 * ASCII text a client sends before it closes is passed to the callback. Each completed accept
 * posts the next one, so listening goes on until listener is closed.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SparkleClient
{
    /// <summary>
    /// The till's local receipt server: each connection's text (base64 print data) is read until the
    /// sender closes it and handed to the print callback.
    /// </summary>
    public class BondruckServer
    {
        /// <summary>
        /// Closing this socket ends the accept chain: the pending EndAccept throws
        /// ObjectDisposedException, which accepted takes as shutdown.
        /// </summary>
        public Socket listener;
        private Action<string> print;

        public BondruckServer(Action<string> print, int port)
        {
            this.print = print;
            listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            listener.Bind(new IPEndPoint(IPAddress.Any, port));
            listener.Listen(10);
            listener.BeginAccept(accepted, null);
        }

        private void accepted(IAsyncResult result)
        {
            Socket client;
            try
            {
                client = listener.EndAccept(result);
                // The next accept is posted before this client is read, so a slow sender does not
                // hold up further connections.
                listener.BeginAccept(accepted, null);
            }
            catch (ObjectDisposedException)
            {
                return;
            }

            try
            {
                // true lets the stream own the socket, so disposing the reader closes the
                // connection.
                using (var reader = new StreamReader(new NetworkStream(client, true), Encoding.ASCII))
                {
                    // ReadToEnd returns only once the sender shuts down its side. The callback
                    // runs on a thread-pool thread, not the UI thread.
                    print(reader.ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                Logger.error("Bondruck: " + ex.Message);
            }
        }
    }
}
