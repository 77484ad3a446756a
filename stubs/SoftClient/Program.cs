// Stand-in for SoftClient, the PC soft station. Own code: it reads "[Sip] id=<number>@<host>[:port]"
// from %APPDATA%\STENTOFON\SoftClient.ini (or the file given as its argument), registers that
// station with the exchange stand-in at that host (port 61112 unless given), and so the exchange
// reports it on air; the registration ends when this program ends.
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace SoftClient
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string ini = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "STENTOFON", "SoftClient.ini");
            string id = ReadValue(ini, "Sip", "id");
            string[] parts = (id ?? string.Empty).Split('@');
            if (parts.Length != 2)
            {
                Console.WriteLine("No [Sip] id=<number>@<host> in " + ini);
                return 1;
            }
            string[] host = parts[1].Split(':');
            using (var tcp = new TcpClient(host[0], host.Length > 1 ? int.Parse(host[1]) : 61112))
            {
                var writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true, NewLine = "\n" };
                writer.WriteLine("REGISTER " + parts[0]);
                Console.WriteLine("Station " + parts[0] + " registered at " + parts[1]);
                // Stays registered until the exchange closes the connection or the program is ended.
                while (tcp.GetStream().ReadByte() >= 0)
                {
                }
            }
            return 0;
        }

        private static string ReadValue(string file, string section, string key)
        {
            if (!File.Exists(file))
            {
                return null;
            }
            string current = null;
            foreach (string line in File.ReadAllLines(file).Select(l => l.Trim()))
            {
                if (line.StartsWith("["))
                {
                    current = line.Trim('[', ']');
                }
                else if (current == section && line.StartsWith(key + "="))
                {
                    return line.Substring(key.Length + 1);
                }
            }
            return null;
        }
    }
}
