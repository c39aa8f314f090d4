/*
 * Drives the network reader program against a listener on a free loopback port. The test checks a
 * failed first attempt, a connection that shows received data and typed lines, a graceful
 * disconnect with the retry count reset, an abortive reset, and a reconnect after each one.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Programs.Tests
{
    public class NetzwerkleserTests
    {
        [Fact]
        public void Netzwerkleser_prints_chunks_reconnects_and_echoes_typed_lines()
        {
            // Port 0 lets the OS pick a free port. The port is released again, so the program's
            // first connect fails until peer starts.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var peer = new TcpListener(IPAddress.Loopback, port);
            using var leser = new Run("mono", $"{Run.Shipped("Netzwerkleser.exe")} 127.0.0.1 {port}");
            // Nobody listens yet: the first attempt fails and the retry waits 30 s.
            leser.WaitFor("Versuch: 1/10");
            peer.Start();

            using (var first = peer.AcceptTcpClient())
            {
                leser.WaitFor("Connected to IP 127.0.0.1:" + port);
                // The data ends with a carriage return, and the test then waits for the digits to
                // show up in the program's output.
                first.GetStream().Write(Encoding.ASCII.GetBytes("4711\r"));
                leser.WaitFor("4711");
                leser.Type("getippt");
                leser.WaitFor("getippt");
                peer.Stop();
            }
            leser.WaitFor("Disconnect from IP 127.0.0.1:" + port);
            // The connection reset the count: the next failed attempt is the first again.
            leser.WaitFor("Versuch: 1/10", count: 2);
            peer.Start();
            using (var second = peer.AcceptTcpClient())
            {
                // The 45 s cover the 30 s wait before the retry.
                leser.WaitFor("Connected to IP 127.0.0.1:" + port, count: 2, seconds: 45);
                Thread.Sleep(1500);
                // A zero linger timeout makes Close reset the connection instead of closing it
                // gracefully.
                second.Client.Close(0);
            }
            // A reset connection is reported and connected again.
            leser.WaitFor("Disconnect from IP 127.0.0.1:" + port, count: 2);
            // peer is still listening, so the program's reconnect is accepted here.
            using (var third = peer.AcceptTcpClient())
                leser.WaitFor("Connected to IP 127.0.0.1:" + port, count: 3);

            peer.Stop();
        }
    }
}
