using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Programs.Tests
{
    public class NetzwerkleserTests
    {
        [Fact]
        public void Netzwerkleser_prints_chunks_reconnects_and_echoes_typed_lines()
        {
            var peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            int port = ((IPEndPoint)peer.LocalEndpoint).Port;
            using var leser = new Run("mono", $"{Run.Shipped("Netzwerkleser.exe")} 127.0.0.1 {port}");

            using (var first = peer.AcceptTcpClient())
            {
                leser.WaitFor("Connected to IP 127.0.0.1:" + port);
                first.GetStream().Write(Encoding.ASCII.GetBytes("4711\r"));
                leser.WaitFor("4711");
                // start() returns to the read loop after its one-second connect check, or after a retry's 30 s wait.
                leser.Type("getippt");
                leser.WaitFor("getippt", seconds: 45);
            }
            leser.WaitFor("Disconnect from IP 127.0.0.1:" + port);
            using (var second = peer.AcceptTcpClient())
                leser.WaitFor("Connected to IP 127.0.0.1:" + port, count: 2);

            peer.Stop();
        }
    }
}
