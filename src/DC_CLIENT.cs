/*
 * Runs a TCP client session that signs on, sends one download request per stream count found in
 * the sign-on reply, sends heartbeats, and turns received trade packets into text lines. Each
 * received chunk is queued in a static buffer. A 10-second timer starts a background worker that
 * appends that queue to a raw .dat file, parses the file from a saved byte offset, and appends the
 * active segment's trade lines to the day's trade files. After each pass, the offset is saved with
 * the timestamp record in a timestamp file. The constructor and each download request reload that
 * file, so parsing resumes where it stopped. The buffer, segment, file names, offset and timers
 * are static, so all instances share them and the last constructor or login to set them wins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections.Concurrent;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Configuration;
using System.ComponentModel;
using System.Timers;

namespace dropCopy
{
    /// <summary>
    /// The expected order is: construct, call connect(), and wait for the sign-on reply. Timers,
    /// download requests and trade file output only start after that reply passes its checks in
    /// Tclient_OnDataReceivedEvent.
    /// </summary>
    public class DC_CLIENT
    {
        public delegate void ClassMessage(string message);
        /// <summary>
        /// Holds raw chunks from the socket callback until writefile drains them. The socket thread
        /// adds chunks and the worker thread removes them, which is why a concurrent queue is used.
        /// It is created on the first chunk received.
        /// </summary>
        public static ConcurrentQueue<byte[]> _rcvdBuffer;
        int _userid;
        string _password;
        string _BrokerId;
        /// <summary>
        /// Static because the static readwrite pass branches on it. Only "NSEFO", "NSECM", "NSECD"
        /// and "NSECOM" are matched. Any other value gets no sign-on handling, no trade output and
        /// an empty sign-in packet.
        /// </summary>
        public static string _Segment;
        int _port;
        string _IP;
        /// <summary>
        /// Set from the sign-on reply and used as the upper bound of the download request loop.
        /// connect() resets it to 0.
        /// </summary>
        public int NoOfStreams;
        /// <summary>
        /// Byte offset in RawFileName up to which packets have been parsed. readData advances it,
        /// readwrite saves it, and the constructor and GetTimeStamp restore it from the timestamp
        /// file.
        /// </summary>
        public static long pos = 0;
        private static System.Timers.Timer heartbeatTimer;
        private static System.Timers.Timer fileTimer;
        private static object _syncObject = new object();
        /// <summary>
        /// Milliseconds counted since the last heartbeat was sent. The heartbeat timer adds to it
        /// and sendheartBeat resets it.
        /// </summary>
        public static long timereq;
        /// <summary>
        /// False until a sign-on reply passes its error, length and checksum checks. While false,
        /// each incoming chunk is inspected for that reply.
        /// </summary>
        public bool IsLogin;
        public bool IsConected;
        Thread _fileThread;
        Thread _heartbeatThread;
        public TCP_Client.AsynchronousClient client;
        public static string _Path;
        private BackgroundWorker bw;
        /// <summary>
        /// These four paths are built once in the constructor from the data path, the segment and
        /// the construction date. They are not rebuilt if the process runs past midnight.
        /// </summary>
        public static string TradeFileName;
        public static string TimeStampFileName;
        public static string RawFileName;
        public static string SecondTradeFileName;
        public event ClassMessage clMessage;
        #region TIMER events

        /// <summary>
        /// The timers are static. Timers left by an earlier client still call that client, so a
        /// login disposes them and creates new ones for this client.
        /// </summary>
        private void SetTimer()
        {
            heartbeatTimer?.Dispose();
            fileTimer?.Dispose();
            // Create a timer with a one second interval.
            // This 1-second tick drives the heartbeat counter.
            heartbeatTimer = new System.Timers.Timer(1000);
            // Hook up the Elapsed event for the timer. 
            heartbeatTimer.Elapsed += HeartbeatTimer_Elapsed;
            // AutoReset keeps the event firing every second instead of once.
            heartbeatTimer.AutoReset = true;
            heartbeatTimer.Enabled = true;

            // A pass that takes longer than 10 seconds makes the next tick find the worker busy,
            // so that tick is skipped rather than queued.
            fileTimer = new System.Timers.Timer(10000);
            // Hook up the Elapsed event for the timer. 
            fileTimer.Elapsed += FileTimer_Elapsed;
            fileTimer.AutoReset = true;
            fileTimer.Enabled = true;
        }
        private void FileTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // _fileThread is never assigned in this class, so the thread check always passes. The
            // worker's busy state and the started flag are what gate the pass.
            if (_fileThread == null || (_fileThread.ThreadState != ThreadState.Running))
            {
                // IsBusy stays true until DoWork returns, so this worker never overlaps itself.
                // readwrite's lock also serialises a pass against any direct call.
                if (!bw.IsBusy)
                {
                    if (!Variables.started)
                    {
                        bw.RunWorkerAsync();
                    }
                }
            }
        }

        private void HeartbeatTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Worked example: after a reset to 0, ticks 1 to 25 bring the count to 25000, which is
            // not above the limit. Tick 26 reaches 26000 and starts a heartbeat, so one is sent
            // about every 26 seconds.
            DC_CLIENT.timereq += 1000;
            if (DC_CLIENT.timereq > 25000)
            {
                // Only one heartbeat thread is started at a time. If the count stays above the
                // limit because nothing was sent (not connected or not logged in), every later
                // tick tries again.
                if (_heartbeatThread == null || (_heartbeatThread.ThreadState != ThreadState.Running))
                {
                    _heartbeatThread = new Thread(new ThreadStart(sendheartBeat));
                    _heartbeatThread.IsBackground = true;
                    _heartbeatThread.Start();
                }
            }
        }

        #endregion
        /// <summary>
        /// Only stores settings, builds file names, resets shared counters and lists, and restores
        /// the saved offset. No network activity happens until connect() is called.
        /// </summary>
        public DC_CLIENT(int user, string pass, string broker, string ip, int port, string Seg)
        {
            try
            {
                _Path = LogWriter.GetDataPath();
                _userid = user;
                _password = pass;
                _BrokerId = broker;
                Variables.MemberId = broker;
                _Segment = Seg;
                // The two letters at index 3 of the segment name the files. For "NSEFO" they are
                // "FO", giving <path>\TradeFO_ddMMyyyy.txt and <path>\TradeFO1_ddMMyyyy.txt. For
                // "NSECOM" they are "CO". A segment shorter than five characters makes Substring
                // throw here, and the catch below only logs it.
                SecondTradeFileName = _Path + "\\Trade" + _Segment.Substring(3, 2) + "1_" + DateTime.Now.ToString("ddMMyyyy") +
                           ".txt";
                TradeFileName = _Path + "\\Trade" + _Segment.Substring(3, 2) + "_" + DateTime.Now.ToString("ddMMyyyy") + ".txt";
                TimeStampFileName = _Path + "\\Trade_Time_" + _Segment.Substring(3, 2) + DateTime.Now.ToString("ddMMyyyy") + ".dat";
                // Unlike the trade files, the raw file uses the full segment name, for example
                // <path>\NSEFO_ddMMyyyy.dat. writefile appends to it and readData parses it.
                RawFileName = _Path + "\\" + _Segment + "_" + DateTime.Now.Date.ToString("ddMMyyyy") + ".dat";


                bool file = System.Configuration.ConfigurationManager.AppSettings["FILE"] == "Y";
                _IP = ip;
                _port = port;
                // Resets the outgoing packet counter, so the first packet this client sends
                // carries sequence number 1, because every builder increments before use.
                Variables.seq = 0;
                Variables.Received = 0;

                IsLogin = false;

                // Runs readwrite off the timer thread. The completed handler clears
                // Variables.started once the pass is over.
                bw = new System.ComponentModel.BackgroundWorker();
                bw.WorkerSupportsCancellation = true;

                bw.DoWork += new System.ComponentModel.DoWorkEventHandler(this.Bw_DoWork);
                bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.Bw_RunWorkerCompleted);

                // Gives the timestamp record an 8-byte buffer when none has been filled yet, so
                // readwrite can always serialise it.
                if (Variables.TimeStamp1.TimeStamp1 == null)
                {
                    Variables.TimeStamp1 = new TimeStamp();
                    Variables.TimeStamp1.TimeStamp1 = new byte[8];
                }

                // The shared trade lists are reused if present and emptied, so trades collected
                // for an earlier client are not appended to this client's files.
                if (Variables.NseFOTrade == null)
                {
                    Variables.NseFOTrade = new List<Trades>();
                }
                else
                {
                    Variables.NseFOTrade.Clear();
                }
                if (Variables.NseCMTrade == null)
                {
                    Variables.NseCMTrade = new List<TradesCM>();
                }
                else
                {
                    Variables.NseCMTrade.Clear();
                }
                if (Variables.NseCDTrade == null)
                {
                    Variables.NseCDTrade = new List<TradesCD>();
                }
                else
                {
                    Variables.NseCDTrade.Clear();
                }
                if (Variables.NseCOMTrade == null)
                {
                    Variables.NseCOMTrade = new List<TradesCOM>();
                }
                else
                {
                    Variables.NseCOMTrade.Clear();
                }
                // When a timestamp file exists for this segment and day, the saved record and
                // parse offset are restored. Parsing then continues after the packets already
                // turned into trades instead of reading the raw file again from byte 0.
                if (File.Exists(TimeStampFileName))
                {
                    Variables.TimeStamp1 = Variables.RawDeserialize<TimeStamp>(File.ReadAllBytes(TimeStampFileName));
                    pos = Variables.TimeStamp1.POS;
                }
            }
            catch (Exception e)
            {
                // Any failure is only logged. Fields assigned after the failing step keep their
                // defaults (for example, the worker may still be null).
                LogWriter.Log(e);
            }
        }
        // Calls when background worker has been completed
        private void Bw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Clears the flag set at the end of DoWork, so FileTimer_Elapsed can start the next
            // pass.
            Variables.started = false;
        }

        // This function is calling when background worker is procesing
        private void Bw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // readwrite runs synchronously on the worker thread. The flag is only raised after the
            // pass returns and is cleared again by the completed handler.
            readwrite();
            Variables.started = true;
        }
        #region connect and login
        /// <summary>
        /// Resets the stream count so no download requests go out until a new sign-on reply sets
        /// it. Handlers are attached before Connect so an early connect or data callback is not
        /// lost. A failure to connect is reported through setmessage rather than thrown.
        /// </summary>
        public void connect()
        {
            NoOfStreams = 0;
            client = new TCP_Client.AsynchronousClient(_IP, _port);
            client.OnConnectEvent += Tclient_OnConnectEvent;
            client.OnErrorEvent += Client_OnErrorEvent;
            client.OnDataReceivedEvent += Tclient_OnDataReceivedEvent;
            try
            {
                client.Connect();
            }
            catch (Exception es)
            {
                setmessage(es.Message);
            }
        }

        /// <summary>
        /// Socket errors are only reported. IsConected and IsLogin are left as they are.
        /// </summary>
        private void Client_OnErrorEvent(string errormessage)
        {
            setmessage("Error Message : " + errormessage);
        }

        /// <summary>
        /// Every chunk is queued for the raw file, whether or not login has happened. Before login,
        /// the chunk is also read as a packet with a 22-byte header and checked for a sign-on reply
        /// with transaction code 2301.
        /// </summary>
        private void Tclient_OnDataReceivedEvent(byte[] data)
        {
            try
            {
                // Created lazily on the first chunk. Being static, the queue carries over to later
                // instances.
                if (_rcvdBuffer == null)
                {
                    _rcvdBuffer = new ConcurrentQueue<byte[]>();
                    _rcvdBuffer.Enqueue(data);
                }
                else
                {
                    _rcvdBuffer.Enqueue(data);
                }
                // Only counts chunks. It is reset to 0 by each constructor.
                Variables.Received++;
                // After login, chunks are only queued here; all trade parsing happens later in
                // readData from the raw file. The sign-on reply itself is also queued, so it is
                // written to the raw file too.
                if (!IsLogin)
                {
                    // The chunk is treated as one whole packet that starts with the 22-byte
                    // header.
                    PacketRes packet = Variables.RawDeserialize<PacketRes>(data);
                    short TransactionCode;

                    if (_Segment == "NSEFO")
                    {
                        // Header fields arrive in network byte order and must be swapped before
                        // comparing with 2301.
                        TransactionCode = IPAddress.NetworkToHostOrder(packet.TransactionCode);
                            if (TransactionCode == 2301)
                            {
                                // The body after the 22-byte header is copied into a buffer the
                                // size of the sign-on structure. A shorter body leaves the tail of
                                // the buffer zero. Any bytes beyond the structure's size are not
                                // copied.
                                byte[] signinbyte = new byte[Marshal.SizeOf(typeof(DC_FO_SIGNON_IN))];
                                if (data.Length < Marshal.SizeOf(typeof(DC_FO_SIGNON_IN)) + 22)
                                {
                                    Buffer.BlockCopy(data, 22, signinbyte, 0, data.Length - 22);
                                }
                                else
                                {
                                    Buffer.BlockCopy(data, 22, signinbyte, 0, Marshal.SizeOf(typeof(DC_FO_SIGNON_IN)));
                                }

                                DC_FO_SIGNON_IN signin = Variables.RawDeserialize<DC_FO_SIGNON_IN>(signinbyte);
                                // A non-zero error code stops the login and is shown with its text
                                // from GetMessage.
                                if (IPAddress.NetworkToHostOrder(signin.hd.ErrorCode) == 0)
                                {
                                    // The outer length counts the 22-byte header and the inner
                                    // length does not. For example, an outer length of 122 must
                                    // pair with a MessageLength of 100.
                                    if (IPAddress.NetworkToHostOrder(packet.length) - 22 == IPAddress.NetworkToHostOrder(signin.hd.MessageLength))
                                    {
                                        // Both checksums are compared as lowercase hex strings.
                                        // The local one is computed over the copied body buffer,
                                        // including any zero tail left by a short packet.
                                        if (BitConverter.ToString(packet.Checksum).Replace("-", "").ToLowerInvariant() == BitConverter.ToString(Variables.GetCheckSum(signinbyte)).Replace("-", "").ToLowerInvariant())
                                        {
                                            // For this segment the stream count is the raw value
                                            // of the first AlphaChar byte. For example, byte 3
                                            // gives 3 streams.
                                            NoOfStreams = Convert.ToInt32(signin.hd.AlphaChar[0]);
                                            IsLogin = true;
                                            // Timers start only after a successful login. SetTimer
                                            // replaces any timers left by an earlier login.
                                            SetTimer();
                                            setmessage("Login Success");
                                            try
                                            {
                                                // Wrapped separately so a failed download request is
                                                // reported while the login still counts as
                                                // successful.
                                                SendDownloadRequest();
                                            }
                                            catch (Exception es)
                                            {
                                                setmessage(es.Message);
                                            }
                                        }
                                        else
                                        {
                                            setmessage("Checksum mismatch");
                                        }
                                    }
                                    else
                                    {
                                        setmessage("packet length mismatch");
                                    }
                                }
                                else
                                {
                                    setmessage("Error :" + GetMessage(IPAddress.NetworkToHostOrder(signin.hd.ErrorCode)));
                                }
                            }
                    }
                    // Handled exactly like NSEFO: same sign-on layout and the stream count from
                    // the first AlphaChar byte.
                    if (_Segment == "NSECOM")
                    {
                        TransactionCode = IPAddress.NetworkToHostOrder(packet.TransactionCode);
                        if (TransactionCode == 2301)
                        {
                            byte[] signinbyte = new byte[Marshal.SizeOf(typeof(DC_FO_SIGNON_IN))];
                            if (data.Length < Marshal.SizeOf(typeof(DC_FO_SIGNON_IN)) + 22)
                            {
                                Buffer.BlockCopy(data, 22, signinbyte, 0, data.Length - 22);
                            }
                            else
                            {
                                Buffer.BlockCopy(data, 22, signinbyte, 0, Marshal.SizeOf(typeof(DC_FO_SIGNON_IN)));
                            }

                            DC_FO_SIGNON_IN signin = Variables.RawDeserialize<DC_FO_SIGNON_IN>(signinbyte);
                            if (IPAddress.NetworkToHostOrder(signin.hd.ErrorCode) == 0)
                            {
                                if (IPAddress.NetworkToHostOrder(packet.length) - 22 == IPAddress.NetworkToHostOrder(signin.hd.MessageLength))
                                {
                                    if (BitConverter.ToString(packet.Checksum).Replace("-", "").ToLowerInvariant() == BitConverter.ToString(Variables.GetCheckSum(signinbyte)).Replace("-", "").ToLowerInvariant())
                                    {
                                        NoOfStreams = Convert.ToInt32(signin.hd.AlphaChar[0]);
                                        IsLogin = true;
                                        SetTimer();
                                        setmessage("Login Success");
                                        try
                                        {
                                            SendDownloadRequest();
                                        }
                                        catch (Exception es)
                                        {
                                            setmessage(es.Message);
                                        }
                                    }
                                    else
                                    {
                                        setmessage("Checksum mismatch");
                                    }
                                }
                                else
                                {
                                    setmessage("packet length mismatch");
                                }
                            }
                            else
                            {
                                setmessage("Error :" + GetMessage(IPAddress.NetworkToHostOrder(signin.hd.ErrorCode)));
                            }
                        }
                    }
                    else if (_Segment == "NSECM")
                    {
                        TransactionCode = IPAddress.NetworkToHostOrder(packet.TransactionCode);
                        if (TransactionCode == 2301)
                        {
                           
                            // This segment uses its own sign-on layout, so the buffer size and the
                            // copy limit follow DC_CM_SIGNON.
                            byte[] signinbyte = new byte[Marshal.SizeOf(typeof(DC_CM_SIGNON))];
                            if (data.Length < Marshal.SizeOf(typeof(DC_CM_SIGNON)) + 22)
                            {
                                Buffer.BlockCopy(data, 22, signinbyte, 0, data.Length - 22);
                            }
                            else
                            {
                                Buffer.BlockCopy(data, 22, signinbyte, 0, Marshal.SizeOf(typeof(DC_CM_SIGNON)));
                            }
                            DC_CM_SIGNON signin = Variables.RawDeserialize<DC_CM_SIGNON>(signinbyte);
                            if (IPAddress.NetworkToHostOrder(signin.hd.ErrorCode) == 0)
                            {
                                if (IPAddress.NetworkToHostOrder(packet.length) - 22 == IPAddress.NetworkToHostOrder(signin.hd.MessageLength))
                                {
                                    if (BitConverter.ToString(packet.Checksum).Replace("-", "").ToLowerInvariant() == BitConverter.ToString(Variables.GetCheckSum(signinbyte)).Replace("-", "").ToLowerInvariant())
                                    {
                                        // Here the second AlphaChar byte is read as an ASCII
                                        // digit. For example, byte 0x33 becomes '3', then "3",
                                        // then 3. A non-digit makes Convert.ToInt32 throw before
                                        // IsLogin is set, so the outer catch reports it and login
                                        // stays false.
                                        NoOfStreams = Convert.ToInt32(Convert.ToChar(signin.hd.AlphaChar[1]).ToString());
                                        IsLogin = true;
                                        SetTimer();
                                        setmessage("Login Success");
                                        try
                                        {
                                            SendDownloadRequest();
                                        }
                                        catch (Exception es)
                                        {
                                            setmessage(es.Message);
                                        }
                                    }
                                    else
                                    {
                                        setmessage("Checksum mismatch");
                                    }
                                }
                                else
                                {
                                    setmessage("packet length mismatch");
                                }
                            }
                            else
                            {
                                setmessage("Error :" + GetMessage(IPAddress.NetworkToHostOrder(signin.hd.ErrorCode)));
                            }
                        }
                    }
                    else if (_Segment == "NSECD")
                    {
                        TransactionCode = IPAddress.NetworkToHostOrder(packet.TransactionCode);
                        if (TransactionCode == 2301)
                        {
                            // This segment uses the NSEFO sign-on layout but reads the stream
                            // count from the second AlphaChar byte as an ASCII digit, as NSECM
                            // does.
                            byte[] signinbyte = new byte[Marshal.SizeOf(typeof(DC_FO_SIGNON_IN))];
                            if (data.Length < Marshal.SizeOf(typeof(DC_FO_SIGNON_IN)) + 22)
                            {
                                Buffer.BlockCopy(data, 22, signinbyte, 0, data.Length - 22);
                            }
                            else
                            {
                                Buffer.BlockCopy(data, 22, signinbyte, 0, Marshal.SizeOf(typeof(DC_FO_SIGNON_IN)));
                            }
                            DC_FO_SIGNON_IN signin = Variables.RawDeserialize<DC_FO_SIGNON_IN>(signinbyte);
                            if (IPAddress.NetworkToHostOrder(signin.hd.ErrorCode) == 0)
                            {
                                if (IPAddress.NetworkToHostOrder(packet.length) - 22 == IPAddress.NetworkToHostOrder(signin.hd.MessageLength))
                                {
                                    if (BitConverter.ToString(packet.Checksum).Replace("-", "").ToLowerInvariant() == BitConverter.ToString(Variables.GetCheckSum(signinbyte)).Replace("-", "").ToLowerInvariant())
                                    {
                                        NoOfStreams = Convert.ToInt32(Convert.ToChar(signin.hd.AlphaChar[1]).ToString());
                                        IsLogin = true;
                                        SetTimer();
                                        setmessage("Login Success");
                                        try
                                        {
                                            SendDownloadRequest();
                                        }
                                        catch (Exception es)
                                        {
                                            setmessage(es.Message);
                                        }
                                    }
                                    else
                                    {
                                        setmessage("Checksum mismatch");
                                    }
                                }
                                else
                                {
                                    setmessage("packet length mismatch");
                                }
                            }
                            else
                            {
                                setmessage("Error :" + GetMessage(IPAddress.NetworkToHostOrder(signin.hd.ErrorCode)));
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Any parsing or copy failure is only reported. The chunk has already been queued
                // for the raw file.
                setmessage(e.Message);
            }
        }

        /// <summary>
        /// On success, the sign-in packet is sent at once. The sign-on reply then arrives through
        /// the data handler.
        /// </summary>
        private void Tclient_OnConnectEvent(bool status, string message)
        {
            try
            {
                if (status)
                {
                    setmessage(message + " on " + _IP + " " + _port.ToString());
                    // Set before sending, because sendheartBeat checks this flag together with
                    // IsLogin.
                    IsConected = true;
                    client.send(GetSignin());
                    setmessage("Sign in send");
                }
                else
                {
                    setmessage(message);
                    IsConected = false;
                }
            }
            catch (Exception es)
            {
                setmessage(es.Message);
            }
        }
        #endregion
        #region read and write 
        /// <summary>
        /// One pass: drain the queue to the raw file, parse new packets from the saved offset,
        /// append collected trades to the trade files, and save the offset. The lock makes passes
        /// run one at a time.
        /// </summary>
        public  static void readwrite()
        {
                lock (_syncObject)
                {
                    try
                    {
                        try
                        {
                            // writefile must run first so the bytes just received are on disk
                            // before readData parses the file. If it throws, readData is skipped,
                            // but already collected trades are still written below.
                            writefile();
                            readData(_Segment);
                        }
                        catch (Exception ex)
                        {
                            LogWriter.WriteLog(ex);
                        }

                        if (_Segment == "NSEFO")
                        {
                            if (Variables.NseFOTrade != null && Variables.NseFOTrade.Count > 0)
                            {

                                // Lines are sorted by TradeTime before appending. OrderBy is
                                // stable, so equal times keep their arrival order. AppendAllLines
                                // creates the file if it does not exist.
                                File.AppendAllLines(DC_CLIENT.TradeFileName, Variables.NseFOTrade.OrderBy(x => x.TradeTime).Select(x => x.Trade).ToArray());
                                // The setting is read on every pass. Only the value "Y" also
                                // writes the same lines to the second trade file.
                                if (ConfigurationManager.AppSettings["FILE"] == "Y")
                                {
                                    File.AppendAllLines(DC_CLIENT.SecondTradeFileName, Variables.NseFOTrade.OrderBy(x => x.TradeTime).Select(x => x.Trade).ToArray());
                                }
                                // The list is cleared only after the appends succeed. If an append
                                // throws, the outer catch logs it and the trades stay in the list
                                // to be written by the next pass.
                                Variables.NseFOTrade.Clear();
                            }
                        }
                        else if (_Segment == "NSECM")
                        {
                            if (Variables.NseCMTrade != null && Variables.NseCMTrade.Count > 0)
                            {
                                File.AppendAllLines(TradeFileName, Variables.NseCMTrade.OrderBy(x => x.TradeTime).Select(x => x.Trade).ToArray());
                                if (ConfigurationManager.AppSettings["FILE"] == "Y")
                                {
                                    File.AppendAllLines(DC_CLIENT.SecondTradeFileName, Variables.NseCMTrade.OrderBy(x => x.TradeTime).Select(x => x.Trade).ToArray());
                                }
                                Variables.NseCMTrade.Clear();
                            }
                        }
                        else if (_Segment == "NSECD")
                        {
                            if (Variables.NseCDTrade != null && Variables.NseCDTrade.Count > 0)
                            {

                                File.AppendAllLines(TradeFileName, Variables.NseCDTrade.OrderBy(x => x.TradeTime).Select(x => x.Trade).ToArray());
                                if (ConfigurationManager.AppSettings["FILE"] == "Y")
                                {
                                    File.AppendAllLines(DC_CLIENT.SecondTradeFileName, Variables.NseCDTrade.OrderBy(x => x.TradeTime).Select(x => x.Trade).ToArray());
                                }
                                Variables.NseCDTrade.Clear();
                            }
                        }
                        else if (_Segment == "NSECOM")
                        {
                            if (Variables.NseCOMTrade != null && Variables.NseCOMTrade.Count > 0)
                            {

                                File.AppendAllLines(TradeFileName, Variables.NseCOMTrade.OrderBy(x => x.TradeTime).Select(x => x.Trade).ToArray());
                                if (ConfigurationManager.AppSettings["FILE"] == "Y")
                                {
                                    File.AppendAllLines(DC_CLIENT.SecondTradeFileName, Variables.NseCOMTrade.OrderBy(x => x.TradeTime).Select(x => x.Trade).ToArray());
                                }
                                Variables.NseCOMTrade.Clear();
                            }
                        }
                        // The timestamp record is saved after each pass so a restart can restore
                        // the parse offset and the last trade's timestamp.
                        Variables.TimeStamp1.POS = pos;
                        // Stored after the trades are flushed. If a flush throws, this save is
                        // skipped and the previous offset stays on disk.
                        File.WriteAllBytes(TimeStampFileName, Variables.RawSerialize(Variables.TimeStamp1));

                    }
                    catch (Exception e)
                    {
                        LogWriter.WriteLog(e);
                    }
                }
        }
        #region Write File
        /// <summary>
        /// Moves every queued chunk into the raw file in queue order. Nothing is written if no
        /// chunk has ever been received.
        /// </summary>
        public static void writefile()
        {
            try
            {
                if (_rcvdBuffer != null)
                {
                    // Append mode creates the raw file if needed and always writes at its end, so
                    // existing bytes and the saved offset stay valid.
                    using (FileStream stream = File.Open(RawFileName, FileMode.Append, FileAccess.Write))
                    {
                        // Chunks added by the socket thread while the loop runs are written in the
                        // same pass. The loop ends once the queue is empty.
                        while (_rcvdBuffer.Count > 0)
                        {
                            if (_rcvdBuffer.TryDequeue(out byte[] data))
                            {
                                stream.Write(data, 0, data.Length);
                            }
                            else
                            {
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion
        #region Read File
        /// <summary>
        /// Reads packets from the raw file starting at pos. Each packet is a 22-byte header
        /// followed by a body whose size is the header length minus 22. Checksum-valid trade
        /// confirmations are added to the trade list chosen by _Seg.
        /// </summary>
        public static void readData(string _Seg)
        {
            try
            {
                // FileShare.ReadWrite lets the file be opened while other handles have it open. If
                // the raw file does not exist yet, Open throws, and the exception reaches
                // readwrite's log.
                using (FileStream stream = File.Open(RawFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                //Read the first Packet Header.
                Byte[] bytes = new Byte[22];
                Byte[] messagedata;
                Byte[] transcode = new Byte[2];
                // Resumes after the last packet parsed. pos is static and persisted, so this works
                // across passes and restarts.
                stream.Seek(pos, SeekOrigin.Begin);
                // Read returns 0 only at the end of the file, which ends the pass.
                while (stream.Read(bytes, 0, 22) != 0)
                {
                        // The offset moves past the header before the body is checked, so a header
                        // that is skipped below is not read again.
                        pos += 22;
                        Packet_read header = Variables.RawDeserialize<Packet_read>(bytes);
                    //Rectrieve the packet length that need to be read.
                    int pkt_length = IPAddress.NetworkToHostOrder(header.length) - 22;
                    // A length field under 22 cannot describe a body. The header is skipped and
                    // the next 22 bytes are read as the next header.
                    if (pkt_length < 0)
                    {
                        continue;
                    }
                    // Stored as lowercase hex to compare with the checksum computed over the body
                    // below.
                    string filechecksum = BitConverter.ToString(header.Checksum).Replace("-", "").ToLowerInvariant();
                    //Read the Message data.
                    messagedata = new Byte[pkt_length];
                    stream.Read(messagedata, 0, pkt_length);
                    // Worked example: a header with length 122 at offset 0 gives a 100-byte body,
                    // so pos moves from 0 to 22 to 122, where the next header starts.
                    pos += pkt_length;
                    string strmessagedata = BitConverter.ToString(Variables.GetCheckSum(messagedata)).Replace("-", "").ToLowerInvariant();

                        // Packets with a bad checksum, or bodies shorter than 2 bytes, are
                        // skipped. Their bytes are already counted in pos, so they are not parsed
                        // again.
                        if (filechecksum == strmessagedata && pkt_length >= transcode.Length)
                        {
                                Buffer.BlockCopy(messagedata, 0, transcode, 0, 2);
                                // The body's first two bytes hold the transaction code in network
                                // order.
                                short code = IPAddress.NetworkToHostOrder(Variables.RawDeserialize<short>(transcode));
                                DC_FO_TRADE_CONFIRMATION packetFOTradeConfirmation;
                                switch (code)
                                {
                                #region Trade Confirmation
                                    // A trade confirmation becomes a trade entry only if its error
                                    // code is zero and its MessageLength equals the body length
                                    // read from the outer header.
                                    case 2222:
                                    {
                                    packetFOTradeConfirmation = Variables.RawDeserialize<DC_FO_TRADE_CONFIRMATION>(messagedata);
                                        if (IPAddress.NetworkToHostOrder(packetFOTradeConfirmation.hd.ErrorCode) == 0 && pkt_length == IPAddress.NetworkToHostOrder(packetFOTradeConfirmation.hd.MessageLength))
                                    {
                                        // The segment passed in picks the trade type and list. A
                                        // segment outside the four matched here parses the packet
                                        // but keeps nothing.
                                        if (_Seg == "NSEFO")
                                        {
                                            Trades _NseFOTrade = new Trades(messagedata);
                                            Variables.NseFOTrade.Add(_NseFOTrade);
                                        }
                                        else if (_Seg == "NSECD")
                                        {
                                            TradesCD _NseCDTrade = new TradesCD(messagedata);
                                            Variables.NseCDTrade.Add(_NseCDTrade);
                                        }
                                        else if (_Seg == "NSECM")
                                        {
                                            TradesCM _NseCMTrade = new TradesCM(messagedata);
                                            Variables.NseCMTrade.Add(_NseCMTrade);
                                        }
                                        else if (_Seg == "NSECOM")
                                        {
                                            TradesCOM _NseCOMTrade = new TradesCOM(messagedata);
                                            Variables.NseCOMTrade.Add(_NseCOMTrade);
                                        }
                                    }
                                    break;
                                }
                            #endregion
                            #region Order Confirmation
                                case 2287:
                                    {
                                    packetFOTradeConfirmation = Variables.RawDeserialize<DC_FO_TRADE_CONFIRMATION>(messagedata);
                                        if (IPAddress.NetworkToHostOrder(packetFOTradeConfirmation.hd.ErrorCode) == 0 && pkt_length == IPAddress.NetworkToHostOrder(packetFOTradeConfirmation.hd.MessageLength))
                                    {
                                        }
                                    break;
                                }
                            #endregion
                            #region Order Cancellation
                                case 2282:
                                    {
                                    packetFOTradeConfirmation = Variables.RawDeserialize<DC_FO_TRADE_CONFIRMATION>(messagedata);
                                        if (IPAddress.NetworkToHostOrder(packetFOTradeConfirmation.hd.ErrorCode) == 0 && pkt_length == IPAddress.NetworkToHostOrder(packetFOTradeConfirmation.hd.MessageLength))
                                    {
                                        }
                                    break;
                                }
                            #endregion
                            #region Order Modification
                                case 2286:
                                    {
                                    packetFOTradeConfirmation = Variables.RawDeserialize<DC_FO_TRADE_CONFIRMATION>(messagedata);
                                        if (IPAddress.NetworkToHostOrder(packetFOTradeConfirmation.hd.ErrorCode) == 0)
                                    {
                                        }
                                    break;
                                }
                            #endregion
                            }
                    }
                }
            }
            }
            catch (Exception e)
            {
                throw e;
            }
         }
        #endregion
        #endregion
        #region Send data

        /// <summary>
        /// Builds the common message header. Numeric fields are stored in network byte order, and
        /// the text fields are filled with ASCII spaces. Callers then overwrite MessageLength and,
        /// where needed, AlphaChar and the timestamps.
        /// </summary>
        DC_HEAD Gethd(Int16 trxncode)
        {
            Int16 ErrorCode = 0;
            string timestamp = string.Empty;
            DC_HEAD res;
            res = new DC_HEAD();
            try
            {
                // Every numeric field is swapped to network order here, so callers must not swap
                // them again.
                res.TransactionCode = IPAddress.HostToNetworkOrder(trxncode);
                res.LogTime = IPAddress.HostToNetworkOrder(0);
                res.ErrorCode = IPAddress.HostToNetworkOrder(ErrorCode);
                res.UserID = IPAddress.HostToNetworkOrder(_userid);
                res.TimeStamp = IPAddress.HostToNetworkOrder((long)0);
                // The empty string padded to 8 characters gives 8 space bytes (0x20), not zero
                // bytes.
                res.TimeStamp1 = Encoding.ASCII.GetBytes(timestamp.PadRight(8));
                res.TimeStamp2 = Encoding.ASCII.GetBytes(timestamp.PadRight(8));
                res.AlphaChar = Encoding.ASCII.GetBytes(timestamp.PadRight(8));
                return res;
            }
            catch (Exception e)
            {
                LogWriter.Log(e);
            }
            return res;
        }
        /// <summary>
        /// A heartbeat is a packet whose message is only the common header with transaction code
        /// 23506.
        /// </summary>
        private byte[] GetHeartBeat()
        {
            Packet_Heart packet = new Packet_Heart();
            packet.MessageData = Gethd(23506);
            // The body is just the header, so its length is the size of DC_HEAD.
            packet.MessageData.MessageLength = IPAddress.HostToNetworkOrder((Int16)Marshal.SizeOf(typeof(DC_HEAD)));

            // The checksum covers only the serialised message, so it must be computed after
            // MessageLength is set. The outer length and sequence number are outside it.
            packet.Checksum = Variables.GetCheckSum(Variables.RawSerialize(packet.MessageData));
            packet.length = IPAddress.HostToNetworkOrder((Int16)Marshal.SizeOf(typeof(Packet_Heart)));

            // Shares the counter with sign-in and download packets, so every outgoing packet gets
            // the next number.
            Variables.seq += 1;
            packet.SequenceNumber = IPAddress.HostToNetworkOrder(Variables.seq);
            return Variables.RawSerialize(packet);
        }

        /// <summary>
        /// Builds the sign-in packet for the active segment. NSEFO, NSECD and NSECOM share one
        /// layout; NSECM has its own, with different field widths.
        /// </summary>
        private byte[] GetSignin()
        {
            string def = String.Empty;
            if (_Segment == "NSEFO" || _Segment == "NSECD"|| _Segment == "NSECOM")
            {
                Packet_SIGN packet = new Packet_SIGN();
                packet.MessageData.hd = Gethd(2300);
                packet.MessageData.hd.TimeStamp1 = Encoding.ASCII.GetBytes(def.PadRight(8));
                packet.MessageData.hd.TimeStamp2 = Encoding.ASCII.GetBytes(def.PadRight(8));
                // Replaces the 8 spaces from Gethd with 2.
                packet.MessageData.hd.AlphaChar = Encoding.ASCII.GetBytes(def.PadRight(2));
                packet.MessageData.UserId = IPAddress.HostToNetworkOrder(_userid);
                // The password and broker fields are padded with spaces to their widths (12 and 5
                // here). PadRight only pads, so a longer value keeps its full length.
                packet.MessageData.Password = Encoding.ASCII.GetBytes(_password.PadRight(12));
                packet.MessageData.BrokerId = Encoding.ASCII.GetBytes(_BrokerId.PadRight(5));
                packet.MessageData.Reserved = Encoding.ASCII.GetBytes(def.PadRight(8));
                packet.MessageData.Reserved1 = Encoding.ASCII.GetBytes(def.PadRight(4));
                packet.MessageData.Reserved2 = Encoding.ASCII.GetBytes(def.PadRight(38));
                packet.MessageData.Reserved3 = Encoding.ASCII.GetBytes(def.PadRight(119));
                packet.MessageData.Reserved4 = Encoding.ASCII.GetBytes(def.PadRight(16));
                packet.MessageData.Reserved5 = Encoding.ASCII.GetBytes(def.PadRight(16));
                packet.MessageData.Reserved6 = Encoding.ASCII.GetBytes(def.PadRight(16));
                // Set before the checksum line because the checksum is computed over the whole
                // serialised message, including this field.
                packet.MessageData.hd.MessageLength = IPAddress.HostToNetworkOrder((Int16)Marshal.SizeOf(typeof(DC_FO_SIGNON_IN)));
                packet.Checksum = Variables.GetCheckSum(Variables.RawSerialize(packet.MessageData));

                Variables.seq += 1;
                packet.SequenceNumber = IPAddress.HostToNetworkOrder(Variables.seq);

                // The outer length is the size of the whole packet struct, header included. This
                // is what the reply check compares against MessageLength plus 22.
                packet.length = IPAddress.HostToNetworkOrder((Int16)Marshal.SizeOf(typeof(Packet_SIGN)));
                return Variables.RawSerialize(packet);
            }
            else if (_Segment == "NSECM")
            {
                Packet_SIGN_CM packet = new Packet_SIGN_CM();
                packet.MessageData.hd = Gethd(2300);

                packet.MessageData.UserId = IPAddress.HostToNetworkOrder(_userid);
                // NSECM's password field is 8 characters wide, compared with 12 in the other
                // layout.
                packet.MessageData.Password = Encoding.ASCII.GetBytes(_password.PadRight(8));
                packet.MessageData.BrokerId = Encoding.ASCII.GetBytes(_BrokerId.PadRight(5));
                packet.MessageData.Reserved = Encoding.ASCII.GetBytes(def.PadRight(8));
                packet.MessageData.Reserved1 = Encoding.ASCII.GetBytes(def.PadRight(8));
                packet.MessageData.Reserved2 = Encoding.ASCII.GetBytes(def.PadRight(38));
                packet.MessageData.Reserved3 = Encoding.ASCII.GetBytes(def.PadRight(117));
                packet.MessageData.Reserved4 = Encoding.ASCII.GetBytes(def.PadRight(16));
                packet.MessageData.Reserved5 = Encoding.ASCII.GetBytes(def.PadRight(16));
                packet.MessageData.Reserved6 = Encoding.ASCII.GetBytes(def.PadRight(16));

                packet.MessageData.hd.TimeStamp1 = Encoding.ASCII.GetBytes(def.PadRight(8));
                packet.MessageData.hd.TimeStamp2 = Encoding.ASCII.GetBytes(def.PadRight(8));
                packet.MessageData.hd.AlphaChar = Encoding.ASCII.GetBytes(def.PadRight(2));
                packet.MessageData.hd.MessageLength = IPAddress.HostToNetworkOrder((Int16)Marshal.SizeOf(typeof(DC_CM_SIGNON)));

                packet.Checksum = Variables.GetCheckSum(Variables.RawSerialize(packet.MessageData));

                Variables.seq += 1;
                packet.SequenceNumber = IPAddress.HostToNetworkOrder(Variables.seq);

                packet.length = IPAddress.HostToNetworkOrder((Int16)Marshal.SizeOf(typeof(Packet_SIGN_CM)));
                return Variables.RawSerialize(packet);
            }
            // A segment outside the four names gets a default Packet with no fields set.
            return Variables.RawSerialize(new Packet());
        }

       
        /// <summary>
        /// Reloads the saved record each time a download request is built. As a side effect it also
        /// resets pos to the saved offset. Without a file, it returns what Variables.ReverseByte
        /// gives for 0.
        /// </summary>
        private byte[] GetTimeStamp()
        {
            if (File.Exists(TimeStampFileName))
            {
                Variables.TimeStamp1 = Variables.RawDeserialize<TimeStamp>(File.ReadAllBytes(TimeStampFileName));
                pos = Variables.TimeStamp1.POS;
                return Variables.TimeStamp1.TimeStamp1;
            }
            return Variables.ReverseByte(0);
        }

        /// <summary>
        /// Builds the download request for stream number count. The stream number goes into
        /// AlphaChar and the saved timestamp bytes go into the message's SequenceNumber field.
        /// </summary>
        private byte[] GetDownload(int count)
        {
            string def = String.Empty;
            Packet_Download packet = new Packet_Download();
            try
            {
                packet.MessageData.hd = Gethd(0x1F40);

                if (_Segment == "NSEFO")
                {
                    // NSEFO carries the stream number as a raw byte value: stream 2 becomes byte
                    // 2.
                    packet.MessageData.hd.AlphaChar[0] = Byte.Parse(count.ToString());
                }
                else
                {
                    // Other segments carry it as two ASCII digits: stream 2 becomes "02", that is,
                    // bytes 0x30 and 0x32.
                    packet.MessageData.hd.AlphaChar = Encoding.ASCII.GetBytes(count.ToString().PadLeft(2, '0'));
                }
                packet.MessageData.hd.TimeStamp1 = Encoding.ASCII.GetBytes(def.PadRight(8));
                packet.MessageData.hd.TimeStamp2 = Encoding.ASCII.GetBytes(def.PadRight(8));

                packet.MessageData.hd.MessageLength = IPAddress.HostToNetworkOrder((Int16)Marshal.SizeOf(typeof(DC_MESSAGE_DOWNLOAD)));
                // Fills the field with the timestamp bytes restored from disk. It must come before
                // the checksum, which covers this field.
                packet.MessageData.SequenceNumber = GetTimeStamp();
                packet.Checksum = Variables.GetCheckSum(Variables.RawSerialize(packet.MessageData));

                packet.length = IPAddress.HostToNetworkOrder((Int16)Marshal.SizeOf(typeof(Packet_Download)));

                Variables.seq += 1;
                packet.SequenceNumber = IPAddress.HostToNetworkOrder(Variables.seq);
            }
            catch (Exception e)
            {
                LogWriter.Log(e);
            }
            // If a step above throws, the error is logged and the packet is still serialised with
            // whatever was set so far.
            return Variables.RawSerialize(packet);
        }

        /// <summary>
        /// Sends the download requests one after another on the calling thread, here the socket's
        /// data callback right after login.
        /// </summary>
        public void SendDownloadRequest()
        {
            try
            {
                // Streams are numbered from 1 to NoOfStreams. If no count was set it stays 0, and
                // no requests are sent.
                for (int b = 1; b <= NoOfStreams; b++)
                {
                    Byte[] sendbytes = GetDownload(b);
                        // An exception from a send ends the loop, so later streams get no request.
                        // It is logged and reported below.
                        client.send(sendbytes);
                    setmessage("Download Request for Strsm No : " + b.ToString() + " Buffer length : " + sendbytes.Length.ToString());
                }
            }
            catch (Exception e)
            {
                LogWriter.Log(e);
                setmessage(e.Message);
            }
        }

        /// <summary>
        /// Runs on its own background thread started by the heartbeat timer. If the client is not
        /// both connected and logged in, nothing is sent and the counter is not reset.
        /// </summary>
        private void sendheartBeat()
        {
            if (IsConected && IsLogin)
            {
                client.send(GetHeartBeat());
                setmessage("hartbeat");
                // Resetting here restarts the 26-tick count in HeartbeatTimer_Elapsed.
                timereq = 0;
            }
        }
        #endregion
        #region utility
        /// <summary>
        /// Appends the current time to the message, raises clMessage if anyone subscribed, and
        /// always writes the same text to the log. The event runs on whatever thread calls this,
        /// such as a timer, socket or heartbeat thread.
        /// </summary>
        private void setmessage(string message)
        {
            if (clMessage != null)
            {
                clMessage(message + " " + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"));
            }
            LogWriter.WriteLog(message + " " + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"));
        }
        private string GetMessage(Int16 err)
        {
            string message = String.Empty;
            // Only positive codes are looked up. For example, -1 gives "-1 := Error not found -1",
            // and a positive code missing from the map gets the same form.
            if (err > 0 && Variables.Errors.ContainsKey(err))
            {
                message = Variables.Errors[err];
            }
            else
            {
                message = "Error not found " + err.ToString();
            }
            return err.ToString() + " := " + message;
        }

        public void Dispose()
        {
            // Timers and the client are disposed once the client has connected.
            if (client != null)
            {
                // Dropping the thread references does not stop the threads; they are background
                // threads and are not joined.
                if (_fileThread != null)
                    _fileThread = null;
                if (_heartbeatThread != null)
                    _heartbeatThread = null;
                // The timers are static, so disposing them here also stops ticks started by any
                // other instance's login.
                heartbeatTimer?.Dispose();
                fileTimer?.Dispose();
                client.Dispose();
            }
        }
        #endregion
    }
}
