// Stand-in for the AlphaNet client library's message types (Stentofon.AlphaCom.AlphaNet.Messages).
// Own code, written from the plug-in's calls; the commands are text lines for the exchange stand-in.
using System;

namespace Stentofon.AlphaCom.AlphaNet.Messages
{
    /// <summary>Line states of a station; only the ones the plug-in compares with.</summary>
    public enum ST : byte
    {
        Idle = 0,
        OnAirRes = 18
    }

    /// <summary>Hardware types of IP stations; StPCsoft is the PC soft client.</summary>
    public enum IPStationType : ushort
    {
        Unknown = 0,
        StPCsoft = 28708
    }

    /// <summary>Who holds the M-key: the local operator or the remote station.</summary>
    public enum KeyPressState
    {
        pskmLocal,
        pskmRemote
    }

    /// <summary>How the client prints messages in its traces.</summary>
    public enum MessagePrintFormat
    {
        FormatProtocol,
        FormatProtocolStatusExtensionsStrings
    }

    /// <summary>Why a station state was reported.</summary>
    public enum StationUpdateReason
    {
        Synchronize,
        Changed
    }

    /// <summary>A reference to a station by its directory number.</summary>
    public class NetObjRef
    {
        private readonly string _dirNo;

        public NetObjRef(string dirNo)
        {
            _dirNo = dirNo;
        }

        public string GetDirNo()
        {
            return _dirNo;
        }

        public override string ToString()
        {
            return _dirNo;
        }
    }

    /// <summary>The state of one station as the exchange reports it; commands are built on it and sent with SendAlphaCommand.</summary>
    public class StationState
    {
        private bool _busy;

        public NetObjRef DirectoryNumber { get; set; }
        public string DisplayText { get; set; }
        public int StationType { get; set; }
        public ushort IPStHwTypeID { get; set; }
        public byte LineState { get; set; }
        public int UniqueStationID { get; set; }
        public NetObjRef RelatedStation { get; set; }

        /// <summary>The command built by the last MakeCommand call, sent by AlphaNetClient.SendAlphaCommand.</summary>
        public string Command { get; private set; }

        public bool IsBusy()
        {
            return _busy;
        }

        public void SetBusyState(bool busy)
        {
            _busy = busy;
        }

        public bool MakeCommandCallSetup(StationState destination)
        {
            return MakeCommandCallSetup(destination?.DirectoryNumber);
        }

        public bool MakeCommandCallSetup(NetObjRef destination)
        {
            return Make(destination == null ? null : "$CALL L" + DirNo + " L" + destination.GetDirNo());
        }

        public bool MakeCommandCKey()
        {
            return Make("$CKEY L" + DirNo);
        }

        public bool MakeCommandMKey(KeyPressState state)
        {
            return Make("$MKEY L" + DirNo + (state == KeyPressState.pskmLocal ? " LOCAL" : " REMOTE"));
        }

        public bool MakeCommandDialDigits(string digits)
        {
            return Make(string.IsNullOrEmpty(digits) ? null : "$DIAL L" + DirNo + " " + digits);
        }

        public override string ToString()
        {
            return (DirNo + " " + DisplayText).Trim();
        }

        private string DirNo
        {
            get { return DirectoryNumber?.GetDirNo(); }
        }

        private bool Make(string command)
        {
            Command = DirectoryNumber == null ? null : command;
            return Command != null;
        }
    }

    /// <summary>A station asks another to call it back.</summary>
    public class CallRequest
    {
        public int UniqueCallRequestID { get; set; }
        public NetObjRef SendingStation { get; set; }
        public NetObjRef ReceivingStation { get; set; }

        public override string ToString()
        {
            return UniqueCallRequestID + ": " + SendingStation + " -> " + ReceivingStation;
        }
    }

    public class StationBusy
    {
        public NetObjRef Station { get; set; }
    }

    public class StationFree
    {
        public NetObjRef Station { get; set; }
    }

    public class StationConnect
    {
        public NetObjRef StationA { get; set; }
        public NetObjRef StationB { get; set; }
    }

    public class StationDisconnect
    {
        public NetObjRef StationA { get; set; }
        public NetObjRef StationB { get; set; }
    }

    /// <summary>Information about an exchange node.</summary>
    public class DeviceInfo
    {
        public uint SourceNode { get; set; }

        public uint GetSourceNode()
        {
            return SourceNode;
        }
    }
}
