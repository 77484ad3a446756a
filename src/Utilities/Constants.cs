/*
 * Shared literals for the program, grouped into log levels, PTZ directions and speeds,
 * configuration type names, status and event texts, UI messages, and SoftClient settings and
 * commands. The log-level strings are what AppLogger.GetLogLevel compares against after
 * lowercasing the configured setting. Because these are const fields, their values are compiled
 * into each caller, so changing one means recompiling every assembly that uses it. Several texts
 * hold {0}/{1} placeholders for string.Format, and others begin or end with a space or backslash
 * so they can be joined directly to other values.
 */
#region AreaSpecific Usings
#endregion

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Utilities
{
    /// <summary>
    /// Constant Class for VideoXpert Plugin
    /// </summary>
    public class Constants
    {
        #region LogConstants

        /// <summary>
        /// Log Level - Info.
        /// </summary>
        public const string LogLevelInfo = "info";

        /// <summary>
        /// Log level - Trace
        /// </summary>
        public const string LogLevelTrace = "trace";

        /// <summary>
        /// Log level - Debug
        /// </summary>
        public const string LogLevelDebug = "debug";

        /// <summary>
        /// Log level - Error
        /// </summary>
        public const string LogLevelError = "error";

        /// <summary>
        /// Log level - Fatal
        /// </summary>
        public const string LogLevelFatal = "fatal";

        /// <summary>
        /// Log level - Warning
        /// </summary>
        public const string LogLevelWarn = "warn";

        /// <summary>
        /// VxSdkLogPath
        /// </summary>
        public const string VxSdkLogPath = @"Dranetia\OpsCenter\Logs\StentofonIntegration\VxSDK";
        #endregion

        #region PTZConstants

        /// <summary>
        /// Literal for Up command.
        /// </summary>
        public const string PTZDirectionUp = "Up";

        /// <summary>
        /// Literal for UpRight command.
        /// </summary>
        public const string PTZDirectionUpRight = "UpRight";

        /// <summary>
        /// Literal for UpLeft command.
        /// </summary>
        public const string PTZDirectionUpLeft = "UpLeft";

        /// <summary>
        /// Literal for Right command.
        /// </summary>
        public const string PTZDirectionRight = "Right";

        /// <summary>
        /// Literal for Left command.
        /// </summary>
        public const string PTZDirectionLeft = "Left";

        /// <summary>
        /// Literal for Down command.
        /// </summary>
        public const string PTZDirectionDown = "Down";

        /// <summary>
        /// Literal for DownRight command.
        /// </summary>
        public const string PTZDirectionDownRight = "DownRight";

        /// <summary>
        /// Literal for DownLeft command.
        /// </summary>
        public const string PTZDirectionDownLeft = "DownLeft";

        /// <summary>
        /// Literal for Stop command.
        /// </summary>
        public const string PTZDirectionStop = "Stop";

        /// <summary>
        /// Literal for ZoomIn command.
        /// </summary>
        public const string PTZDirectionZoomIn = "ZoomIn";

        /// <summary>
        /// Literal for ZoomOut command.
        /// </summary>
        public const string PTZDirectionZoomOut = "ZoomOut";

        /// <summary>
        /// Pan Tilt Zoom Speed (+).
        /// </summary>
        public const int PtzSpeedPositive = 5;

        /// <summary>
        /// Pan Tilt Zoom Speed (-).
        /// </summary>
        public const int PtzSpeedNegative = -5;

        /// <summary>
        /// Pan Tilt Zoom Speed (0).
        /// </summary>
        public const int PtzSpeedZero = 0;

        #endregion

        #region ConfigurationConstants

        public const string AlphacomConfigurationDataObjectClientType = "StentofonAlphacomCredentials";
        public const string AlphaComCameraTurbineListTypePublic = "StentofonCameraTurbineList";
        public const string AlphaComEventType = "AlphaComEvent";
        public const string AlphaComServerText = "AlphaCom Server";
        public const string VxEventType = "VxEvent";
        /// <summary>
        /// The title and the question text of a yes/no delete confirmation.
        /// </summary>
        public const string DeleteConfirmationTitle = "Delete Linked Entry";
        public const string DeleteConfirmationMessage = "Do you really want to delete this entry?";

        #endregion

        #region StationStateModificationConstants
        /// <summary>
        /// The trailing space lets a station identifier be appended directly, so "Station " + "101"
        /// gives "Station 101".
        /// </summary>
        public const string StationText = "Station ";
        public const string TcpUpText = "TCP Up for AlphaCom";
        public const string TcpDownText = "TCP Down for AlphaCom";
        /// <summary>
        /// Needs string.Format with one argument, so string.Format(NodeDownText, 3) gives "Node 3
        /// Down for AlphaCom"; NodeUpText works the same way.
        /// </summary>
        public const string NodeDownText = "Node {0} Down for AlphaCom";
        public const string NodeUpText = "Node {0} Up for AlphaCom";
        public const string BroadcastCallText = "Broadcast Call";
        /// <summary>
        /// Both start with a space so they can follow another text, so BroadcastCallText +
        /// CallAcceptedText gives "Broadcast Call Accepted".
        /// </summary>
        public const string CallAcceptedText = " Accepted";
        public const string CallRejectedText = " Rejected";
        #endregion

        #region EventGenerationConstants
        public const string Incomingcall = "Incoming call";
        public const string OutgoingCall = "Outgoing call";
        public const string ConnectedOkText = "Connected OK";
        public const string InitOkText = "Init Ok";
        #endregion
        /// <summary>
        /// Kept as a string, not a number, so it compares and concatenates as text.
        /// </summary>
        public const string AllCallNumber = "84";
        /// <summary>
        /// The trailing hyphen makes this a prefix, so "Stentofon-" + "X" gives "Stentofon-X".
        /// </summary>
        public const string BookmarkDescription = "Stentofon-";
        /// <summary>
        /// This and PluginStateFile start with a backslash, so they append straight onto a folder
        /// path that has no trailing separator.
        /// </summary>
        public const string EventsListFile = @"\EventsFile.xml";
        public const string PluginStateFile = @"\PluginState.xml";

        #region UIConstants

        public const string AlphaComConnectionErrorText = "AlphaCom server connection unavailable";
        /// <summary>
        /// Takes two arguments, so string.Format(AlphaComConnectionStatusText, "srv", 1) gives
        /// "Connected to AlphaCom server srv : 1".
        /// </summary>
        public const string AlphaComConnectionStatusText = "Connected to AlphaCom server {0} : {1}";
        /// <summary>
        /// Takes two arguments, so string.Format(CallStatusText, "A", "B") gives "Call from A to
        /// B".
        /// </summary>
        public const string CallStatusText = "Call from {0} to {1}";
        public const string FileNotFoundHeader = "File Not Found";
        /// <summary>
        /// Names the same file as SoftClientExeText, so keep the two in step if the file name
        /// changes.
        /// </summary>
        public const string FileNotFoundText = "Selected folder doesn't contain SoftClient.exe";
        public const string FileNotFoundMessage = "Please select the folder where SoftClient is installed.";
        public const string ConnectionFailureHeader = "Connection Failure.";
        public const string ConnectionFailureText = "SoftClient could not connect to AlphaCom";
        /// <summary>
        /// Ends with ": " so a directory number can be appended directly.
        /// </summary>
        public const string ConnectionFailureMessage = "Unable to connect to AlphaCom server with the directory number : ";
        public const string MicInNotConnectedHeader = "Audio Input Not Found";
        public const string MicInNotConnectedText = "The WorkStation does not have a mic connected";
        public const string MicInNotConnectedMessage = "Please connect a mic to continue.";

        #endregion
        public const string SIPText = "Sip";
        public const string IdText = "id";

        public const string SoftClientText = "SoftClient";
        public const string WindowPopUpOnIncommingCallText = "windowPopUpOnIncommingCall";
        public const string WindowPopUpOnCAllRequestText = "windowPopUpOnCAllRequest";
        public const string WindowHideOnCallEndText = "windowHideOnCallEnd";
        /// <summary>
        /// These are lowercase, unlike bool.ToString(), which gives "True" and "False", so
        /// comparing them against a formatted bool needs case-insensitive matching.
        /// </summary>
        public const string TrueText = "true";
        public const string FalseText = "false";
        /// <summary>
        /// Both paths start with a backslash and are relative, so they must be appended onto a base
        /// folder.
        /// </summary>
        public const string SoftClientConfigFilePath = @"\STENTOFON\SoftClient.ini";
        public const string SoftClientExePath = @"\STENTOFON\SoftClient\SoftClient.exe";
        /// <summary>
        /// Uses the "description|pattern" form of Windows file-dialog filters, so the dialog shows
        /// "Exe Files" and lists only *.exe.
        /// </summary>
        public const string ExeFilter = "Exe Files|*.exe";
        public const string SoftClientExeText = "SoftClient.exe";

        public const uint MicrophoneValue = 4;
        public const string CallTransferCommand = "$SCRT";
        public const string CancelCallCommand = "$CANM";
        /// <summary>
        /// Starts with a space so it can be appended after another command token.
        /// </summary>
        public const string FreshLineCommand = " L";


    }
}
