/*
 * Keeps a TCP client connected to one IPv4 endpoint and passes what it receives, as text, to
 * registered callbacks. After setConnection and registerOnDataCallback, start opens a non-blocking
 * socket, begins an asynchronous connect and waits one second. ConnectCallBack then posts the
 * first receive, and ReceiveCallBack posts the next one after each chunk. A closed or failing
 * connection leads back into start, which retries after a wait until reconnectCountdown passes its
 * limit. The callbacks, the receive buffer and the countdown are shared by start and the socket
 * callbacks, which run on other threads.
 */
using System.Text;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;




namespace Netzwerkleser
{
    public class Leser
    {




        /// <summary>
        /// Each slot holds one delegate, and registering again replaces it. start requires only
        /// onDataCallback; the other callbacks are checked for null before use.
        /// </summary>
        private Action<String> onDataCallback;
        private Action<String> onLogCallback;
        private Action<String> onConnectCallback;
        private Action<String> onDisconnectCallback;

        String ip = "";
        int port = 8;
        Socket client;
        /// <summary>
        /// The same 32-byte buffer serves every receive, so onDataCallback gets at most 32
        /// characters per call and a longer message arrives in pieces. The buffer is refilled only
        /// after the previous chunk has been decoded and handed on.
        /// </summary>
        byte[] m_byBuff = new byte[32];
        int reconnectCountdownMax = 10;
        int reconnectCountdown = 0;
        int reconnectCountdownWaittime = 30;

        public void setConnection(String ip, int port)
        {
            this.ip = ip;
            this.port = port;
        }

        public void registerOnDataCallback(Action<String> c)
        {
            this.onDataCallback = c;
        }

        public void registerOnLogCallback(Action<String> c)
        {
            this.onLogCallback = c;
        }

        public void registerOnConnectCallback(Action<String> c)
        {
            this.onConnectCallback = c;
        }

        public void registerOnDisconnectCallback(Action<String> c)
        {
            this.onDisconnectCallback = c;
        }

        public void log(String a)
        {
            if (onLogCallback == null) return;
            onLogCallback(a);
        }

        public void start()
        {
            //Start connecting socket
            if (ip.Length == 0)
            {
                // These checks run outside the try block, so the ArgumentException reaches whoever
                // called start. port starts at 8, so the port check only fires after setConnection
                // was given 0.
                throw new ArgumentException("IP ist leer", "original");
            }

            if (port == 0)
            {
                throw new ArgumentException("Port ist leer", "original");
            }

            if (onDataCallback == null)
            {
                throw new ArgumentException("Callback ist leer", "original");
            }

            try
            {
                // Create a TCP/IP socket.
                IPAddress ipAddress = IPAddress.Parse(ip);
                IPEndPoint remoteEP = new IPEndPoint(ipAddress, port);
                AsyncCallback onconnect = new AsyncCallback(ConnectCallBack);
                client = new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);
                // Keep-alive probes start after 10,000 ms idle and repeat every 100 ms; the
                // returned flag is ignored.
                client.SetKeepAlive(10000, 100);
                client.Blocking = false;
                // The new socket is passed as state, so ConnectCallBack works on the socket of
                // this attempt even though the client field is replaced on each retry.
                client.BeginConnect(remoteEP, onconnect, client);
                // The connect result is checked only once, after this fixed one-second wait; the
                // callback may run before or after it.
                System.Threading.Thread.Sleep(1000);
                if (!client.Connected)
                {
                    if (this.onDisconnectCallback != null){  onDisconnectCallback("Couldnt connect to IP " + this.ip + ":"+ this.port); }
                }
                

                // Retries recurse into start(); reconnectCountdown is reset on each connect, so at
                // most 11 attempts (0 through 10) follow one another, each after a 30-second wait.
                // The failed socket is closed first, so a late connect cannot use it.
                if (!client.Connected && client.Available != 1 && reconnectCountdown <= reconnectCountdownMax)
                {
                    client.Close();
                    reconnectCountdown++;
                    log("Versuche neu zu verbinden. Versuch: " + reconnectCountdown + "/"+ reconnectCountdownMax);
                    log("Warte vorher " + reconnectCountdownWaittime + " Sekunden.");
                    System.Threading.Thread.Sleep(reconnectCountdownWaittime*1000);
                    start();
                }
                else if (reconnectCountdown > reconnectCountdownMax)
                {
                    if (client.Connected) client.Shutdown(SocketShutdown.Both);
                    client.Close();
                }
            }
            catch (Exception e)
            {
                // A FormatException from IPAddress.Parse or a socket error ends up here as a log
                // message, and start returns without trying again.
                log(e.ToString());
            }

        }
        void ConnectCallBack(IAsyncResult ar)
        {
            
            Socket sock = (Socket)ar.AsyncState;
            try
            {
                if (sock.Connected)
                {
                    log("Connected");
                    // Resetting the counter on a successful connect gives each later disconnect
                    // the full number of reconnect attempts.
                    reconnectCountdown = 0;
                    if (this.onConnectCallback != null)
                    {
                        onConnectCallback("Connected to IP " + this.ip + ":" + this.port);
                    }
                    SetupReceiveCallback(sock);
                }
                
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }
        }
        public void SetupReceiveCallback(Socket sock)
        {
            try
            {
                AsyncCallback receiveData = new AsyncCallback(ReceiveCallBack);
                
                // The socket is passed along as state, so ReceiveCallBack can end this receive and
                // post the next one on it.
                sock.BeginReceive(m_byBuff, 0, m_byBuff.Length, SocketFlags.None, receiveData, sock);
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }
        }
        void ReceiveCallBack(IAsyncResult ar)
        {
            Socket sock = (Socket) ar.AsyncState;
            try
            {
                // EndReceive returns 0 when the peer has closed the connection in an orderly way;
                // that case goes to the else branch.
                int received = sock.EndReceive(ar);
                if (received > 0)
                {
                    // ASCII decoding turns each byte above 127 into '?'.
                    string data = Encoding.ASCII.GetString(m_byBuff, 0, received);
                    onDataCallback(data);
                    SetupReceiveCallback(sock);
                }
                else { 
                    sock.Shutdown(SocketShutdown.Both);
                    sock.Close();
                    if (this.onDisconnectCallback != null)
                    {
                        onDisconnectCallback("Disconnect from IP " + this.ip + ":" + this.port);
                    }
                    // Reconnecting runs on this callback thread, so the retry sleeps in start
                    // block it.
                    start();
                }
            }
            catch (Exception)
            {
                // A reset connection is no longer connected and cannot be shut down.
                if (sock.Connected) sock.Shutdown(SocketShutdown.Both);
                sock.Close();
                if (this.onDisconnectCallback != null)
                {
                    onDisconnectCallback("Disconnect from IP " + this.ip + ":" + this.port);
                }
                start();

            }
        }

        
        
    }
}
