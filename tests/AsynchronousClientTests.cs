/*
 * Checks the TCP client against a loopback TcpListener that plays the server. One test sends
 * length-prefixed packets in chunks that don't match packet boundaries and expects each whole
 * packet back. The other expects a refused connect and a server-side close to be reported through
 * the client's events. Each BlockingCollection lets an assertion wait up to five seconds for the
 * client's callback.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TCP_Client;
using Xunit;

namespace tests
{
    public class AsynchronousClientTests
    {
        /// <summary>
        /// The prefix is the big-endian packet length and counts its own two bytes: Packet(300, 2)
        /// starts 1, 44 and then carries 298 bytes of 2.
        /// </summary>
        static byte[] Packet(int length, byte fill)
        {
            byte[] packet = Enumerable.Repeat(fill, length).ToArray();
            packet[0] = (byte)(length >> 8);
            packet[1] = (byte)length;
            return packet;
        }

        [Fact]
        public void CutsTheStreamIntoWholePackets()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            BlockingCollection<byte[]> received = new BlockingCollection<byte[]>();
            AsynchronousClient client = new AsynchronousClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            client.OnDataReceivedEvent += data => received.Add(data);
            client.Connect();
            using (TcpClient server = listener.AcceptTcpClient())
            {
                NetworkStream stream = server.GetStream();
                byte[] first = Packet(30, 1), second = Packet(300, 2), third = Packet(62, 3);
                // Two packets in one write must be split, and the third is cut after 25 bytes with
                // a pause, so the client has to hold a partial packet until its other 37 bytes
                // come.
                byte[] together = first.Concat(second).ToArray();
                stream.Write(together, 0, together.Length);
                stream.Write(third, 0, 25);
                stream.Flush();
                Thread.Sleep(100);
                stream.Write(third, 25, third.Length - 25);

                foreach (byte[] expected in new[] { first, second, third })
                {
                    // Packets must come out whole and in the order they were sent.
                    Assert.True(received.TryTake(out byte[] packet, 5000));
                    Assert.Equal(expected, packet);
                }
            }
            client.Dispose();
            listener.Stop();
        }

        [Fact]
        public void ReportsARefusedConnectionAndAServerThatCloses()
        {
            BlockingCollection<string> events = new BlockingCollection<string>();
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The port is freed before connecting, so the first client finds no listener there.
            listener.Stop();
            AsynchronousClient refused = new AsynchronousClient("127.0.0.1", port);
            refused.OnConnectEvent += (status, message) => events.Add("connect " + status);
            refused.Connect();
            Assert.True(events.TryTake(out string connect, 5000));
            Assert.Equal("connect False", connect);

            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            AsynchronousClient client = new AsynchronousClient("127.0.0.1", port);
            client.OnErrorEvent += message => events.Add("error " + message);
            client.Connect();
            // Closing the accepted connection at once must surface as an error event.
            listener.AcceptTcpClient().Close();
            Assert.True(events.TryTake(out string error, 5000));
            Assert.StartsWith("error ", error);
            client.Dispose();
            listener.Stop();
        }
    }
}
