using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using dropCopy;
using Xunit;

namespace tests
{
    public class DropCopyTests
    {
        // stream, fill number, symbol, instrument, expiry, strike, option type, buy/sell, quantity, price, account
        static readonly string[] FoTrades =
        {
            "1,101,NIFTY,FUTIDX,31DEC2026,0,XX,1,50,21500.25,ACC1",
            "1,102,NIFTY,OPTIDX,31DEC2026,21000,CE,2,75,120.50,ACC2",
            "2,103,BANKNIFTY,FUTIDX,31DEC2026,0,XX,1,15,48000,ACC3",
        };

        [Fact]
        public void SignsOnAndDownloadsEveryStreamToTheRawFile()
        {
            using (Session session = new Session("NSEFO", 2, FoTrades))
            {
                session.Connect();
                session.WaitForDownloads(2);

                Assert.Contains(session.Messages, m => m.StartsWith("Login Success"));
                // The first connect asks each stream for trades after 0. Stream 1 holds fills 101
                // and 102, and stream 2 holds fill 103.
                Assert.Equal(new[] { "download stream 1 after 0: 2 trades", "download stream 2 after 0: 1 trades" },
                    session.Downloads());

                DC_CLIENT.writefile();
                byte[] raw = File.ReadAllBytes(session.DataFile("NSEFO", ".dat"));
                int fills = 0;
                // Each record starts with its total length as a big-endian short, which the loop
                // adds to reach the next record. The trade body starts after the 22-byte packet
                // header.
                for (int offset = 0; offset < raw.Length; offset += (raw[offset] << 8) | raw[offset + 1])
                {
                    DC_FO_TRADE_CONFIRMATION trade = Variables.RawDeserialize<DC_FO_TRADE_CONFIRMATION>(
                        raw.Skip(offset + 22).Take(Marshal.SizeOf(typeof(DC_FO_TRADE_CONFIRMATION))).ToArray());
                    // Only records with code 2222 count. Fills come back as 101, 102 and 103 in
                    // order, so the first one, with fills at 1, must be 101.
                    if (IPAddress.NetworkToHostOrder(trade.hd.TransactionCode) == 2222)
                    {
                        fills++;
                        Assert.Equal(100 + fills, IPAddress.NetworkToHostOrder(trade.FillNumber));
                    }
                }
                Assert.Equal(3, fills);
            }
        }

        [Fact]
        public void RefusedSignOnShowsTheExchangeError()
        {
            using (Session session = new Session("NSEFO", 1, FoTrades))
            {
                session.Connect("wrong");
                Session.WaitFor(() => session.Messages.Any(m => m.Contains("16006 := ERR_INVALID_SIGNON")));
                Assert.Empty(session.Downloads());
            }
        }

        // A sign-on answer whose checksum or length breaks the wire rules does not log in.
        [Theory]
        [InlineData(0, "Checksum mismatch")]
        [InlineData(2, "packet length mismatch")]
        public void SignOnAnswerBreakingTheWireRulesIsRefused(int extraLength, string expected)
        {
            TcpListener exchange = new TcpListener(IPAddress.Loopback, 0);
            exchange.Start();
            ConcurrentQueue<string> messages = new ConcurrentQueue<string>();
            LogWriter.WriteLog("test sign-on " + expected);
            DC_CLIENT client = new DC_CLIENT(Session.User, "secret", Session.Broker, "127.0.0.1",
                ((IPEndPoint)exchange.LocalEndpoint).Port, "NSEFO");
            client.clMessage += messages.Enqueue;
            client.connect();
            using (TcpClient connection = exchange.AcceptTcpClient())
            {
                NetworkStream stream = connection.GetStream();
                stream.Read(new byte[300], 0, 300);
                int size = Marshal.SizeOf(typeof(DC_FO_SIGNON_IN));
                DC_FO_SIGNON_IN answer = Variables.RawDeserialize<DC_FO_SIGNON_IN>(new byte[size]);
                answer.hd.TransactionCode = IPAddress.HostToNetworkOrder((short)2301);
                answer.hd.AlphaChar = new byte[] { 1, 32 };
                answer.hd.MessageLength = IPAddress.HostToNetworkOrder((short)size);
                byte[] body = Variables.RawSerialize(answer);
                Packet_read header = new Packet_read();
                // With extraLength 0 the length is right but the checksum is 16 zero bytes. With 2
                // the checksum matches, but the header length and the bytes sent run 2 past 22
                // plus MessageLength.
                header.length = IPAddress.HostToNetworkOrder((short)(22 + size + extraLength));
                header.Checksum = extraLength == 0 ? new byte[16] : Variables.GetCheckSum(body);
                byte[] packet = Variables.RawSerialize(header).Concat(body).Concat(new byte[extraLength]).ToArray();
                stream.Write(packet, 0, packet.Length);

                Session.WaitFor(() => messages.Any(m => m.StartsWith(expected)));
                Assert.False(client.IsLogin);
            }
            client.client.Dispose();
            exchange.Stop();
        }

        // The timers serve the client that logged in last, and stop when it is disposed.
        [Fact]
        public void HeartbeatIsSentByTheTimerOnceTheThresholdPasses()
        {
            using (Session session = new Session("NSECM", 1))
            {
                session.Connect();
                session.WaitForDownloads(1);
                Assert.DoesNotContain("heartbeat", session.Requests);

                // Raising the static timereq to 24500 must make the running timer send exactly one
                // heartbeat.
                DC_CLIENT.timereq = 24500;
                Session.WaitFor(() => session.Requests.Count(r => r == "heartbeat") == 1);

                // A second client logs in after the first socket closes, and the same raised value
                // must bring a second heartbeat.
                session.Client.client.Dispose();
                DC_CLIENT second = new DC_CLIENT(Session.User, "secret", Session.Broker, "127.0.0.1",
                    session.Exchange.Port, "NSECM");
                second.connect();
                Session.WaitFor(() => second.IsLogin);
                DC_CLIENT.timereq = 24500;
                Session.WaitFor(() => session.Requests.Count(r => r == "heartbeat") == 2);

                // Once that client is disposed, raising timereq again sends nothing within 2.5
                // seconds.
                second.Dispose();
                DC_CLIENT.timereq = 24500;
                Thread.Sleep(2500);
                Assert.Equal(2, session.Requests.Count(r => r == "heartbeat"));
            }
        }

        // The first trade's fields, by their column in the segment's trade file.
        [Theory]
        [InlineData("NSEFO", "1,201,NIFTY,OPTIDX,31DEC2026,21000,CE,1,50,120.25,ACC1",
            "0=201 2=OPTIDX 3=NIFTY 4=31DEC2026 5=21000 6=CE 13=1 14=50 15=120.25 17=ACC1")]
        [InlineData("NSECM", "1,201,INFY,EQ,,,,2,100,1500.5,ACC1",
            "0=201 2=INFY 3=EQ 10=2 11=100 12=1500.50 14=ACC1")]
        [InlineData("NSECD", "1,201,USDINR,OPTCUR,29DEC2026,84.5,PE,2,10,83.2525,ACC1",
            "0=201 2=OPTCUR 3=USDINR 4=29DEC2026 5=84.5000 6=PE 13=2 14=10 15=83.2525 17=ACC1")]
        [InlineData("NSECOM", "1,201,GOLDM,FUTCOM,05JAN2027,0,XX,1,3,71.5,ACC1",
            "0=201 2=FUTCOM 3=GOLDM 4=05JAN2027 5= 6= 13=1 14=3 15=71.50 17=ACC1")]
        public void TradeFileHoldsOneLinePerTradeInTheSegmentsFormat(string segment, string trade, string fields)
        {
            // Substring(5) drops "1,201", so "1,201,INFY,..." becomes "1,202,INFY,...": the same
            // trade with fill 202.
            string second = "1,202" + trade.Substring(5);
            using (Session session = new Session(segment, 1, trade, second))
            {
                session.Connect();
                session.WaitForDownloads(1);
                DC_CLIENT.readwrite();

                // Two letters of the segment name the file: NSEFO gives TradeFO, NSECM TradeCM,
                // NSECD TradeCD and NSECOM TradeCO.
                string[] lines = File.ReadAllLines(session.DataFile("Trade" + segment.Substring(3, 2), ".txt"));
                Assert.Equal(new[] { "201", "202" }, lines.Select(l => l.Split(',')[0].Trim()));
                string[] columns = lines[0].Split(',');
                // Each pair is column=value against the trimmed column. The cases show each
                // segment's format: 1500.5 is written as 1500.50 for NSECM, 84.5 as 84.5000 for
                // NSECD, and strike 0 and type XX are left empty for NSECOM.
                foreach (string field in fields.Split(' '))
                {
                    string[] pair = field.Split('=');
                    Assert.Equal(pair[1], columns[int.Parse(pair[0])].Trim());
                }
            }
        }

        [Fact]
        public void RestartAppendsEachTradeOnceAndAsksForTradesAfterTheLastOne()
        {
            using (Session session = new Session("NSEFO", 2, FoTrades))
            {
                session.Connect();
                session.WaitForDownloads(2);
                DC_CLIENT.readwrite();
                // A second pass over the same data must add no lines.
                DC_CLIENT.readwrite();

                // A second Connect resets the statics in the same folder, so it stands for a
                // restart.
                session.Connect();
                session.WaitForDownloads(2);
                DC_CLIENT.readwrite();

                // After the restart both streams are asked for trades after 3 and return none,
                // while the file keeps each fill once.
                Assert.Equal(new[] { "download stream 1 after 3: 0 trades", "download stream 2 after 3: 0 trades" },
                    session.Downloads().Skip(2));
                string[] lines = File.ReadAllLines(session.DataFile("TradeFO", ".txt"));
                Assert.Equal(new[] { "101", "102", "103" }, lines.Select(l => l.Split(',')[0].Trim()));
            }
        }
    }
}
