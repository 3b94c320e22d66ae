// Stand-in for the exchange's drop-copy server, which can't be had here. It is not the exchange:
// it answers DC_CLIENT's sign-on (2300), download requests (8000) and heartbeats (23506) for one
// segment, from the user it accepts and a CSV file of trades, with the wire rules DC_CLIENT checks:
// numbers in network byte order, length = 22 + body, MessageLength = body size, checksum = MD5 of
// the body.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using dropCopy;

namespace stubs
{
    public class ExchangeStub
    {
        string _segment;
        int _user;
        string _password;
        string _broker;
        int _streams;
        // Each line: stream, fill number, symbol, instrument (FO/CD/COM) or series (CM), expiry date
        // (ddMMMyyyy), strike, option type, buy/sell, quantity, price, account.
        List<string[]> _trades;
        Action<string> _log;
        TcpListener _listener;
        int _seq;

        public int Port { get; private set; }

        public ExchangeStub(int port, string segment, int user, string password, string broker, int streams,
            string tradesFile, Action<string> log)
        {
            Port = port;
            _segment = segment;
            _user = user;
            _password = password;
            _broker = broker;
            _streams = streams;
            _trades = File.ReadAllLines(tradesFile).Where(l => l.Trim() != string.Empty)
                .Select(l => l.Split(',').Select(f => f.Trim()).ToArray()).ToList();
            _log = log;
        }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, Port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient tcp = _listener.AcceptTcpClient();
                    new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
        }

        void Serve(TcpClient tcp)
        {
            try
            {
                using (tcp)
                {
                    NetworkStream stream = tcp.GetStream();
                    byte[] packet;
                    while ((packet = ReadPacket(stream)) != null)
                    {
                        byte[] body = new byte[packet.Length - 22];
                        Buffer.BlockCopy(packet, 22, body, 0, body.Length);
                        short code = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(body, 0));
                        if (code == 2300)
                            SignOn(stream, body);
                        else if (code == 0x1F40)
                            Download(stream, body);
                        else if (code == 23506)
                            _log("heartbeat");
                        else
                            _log("unknown transaction code " + code);
                    }
                }
            }
            catch (IOException)
            {
                // The client went away.
            }
        }

        static byte[] ReadPacket(Stream stream)
        {
            byte[] head = ReadExactly(stream, 2);
            if (head == null)
                return null;
            int length = (head[0] << 8) | head[1];
            if (length < 24)
                return null;
            byte[] rest = ReadExactly(stream, length - 2);
            if (rest == null)
                return null;
            byte[] packet = new byte[length];
            Buffer.BlockCopy(head, 0, packet, 0, 2);
            Buffer.BlockCopy(rest, 0, packet, 2, rest.Length);
            return packet;
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                    return null;
                read += n;
            }
            return buffer;
        }

        void SignOn(Stream stream, byte[] body)
        {
            if (_segment == "NSECM")
            {
                DC_CM_SIGNON signon = Variables.RawDeserialize<DC_CM_SIGNON>(body);
                signon.hd = SignOnAnswer(signon.hd, signon.UserId, signon.Password, signon.BrokerId);
                signon.hd.MessageLength = IPAddress.HostToNetworkOrder((short)Marshal.SizeOf(typeof(DC_CM_SIGNON)));
                Send(stream, Variables.RawSerialize(signon));
            }
            else
            {
                DC_FO_SIGNON_IN signon = Variables.RawDeserialize<DC_FO_SIGNON_IN>(body);
                signon.hd = SignOnAnswer(signon.hd, signon.UserId, signon.Password, signon.BrokerId);
                signon.hd.MessageLength = IPAddress.HostToNetworkOrder((short)Marshal.SizeOf(typeof(DC_FO_SIGNON_IN)));
                Send(stream, Variables.RawSerialize(signon));
            }
        }

        DC_HEAD SignOnAnswer(DC_HEAD hd, int userId, byte[] password, byte[] broker)
        {
            int user = IPAddress.NetworkToHostOrder(userId);
            short error = 0;
            if (user != _user || Encoding.ASCII.GetString(password).Trim() != _password)
                error = 16006;
            else if (Encoding.ASCII.GetString(broker).Trim() != _broker)
                error = 16041;
            _log("sign-on user " + user + (error == 0 ? " accepted" : " refused " + error));

            hd.TransactionCode = IPAddress.HostToNetworkOrder((short)2301);
            hd.ErrorCode = IPAddress.HostToNetworkOrder(error);
            // NSEFO and NSECOM read the stream count as the raw byte AlphaChar[0]; NSECM and NSECD
            // read the ASCII digit AlphaChar[1].
            if (_segment == "NSEFO" || _segment == "NSECOM")
                hd.AlphaChar = new byte[] { (byte)_streams, (byte)' ' };
            else
                hd.AlphaChar = Encoding.ASCII.GetBytes(_streams.ToString().PadLeft(2, '0'));
            return hd;
        }

        void Download(Stream stream, byte[] body)
        {
            DC_MESSAGE_DOWNLOAD request = Variables.RawDeserialize<DC_MESSAGE_DOWNLOAD>(body);
            int streamNo = _segment == "NSEFO"
                ? request.hd.AlphaChar[0]
                : int.Parse(Encoding.ASCII.GetString(request.hd.AlphaChar));
            ulong after = BigEndian(request.SequenceNumber);

            // A trade's 8-byte timestamp is its line number in the trades file, so it grows with
            // each trade and a request only gets the trades after the timestamp it carries.
            int sent = 0;
            for (int i = 0; i < _trades.Count; i++)
            {
                ulong timestamp = (ulong)(i + 1);
                if (int.Parse(_trades[i][0]) == streamNo && timestamp > after)
                {
                    Send(stream, TradeConfirmation(_trades[i], timestamp));
                    sent++;
                }
            }
            _log("download stream " + streamNo + " after " + after + ": " + sent + " trades");
        }

        byte[] TradeConfirmation(string[] trade, ulong timestamp)
        {
            int fill = int.Parse(trade[1]);
            short buySell = short.Parse(trade[7]);
            int quantity = int.Parse(trade[8]);
            // FO and CM prices are in paise; CD and COM prices carry seven decimals.
            double scale = _segment == "NSECD" || _segment == "NSECOM" ? 10000000d : 100d;
            int price = (int)Math.Round(double.Parse(trade[9], CultureInfo.InvariantCulture) * scale);
            int activityTime = Seconds(DateTime.Now);

            if (_segment == "NSECM")
            {
                DC_CM_TRADE_CONFIRMATION cm = Variables.RawDeserialize<DC_CM_TRADE_CONFIRMATION>(
                    new byte[Marshal.SizeOf(typeof(DC_CM_TRADE_CONFIRMATION))]);
                cm.hd = TradeHeader(cm.hd, timestamp, Marshal.SizeOf(typeof(DC_CM_TRADE_CONFIRMATION)));
                cm.BrokerNumber = Text(_broker, 5);
                cm.TraderNum = IPAddress.HostToNetworkOrder(_user);
                cm.AccountNum = Text(trade[10], 10);
                cm.BuySell = IPAddress.HostToNetworkOrder(buySell);
                cm.FillNumber = IPAddress.HostToNetworkOrder(fill);
                cm.FillQty = IPAddress.HostToNetworkOrder(quantity);
                cm.FillPrice = IPAddress.HostToNetworkOrder(price);
                cm.ActivityTime = IPAddress.HostToNetworkOrder(activityTime);
                cm.Symbol = Text(trade[2], 10);
                cm.Series = Text(trade[3], 2);
                cm.BookType = IPAddress.HostToNetworkOrder((short)1);
                return Variables.RawSerialize(cm);
            }

            DC_FO_TRADE_CONFIRMATION fo = Variables.RawDeserialize<DC_FO_TRADE_CONFIRMATION>(
                new byte[Marshal.SizeOf(typeof(DC_FO_TRADE_CONFIRMATION))]);
            fo.hd = TradeHeader(fo.hd, timestamp, Marshal.SizeOf(typeof(DC_FO_TRADE_CONFIRMATION)));
            fo.BrokerId = Text(_broker, 5);
            fo.TraderNum = IPAddress.HostToNetworkOrder(_user);
            fo.AccountNum = Text(trade[10], 10);
            fo.Participant = Text(string.Empty, 12);
            fo.BuySell = IPAddress.HostToNetworkOrder(buySell);
            fo.FillNumber = IPAddress.HostToNetworkOrder(fill);
            fo.FillQty = IPAddress.HostToNetworkOrder(quantity);
            fo.FillPrice = IPAddress.HostToNetworkOrder(price);
            fo.ActivityTime = IPAddress.HostToNetworkOrder(activityTime);
            fo.SEC_INFO.InstrumentName = Text(trade[3], 6);
            fo.SEC_INFO.Symbol = Text(trade[2], 10);
            fo.SEC_INFO.ExpiryDate = IPAddress.HostToNetworkOrder(
                Seconds(DateTime.ParseExact(trade[4], "ddMMMyyyy", CultureInfo.InvariantCulture)));
            fo.SEC_INFO.StrikePrice = IPAddress.HostToNetworkOrder(
                (int)Math.Round(double.Parse(trade[5], CultureInfo.InvariantCulture) * scale));
            fo.SEC_INFO.OptionType = Text(trade[6], 2);
            fo.BookType = (byte)'1';
            return Variables.RawSerialize(fo);
        }

        DC_HEAD TradeHeader(DC_HEAD hd, ulong timestamp, int size)
        {
            hd.TransactionCode = IPAddress.HostToNetworkOrder((short)2222);
            hd.UserID = IPAddress.HostToNetworkOrder(_user);
            hd.TimeStamp1 = BitConverter.GetBytes(timestamp).Reverse().ToArray();
            hd.MessageLength = IPAddress.HostToNetworkOrder((short)size);
            return hd;
        }

        void Send(Stream stream, byte[] body)
        {
            Packet_read header = new Packet_read();
            header.length = IPAddress.HostToNetworkOrder((short)(22 + body.Length));
            header.SequenceNumber = IPAddress.HostToNetworkOrder(Interlocked.Increment(ref _seq));
            header.Checksum = Variables.GetCheckSum(body);
            byte[] packet = Variables.RawSerialize(header).Concat(body).ToArray();
            lock (stream)
            {
                stream.Write(packet, 0, packet.Length);
            }
        }

        static ulong BigEndian(byte[] bytes)
        {
            return BitConverter.ToUInt64(bytes.Reverse().ToArray(), 0);
        }

        // Seconds since 01-01-1980, the exchange's time base.
        static int Seconds(DateTime time)
        {
            return (int)(time - new DateTime(1980, 1, 1)).TotalSeconds;
        }

        static byte[] Text(string value, int size)
        {
            return Encoding.ASCII.GetBytes(value.PadRight(size).Substring(0, size));
        }
    }
}
