// Stand-in for an AlphaCom exchange: the console. Usage: AlphaComExchange.exe [port] [stations file]
// Typed lines: "request <from> <to>" raises a call request, "cancel <from> <to>" withdraws it;
// "quit" ends it.
using System;
using System.IO;

namespace AlphaComExchange
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 61112;
            string file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stations.txt");
            var exchange = new Exchange(file);
            exchange.Start(port);
            Console.WriteLine("AlphaCom exchange stand-in on 127.0.0.1:" + exchange.Port + ". Type: request <from> <to> | cancel <from> <to> | quit");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] f = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 3 && f[0] == "request")
                {
                    exchange.RaiseCallRequest(f[1], f[2]);
                }
                else if (f.Length == 3 && f[0] == "cancel")
                {
                    Console.WriteLine(exchange.Handle("$CANM L" + f[1] + " L" + f[2], null));
                }
                else if (f.Length > 0)
                {
                    Console.WriteLine("Type: request <from> <to> | cancel <from> <to> | quit");
                }
            }
            exchange.Stop();
        }
    }
}
