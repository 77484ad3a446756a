// Stand-in for the AlphaNet client library's client (Stentofon.AlphaCom.AlphaNet.Client).
// Own code, written from the plug-in's calls: it talks over TCP to the exchange stand-in in
// text lines (fields split by '|'), keeps the station states it is sent and raises the events
// from its listening thread.
using Stentofon.AlphaCom.AlphaNet.Messages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stentofon.AlphaCom.AlphaNet.Client
{
    public enum AlphaComConnctionType
    {
        Normal
    }

    /// <summary>The station states the client has been sent, one per unique station id.</summary>
    public class StationList
    {
        private readonly Dictionary<int, StationState> _stations = new Dictionary<int, StationState>();

        public List<StationState> GetStationListOnDirnNo(string dirNo)
        {
            lock (_stations)
            {
                return _stations.Values.Where(x => x.DirectoryNumber?.GetDirNo() == dirNo).ToList();
            }
        }

        public StationState GetStationState(NetObjRef station)
        {
            return station == null ? null : GetStationListOnDirnNo(station.GetDirNo()).FirstOrDefault();
        }

        public List<StationState> GetFullStationList()
        {
            lock (_stations)
            {
                return _stations.Values.ToList();
            }
        }

        /// <summary>Stores a reported state; a known station is updated in place so that references to it stay current.</summary>
        internal StationState Update(string[] f)
        {
            lock (_stations)
            {
                int id = int.Parse(f[1]);
                if (!_stations.TryGetValue(id, out StationState st))
                {
                    st = new StationState { UniqueStationID = id };
                    _stations.Add(id, st);
                }
                st.DirectoryNumber = new NetObjRef(f[2]);
                st.IPStHwTypeID = ushort.Parse(f[3]);
                st.LineState = byte.Parse(f[4]);
                st.StationType = int.Parse(f[5]);
                st.SetBusyState(f[6] == "1");
                st.RelatedStation = new NetObjRef(f[7]);
                st.DisplayText = f[8];
                return st;
            }
        }
    }

    /// <summary>Connection to an AlphaCom exchange.</summary>
    public class AlphaNetClient : IDisposable
    {
        private readonly string _ipAddress;
        private readonly int _port;
        private TcpClient _tcp;
        private StreamWriter _writer;
        private Thread _listener;
        private volatile bool _stopping;

        public event Action<int> OnTCPConnectionUp;
        public event Action<string> OnTCPConnectionDown;
        public event Action<int> OnNodeConnectionUp;
        public event Action<int> OnNodeConnectionDown;
        public event Action<StationState, StationUpdateReason> OnStationState;
        public event Action<StationState> OnStationStateReceived;
        public event Action<StationBusy> OnStationBusyReceived;
        public event Action<StationFree> OnStationFreeReceived;
        public event Action<StationConnect> OnStationConnect;
        public event Action<StationDisconnect> OnStationDisconnect;
        public event Action<CallRequest> OnCallRequest;
        public event Action<CallRequest> OnCallRequestRemoved;

        public AlphaNetClient(string ipAddress, int port, AlphaComConnctionType connectionType)
        {
            _ipAddress = ipAddress;
            _port = port;
            Stations = new StationList();
        }

        /// <summary>When true, the client asks the exchange for every station state on connect.</summary>
        public bool DoSynchronizeStates { get; set; }

        public StationList Stations { get; private set; }

        public MessagePrintFormat PrintFormat { get; private set; }

        public void SetMessagePrinformat(MessagePrintFormat format)
        {
            PrintFormat = format;
        }

        /// <summary>Connects and starts listening; throws when nothing answers at the address.</summary>
        public void Connect()
        {
            _tcp = new TcpClient();
            _tcp.Connect(_ipAddress, _port);
            _writer = new StreamWriter(_tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            _stopping = false;
            _listener = new Thread(Listen) { IsBackground = true, Name = "AlphaNetClient" };
            _listener.Start();
            OnTCPConnectionUp?.Invoke(0);
            if (DoSynchronizeStates)
            {
                SendAlphaCommand("SYNC");
            }
        }

        public bool SendAlphaCommand(string command)
        {
            try
            {
                lock (this)
                {
                    _writer.WriteLine(command);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Sends the command last built on the station.</summary>
        public bool SendAlphaCommand(StationState station)
        {
            return station?.Command != null && SendAlphaCommand(station.Command);
        }

        public void SafeStopListen()
        {
            _stopping = true;
            _tcp?.Close();
        }

        public void Dispose()
        {
            SafeStopListen();
        }

        private void Listen()
        {
            string reason = "Connection closed by the exchange";
            try
            {
                var reader = new StreamReader(_tcp.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Dispatch(line.Split('|'));
                }
            }
            catch (Exception ex)
            {
                reason = ex.Message;
            }
            if (!_stopping)
            {
                OnTCPConnectionDown?.Invoke(reason);
            }
        }

        private void Dispatch(string[] f)
        {
            switch (f[0])
            {
                case "STATE":
                    StationState st = Stations.Update(f);
                    OnStationStateReceived?.Invoke(st);
                    OnStationState?.Invoke(st, StationUpdateReason.Changed);
                    break;
                case "NODEUP":
                    OnNodeConnectionUp?.Invoke(int.Parse(f[1]));
                    break;
                case "NODEDOWN":
                    OnNodeConnectionDown?.Invoke(int.Parse(f[1]));
                    break;
                case "BUSY":
                    OnStationBusyReceived?.Invoke(new StationBusy { Station = new NetObjRef(f[1]) });
                    break;
                case "FREE":
                    OnStationFreeReceived?.Invoke(new StationFree { Station = new NetObjRef(f[1]) });
                    break;
                case "CONNECT":
                    OnStationConnect?.Invoke(new StationConnect { StationA = new NetObjRef(f[1]), StationB = new NetObjRef(f[2]) });
                    break;
                case "DISCONNECT":
                    OnStationDisconnect?.Invoke(new StationDisconnect { StationA = new NetObjRef(f[1]), StationB = new NetObjRef(f[2]) });
                    break;
                case "CALLREQ":
                case "CALLREQREMOVED":
                    var cr = new CallRequest { UniqueCallRequestID = int.Parse(f[1]), SendingStation = new NetObjRef(f[2]), ReceivingStation = new NetObjRef(f[3]) };
                    (f[0] == "CALLREQ" ? OnCallRequest : OnCallRequestRemoved)?.Invoke(cr);
                    break;
            }
        }
    }
}
