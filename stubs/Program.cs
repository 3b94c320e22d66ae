// Starts one of the stand-ins: the exchange's drop-copy server or the vendor's licence server.
using System;
using System.Threading;

namespace stubs
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 8 && args[0] == "exchange")
            {
                ExchangeStub exchange = new ExchangeStub(int.Parse(args[1]), args[2], int.Parse(args[3]), args[4],
                    args[5], int.Parse(args[6]), args[7], Console.WriteLine);
                exchange.Start();
                Console.WriteLine("exchange stand-in for " + args[2] + " on 127.0.0.1:" + exchange.Port);
                Thread.Sleep(Timeout.Infinite);
            }
            if (args.Length >= 1 && args[0] == "licence")
            {
                string prefix = args.Length > 1 ? args[1] : "http://127.0.0.1:8089/";
                Console.WriteLine("licence stand-in on " + prefix);
                new LicenceServerStub(prefix, Console.WriteLine).Run();
            }
            Console.WriteLine("usage: stubs.exe exchange <port> <segment> <user id> <password> <broker id> <streams> <trades.csv>");
            Console.WriteLine("       stubs.exe licence [http://127.0.0.1:8089/]");
            return 1;
        }
    }
}
