using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using dropCopy;
using stubs;
using Xunit;

// DC_CLIENT keeps its state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>
    /// The exchange stand-in on a free port, and DC_CLIENTs connected to it from a fresh working
    /// folder, as the program joins them.
    /// </summary>
    class Session : IDisposable
    {
        public const int User = 101;
        public const string Broker = "B1234";
        public readonly string Segment;
        public readonly string Folder;
        public readonly ExchangeStub Exchange;
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();
        public DC_CLIENT Client;
        int _downloadsBefore;

        public Session(string segment, int streams, params string[] trades)
        {
            // The log file is named once, in the folder the run starts in.
            LogWriter.WriteLog("test session " + segment);
            Segment = segment;
            Folder = Path.Combine(Path.GetTempPath(), "dropCopyTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            string tradesFile = Path.Combine(Folder, "trades.csv");
            File.WriteAllLines(tradesFile, trades);
            Exchange = new ExchangeStub(0, segment, User, "secret", Broker, streams, tradesFile, Requests.Enqueue);
            Exchange.Start();
        }

        /// <summary>
        /// A new DC_CLIENT with the statics a new process starts with, connected to the stand-in.
        /// </summary>
        public void Connect(string password = "secret")
        {
            if (Client != null)
                Client.client.Dispose();
            DC_CLIENT.pos = 0;
            DC_CLIENT._rcvdBuffer = null;
            DC_CLIENT.timereq = 0;
            Variables.TimeStamp1 = new TimeStamp();
            Variables.started = false;
            foreach (string name in new[] { "heartbeatTimer", "fileTimer" })
            {
                FieldInfo timer = typeof(DC_CLIENT).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
                ((IDisposable)timer.GetValue(null))?.Dispose();
                timer.SetValue(null, null);
            }

            _downloadsBefore = Downloads().Length;
            Directory.SetCurrentDirectory(Folder);
            Client = new DC_CLIENT(User, password, Broker, "127.0.0.1", Exchange.Port, Segment);
            Client.clMessage += Messages.Enqueue;
            Client.connect();
        }

        /// <summary>
        /// Waits until the stand-in has answered the last connect's download request for each
        /// stream and the client has received all it sent.
        /// </summary>
        public void WaitForDownloads(int streams)
        {
            WaitFor(() => Downloads().Length == _downloadsBefore + streams);
            int trades = Downloads().Skip(_downloadsBefore).Sum(d => int.Parse(d.Split(' ')[5]));
            WaitFor(() => Variables.Received == 1 + trades);
        }

        public string[] Downloads()
        {
            return Requests.Where(r => r.StartsWith("download")).ToArray();
        }

        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        public string DataFile(string prefix, string extension)
        {
            return Path.Combine(Folder, "Data", prefix + "_" + DateTime.Now.ToString("ddMMyyyy") + extension);
        }

        public void Dispose()
        {
            Client.client.Dispose();
            Exchange.Stop();
        }
    }
}
