// Stand-in for an AlphaCom exchange. Own code: it keeps the stations of a data file, sends
// their states and node-up to a client that asks (SYNC), and answers the plug-in's commands
// in the text lines the AlphaNet client stand-in reads (fields split by '|').
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AlphaComExchange
{
    /// <summary>A station of the exchange.</summary>
    public class Station
    {
        public int Id;
        public string DirNo;
        public ushort HardwareType;
        public byte LineState;
        public int StationType;
        public bool Busy;
        public string Text;
        public Station ConnectedTo;
        public string Digits = string.Empty;
    }

    /// <summary>The exchange: stations, call requests and the connected clients.</summary>
    public class Exchange
    {
        public const string BroadcastNumber = "84";
        private const byte OnAir = 18;

        private readonly List<Station> _stations = new List<Station>();
        private readonly Dictionary<int, Tuple<string, string>> _callRequests = new Dictionary<int, Tuple<string, string>>();
        private readonly List<StreamWriter> _clients = new List<StreamWriter>();
        private TcpListener _listener;
        private int _nextCallRequestId = 1;

        /// <summary>Reads the stations: one a line, "id;directory number;hardware type;station type;text".</summary>
        public Exchange(string stationsFile)
        {
            foreach (string line in File.ReadAllLines(stationsFile).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
            {
                string[] f = line.Split(';');
                _stations.Add(new Station { Id = int.Parse(f[0]), DirNo = f[1], HardwareType = ushort.Parse(f[2]), StationType = int.Parse(f[3]), Text = f[4] });
            }
        }

        public int Port { get; private set; }

        /// <summary>Listens on 127.0.0.1 at the port (0 takes a free one) and returns the port.</summary>
        public int Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
            return Port;
        }

        public void Stop()
        {
            _listener?.Stop();
            lock (this)
            {
                _clients.ForEach(c => c.BaseStream.Close());
            }
        }

        /// <summary>Raises a call request from one station to another, as a station's call-request key does.</summary>
        public void RaiseCallRequest(string from, string to)
        {
            lock (this)
            {
                int id = _nextCallRequestId++;
                _callRequests[id] = Tuple.Create(from, to);
                Send("CALLREQ", id, from, to);
            }
        }

        /// <summary>Handles one line from a client and returns the answer for the console log.</summary>
        public string Handle(string line, List<string> registered)
        {
            lock (this)
            {
                string[] f = line.Split(new[] { ' ', '|' }, StringSplitOptions.RemoveEmptyEntries);
                Station a = f.Length > 1 ? Find(f[1]) : null;
                Station b = f.Length > 2 ? Find(f[2]) : null;
                switch (f.Length > 0 ? f[0] : string.Empty)
                {
                    case "REGISTER":
                    case "UNREGISTER":
                        if (a == null)
                        {
                            return "unknown station " + f[1];
                        }
                        bool on = f[0] == "REGISTER";
                        a.LineState = on ? OnAir : (byte)0;
                        if (on) registered.Add(a.DirNo); else registered.Remove(a.DirNo);
                        SendState(a);
                        return a.DirNo + (on ? " on air" : " off air");
                    case "$CALL":
                        return a != null && b != null ? Connect(a, b) : "unknown station";
                    case "$DIAL":
                        return a != null && f.Length > 2 ? Dial(a, f[2]) : "unknown station";
                    case "$CKEY":
                        return a != null ? Clear(a) : "unknown station";
                    case "$MKEY":
                        return a != null ? "M-key " + (f.Length > 2 ? f[2] : string.Empty) + " at " + a.DirNo : "unknown station";
                    case "$CANM":
                        return RemoveCallRequests(f[1].TrimStart('L'), f.Length > 2 ? f[2].TrimStart('L') : null);
                    case "$SCRT":
                        return a != null && b != null && a.ConnectedTo != null ? Transfer(a, b) : "nothing to transfer";
                    default:
                        return "unknown command " + line;
                }
            }
        }

        private Station Find(string dirNo)
        {
            dirNo = dirNo.TrimStart('L');
            return _stations.FirstOrDefault(s => s.DirNo == dirNo);
        }

        private string Connect(Station a, Station b)
        {
            if (a.ConnectedTo != null) Clear(a);
            if (b.ConnectedTo != null) Clear(b);
            a.ConnectedTo = b;
            b.ConnectedTo = a;
            a.Busy = b.Busy = true;
            a.Digits = string.Empty;
            Send("BUSY", a.DirNo);
            Send("BUSY", b.DirNo);
            Send("CONNECT", a.DirNo, b.DirNo);
            RemoveCallRequests(a.DirNo, b.DirNo);
            RemoveCallRequests(b.DirNo, a.DirNo);
            return a.DirNo + " connected to " + b.DirNo;
        }

        private string Dial(Station a, string digits)
        {
            a.Digits += digits;
            Station b = _stations.FirstOrDefault(s => s.DirNo == a.Digits && s != a);
            if (b != null)
            {
                return Connect(a, b);
            }
            if (a.Digits == BroadcastNumber)
            {
                a.Digits = string.Empty;
                a.Busy = true;
                Send("BUSY", a.DirNo);
                return a.DirNo + " broadcasts";
            }
            if (!BroadcastNumber.StartsWith(a.Digits) && !_stations.Any(s => s.DirNo.StartsWith(a.Digits)))
            {
                a.Digits = string.Empty;
                return "no such number";
            }
            return a.DirNo + " dialled " + a.Digits;
        }

        private string Clear(Station a)
        {
            Station b = a.ConnectedTo;
            a.Digits = string.Empty;
            a.Busy = false;
            a.ConnectedTo = null;
            if (b != null)
            {
                b.Busy = false;
                b.ConnectedTo = null;
                Send("DISCONNECT", a.DirNo, b.DirNo);
                Send("FREE", b.DirNo);
            }
            Send("FREE", a.DirNo);
            return a.DirNo + " cleared";
        }

        private string Transfer(Station from, Station to)
        {
            Station other = from.ConnectedTo;
            Clear(from);
            return Connect(to, other);
        }

        private string RemoveCallRequests(string from, string to)
        {
            foreach (var cr in _callRequests.Where(x => x.Value.Item1 == from && (to == null || x.Value.Item2 == to)).ToList())
            {
                _callRequests.Remove(cr.Key);
                Send("CALLREQREMOVED", cr.Key, cr.Value.Item1, cr.Value.Item2);
            }
            return "call requests from " + from + " removed";
        }

        private void SendState(Station s, StreamWriter only = null)
        {
            string line = string.Join("|", "STATE", s.Id, s.DirNo, s.HardwareType, s.LineState, s.StationType, s.Busy ? 1 : 0, s.ConnectedTo?.DirNo, s.Text);
            if (only != null) Write(only, line); else Send(line);
        }

        private void Send(params object[] fields)
        {
            string line = string.Join("|", fields);
            _clients.ToList().ForEach(c => Write(c, line));
        }

        private void Write(StreamWriter client, string line)
        {
            try
            {
                client.WriteLine(line);
            }
            catch (IOException)
            {
                _clients.Remove(client);
            }
            catch (ObjectDisposedException)
            {
                _clients.Remove(client);
            }
        }

        private void Accept()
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

        private void Serve(TcpClient tcp)
        {
            var registered = new List<string>();
            var writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            lock (this)
            {
                _clients.Add(writer);
            }
            try
            {
                var reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line == "SYNC")
                    {
                        lock (this)
                        {
                            _stations.ForEach(s => SendState(s, writer));
                            Write(writer, "NODEUP|1");
                        }
                        continue;
                    }
                    Console.WriteLine("> " + line + "  => " + Handle(line, registered));
                }
            }
            catch (IOException)
            {
                // The client went away.
            }
            lock (this)
            {
                _clients.Remove(writer);
            }
            registered.ToList().ForEach(dirNo => Console.WriteLine(Handle("UNREGISTER " + dirNo, registered)));
            tcp.Close();
        }
    }
}
