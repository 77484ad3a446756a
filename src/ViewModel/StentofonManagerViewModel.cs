/*
 * Backs the Stentofon manager screen. It holds the station lists, the dialer text, call and
 * connection status and an event list, and it exposes relay commands that the view binds to.
 * DialedNumber and SelectedTurbineStationState keep each other in step: each setter writes the
 * other only when the values differ, so the two settle instead of looping. Calls go through
 * MakeCallToTurbineStation. It sends numbers starting with "84" to MakeBroadcastCall and all other
 * numbers to CallTurbineStation, which builds commands on the desktop station and sends them
 * through AlphaComModel.Instance.Client. Successful calls are logged into both AlphaComVxEvents
 * and Plugin.AlphaComVxEvents. ViewModelLocator.LinkVM supplies the desktop station, the
 * camera-to-turbine links and the soft-client ini reader, and the RoutePCAudio setter starts the
 * soft-client workflow.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Dranetia.Phoenix.Common.Dialogs;
using Dranetia.Phoenix.PluginHostInterfaces;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Events;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Models;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.PluginAPI;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Properties;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.SdkApi;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Utilities;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Views;
using Stentofon.AlphaCom.AlphaNet.Messages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using VxSdkNet;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.ViewModel
{
    public class StentofonManagerViewModel : ViewModelBase
    {

        #region Variable Declarations
        /// <summary>
        /// Master station list. SelectedDesktopStationState rebuilds _dialableStations from it, and
        /// ChangeSelectedRemoteStation searches it for an exact number match. Replacing it through
        /// the Stations setter does not rebuild _dialableStations until the desktop selection
        /// changes again.
        /// </summary>
        private ObservableCollection<StationState> _stations = new ObservableCollection<StationState>();
        /// <summary>
        /// Holds every station in _stations except the selected desktop station. It is cleared and
        /// refilled in place, so bindings keep the same collection instance.
        /// </summary>
        private ObservableCollection<StationState> _dialableStations = new ObservableCollection<StationState>();

        /// <summary>
        /// Starts as a new StationState rather than null. Its setter still handles a null station
        /// or a null DirectoryNumber by clearing DialedNumber.
        /// </summary>
        private StationState _selectedTurbineStationState = new StationState();

        /// <summary>
        /// Event rows for the view, newest first, because every insert goes to index 0.
        /// ResetEventList prunes rows older than one day.
        /// </summary>
        private ObservableCollection<IEvent> _alphaComVxEvents = new ObservableCollection<IEvent>();

        #region Private Fields
        private bool _showLogin;
        private bool _showLoading;
        /// <summary>
        /// Both flags start true, so the call button shows and calls are allowed before any
        /// selection is made.
        /// </summary>
        private bool _shouldShowCallButton = true;
        private bool _canMakeCalls = true;


        /// <summary>
        /// Directory number string of the last turbine station that CallTurbineStation set up a
        /// call to. Redial looks it up again in the state storage.
        /// </summary>
        private string _lastCalledTurbineStationState;
        private string _dialedNumber;
        private string _connectionStatusText;
        private string _callStatusText;
        private bool _shouldShowDialerTextClearButton;
        private int _selectedTurbineStationStateIndex;
        private StationState _selectedDesktopStationState;
        private bool _routePCAudio;
        private bool _routePCAudioEnabled;
        private bool _hasLinkedMultipleTurbines;
        /// <summary>
        /// DisconnectCall uses this station before the desktop station whenever its DirectoryNumber
        /// is set, and then replaces it with a new StationState. It is a public field, so changing
        /// it raises no property notification.
        /// </summary>
        public StationState _receivingStation = new StationState();
        /// <summary>
        /// Refilled by DropDown with the turbines linked to the camera of the expanded event row.
        /// </summary>
        private ObservableCollection<StationState> _linkedTurbineStations = new ObservableCollection<StationState>();
        /// <summary>
        /// Starts Offline. StartSoftClient moves it to Connecting and then waits for it to be
        /// changed to Online or Offline.
        /// </summary>
        private SoftClientState _isSoftClientOnline = SoftClientState.Offline;

        #endregion private Fields
        #endregion

        #region Relay Commands

        /// <summary>
        /// Gets the CloseCommand.
        /// </summary>
        public RelayCommand CloseCommand { get; private set; }

        public RelayCommand CheckConnectionCommand { get; private set; }

        /// <summary>
        /// Gets the AlphacomConfigureWindowShowCommnad.
        /// </summary>
        public RelayCommand AlphacomConfigureWindowShowCommnad { get; private set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// When true, EstablishAlphacomConnection opens the configure window instead of connecting
        /// directly through LinkVM.
        /// </summary>
        public bool ShowLogin
        {
            get
            {
                return _showLogin;
            }

            set
            {
                _showLogin = value;
                RaisePropertyChanged("ShowLogin");
            }
        }

        public bool ShowLoading
        {
            get
            {
                return _showLoading;
            }

            set
            {
                _showLoading = value;
                RaisePropertyChanged("ShowLoading");
            }
        }

        /// <summary>
        /// All commands below are created in the constructor. Each is a method group bound to this
        /// instance.
        /// </summary>
        public RelayCommand CallTurbineStationCommand { get; private set; }

        public RelayCommand DisconnectCallCommand { get; private set; }

        public RelayCommand<string> DialDigitCommand { get; private set; }

        public RelayCommand MKeyMouseDownCommand { get; private set; }

        public RelayCommand MKeyMouseUpCommand { get; private set; }

        public RelayCommand BroadcastCallCommand { get; private set; }

        public RelayCommand ClearCommand { get; private set; }

        public RelayCommand DialerTextInputCommand { get; private set; }

        public RelayCommand<IEvent> CallToLinkedTurbineStationOnEventCommand { get; private set; }

        public RelayCommand<IEvent> DropDownCommand { get; private set; }

        public RelayCommand<StationState> CallCommand { get; private set; }

        public RelayCommand<IEvent> ShowStreamFromCameraOnEventCommand { get; set; }

        public RelayCommand<IEvent> AddBookmarkForEventCommand { get; set; }

        public RelayCommand ClearEventListCommand { get; set; }

        public RelayCommand RedialCommand { get; set; }

        /// <summary>
        /// Collection of stations list
        /// </summary>
        public ObservableCollection<StationState> Stations
        {
            get
            {
                return _stations;
            }

            set
            {
                _stations = value;
                RaisePropertyChanged("Stations");
            }
        }

        public ObservableCollection<StationState> DialableStations
        {
            get
            {
                return _dialableStations;
            }
            set
            {
                _dialableStations = value;
                RaisePropertyChanged("DialableStations");
            }
        }


        /// <summary>
        /// Selected Station
        /// </summary>
        public StationState SelectedTurbineStationState
        {
            get
            {
                return _selectedTurbineStationState;
            }
            set
            {
                _selectedTurbineStationState = value;

                // When the new station has a number, DialedNumber is written only if it differs.
                // That check ends the cycle DialedNumber setter -> ChangeSelectedRemoteStation ->
                // this setter. Example: selecting station "1201" while "12" is dialed sets
                // DialedNumber to "1201". ChangeSelectedRemoteStation then finds the selection
                // already matches and sets nothing.
                if (_selectedTurbineStationState?.DirectoryNumber != null)
                {
                    if (DialedNumber != SelectedTurbineStationState?.DirectoryNumber?.GetDirNo())
                    {
                        DialedNumber = SelectedTurbineStationState?.DirectoryNumber?.GetDirNo();
                    }
                }
                else
                {
                    // A null station, or one without a number, clears the dialer. Through
                    // ChangeSelectedRemoteStation that usually also sets the selection index to
                    // -1.
                    DialedNumber = string.Empty;
                }
                RaisePropertyChanged("SelectedTurbineStationState");
            }
        }


        /// <summary>
        /// Selected Station
        /// </summary>
        public StationState SelectedDesktopStationState
        {
            get
            {
                return _selectedDesktopStationState;
            }
            set
            {
                _selectedDesktopStationState = value;

                // Rebuilds the dialable list by comparing directory numbers with the new desktop
                // station. When the new value is null, the condition fails for each station and
                // the list ends empty.
                _dialableStations.Clear();
                foreach (StationState station in _stations)
                {
                    if (_selectedDesktopStationState != null && station.DirectoryNumber.GetDirNo() != _selectedDesktopStationState.DirectoryNumber.GetDirNo())
                    {
                        _dialableStations.Add(station);
                    }
                }

                RaisePropertyChanged("DialableStations");

                // A busy desktop station hides the call button. The status text is filled only
                // when it is empty and the related station has a number, so an existing status
                // line is kept. StationState's string form supplies both names in "Call from A to
                // B".
                if (_selectedDesktopStationState?.DirectoryNumber != null && _selectedDesktopStationState.IsBusy())
                {
                    ShouldShowCallButton = false;

                    if (string.IsNullOrEmpty(CallStatusText) && !string.IsNullOrEmpty(SelectedDesktopStationState.RelatedStation?.GetDirNo()))
                    {
                        CallStatusText = $"Call from {_selectedDesktopStationState} to {_selectedDesktopStationState.RelatedStation}";
                    }
                }
                else
                {
                    ShouldShowCallButton = true;
                }

                RaisePropertyChanged("SelectedDesktopStationState");
            }
        }

        public ObservableCollection<IEvent> AlphaComVxEvents
        {
            get
            {
                return _alphaComVxEvents;
            }

            set
            {
                _alphaComVxEvents = value;
                RaisePropertyChanged("AlphaComVxEvents");
            }
        }

        public bool HasLinkedMultipleTurbines
        {
            get
            {
                return _hasLinkedMultipleTurbines;
            }

            set
            {
                _hasLinkedMultipleTurbines = value;
                RaisePropertyChanged("HasLinkedMultipleTurbines");
            }
        }

        public string DialedNumber
        {
            get
            {
                return _dialedNumber;
            }

            set
            {
                _dialedNumber = value;
                ChangeSelectedRemoteStation();
                RaisePropertyChanged("DialedNumber");
            }
        }

        public string ConnectionStatusText
        {
            get
            {
                return _connectionStatusText;
            }

            set
            {
                _connectionStatusText = value;
                RaisePropertyChanged("ConnectionStatusText");
            }
        }

        public string CallStatusText
        {
            get
            {
                return _callStatusText;
            }

            set
            {
                _callStatusText = value;
                RaisePropertyChanged("CallStatusText");
            }
        }

        public bool ShouldShowDialerTextClearButton
        {
            get
            {
                return _shouldShowDialerTextClearButton;
            }

            set
            {
                _shouldShowDialerTextClearButton = value;
                RaisePropertyChanged("ShouldShowDialerTextClearButton");
            }
        }

        public bool ShouldShowCallButton
        {
            get
            {
                return _shouldShowCallButton;
            }

            set
            {
                _shouldShowCallButton = value;
                RaisePropertyChanged("ShouldShowCallButton");
            }
        }
        public int SelectedTurbineStationStateIndex
        {
            get
            {
                return _selectedTurbineStationStateIndex;
            }

            set
            {
                _selectedTurbineStationStateIndex = value;
                RaisePropertyChanged("SelectedTurbineStationStateIndex");
            }
        }

        public bool CanMakeCalls
        {
            get
            {
                return _canMakeCalls;
            }

            set
            {
                _canMakeCalls = value;
                RaisePropertyChanged("CanMakeCalls");
            }
        }

        public string LastCalledTurbineStationState
        {
            get
            {
                return _lastCalledTurbineStationState;
            }

            set
            {
                _lastCalledTurbineStationState = value;
                RaisePropertyChanged("LastCalledTurbineStationState");
            }
        }

        public bool RoutePCAudio
        {
            get
            {
                return _routePCAudio;
            }

            set
            {
                _routePCAudio = value;
                // Turning routing on requires an active audio endpoint that
                // CheckForConnectedHeadphones accepts, and then hands over to OpenSoftClient.
                // OpenSoftClient may set RoutePCAudio back to false, which runs the off branch of
                // this same setter in a nested call before the outer call raises its notification.
                if (_routePCAudio)
                {
                    if (CheckForConnectedHeadphones())
                        OpenSoftClient();
                    else
                    {
                        ErrorDialog softClientError = new ErrorDialog(new ErrorDialogViewModel("Audio Input Not Found", "The WorkStation does not have a mic connected", "Please connect a mic to continue.", 300));
                        softClientError.ShowDialog();
                        // Clearing the backing field directly skips the off branch, so no desktop
                        // station is restored and no command is sent. The RaisePropertyChanged
                        // below still tells the view the value is false.
                        _routePCAudio = false;
                    }
                }
                else
                {
                    // Turning routing off restores this view model's desktop station from LinkVM.
                    // It then sends the "$SCRT L" command built with LinkVM's desktop station
                    // number.
                    SelectedDesktopStationState = ViewModelLocator.LinkVM.SelectedDesktopStationState;
                    AlphaComModel.Instance.Client.SendAlphaCommand("$SCRT L" + ViewModelLocator.LinkVM.SelectedDesktopStationState?.DirectoryNumber?.GetDirNo());
                }
                RaisePropertyChanged("RoutePCAudio");

            }
        }

        public bool RoutePCAudioEnabled
        {
            get
            {
                return _routePCAudioEnabled;
            }

            set
            {
                _routePCAudioEnabled = value;
                RaisePropertyChanged("RoutePCAudioEnabled");
            }
        }

        public SoftClientState IsSoftClientOnline
        {
            get
            {
                return _isSoftClientOnline;
            }

            set
            {
                _isSoftClientOnline = value;
                RaisePropertyChanged("IsSoftClientOnline");
            }
        }

        public ObservableCollection<StationState> LinkedTurbineStations
        {
            get
            {
                return _linkedTurbineStations;
            }

            set
            {
                _linkedTurbineStations = value;
                RaisePropertyChanged("LinkedTurbineStations");
            }
        }

        #endregion

        /// <summary>
        /// Binds each command to its handler. CloseCommand captures AlphaComModel.Instance as it is
        /// at construction, so Close runs on that instance.
        /// </summary>
        public StentofonManagerViewModel()
        {
            this.CloseCommand = new RelayCommand(AlphaComModel.Instance.Close);
            this.CheckConnectionCommand = new RelayCommand(EstablishAlphacomConnection);
            this.AlphacomConfigureWindowShowCommnad = new RelayCommand(OpenLoginWindow);
            this.CallTurbineStationCommand = new RelayCommand(MakeCallToTurbineStation);
            this.DisconnectCallCommand = new RelayCommand(DisconnectCall);
            this.DialDigitCommand = new RelayCommand<string>(DialDigit);
            this.MKeyMouseDownCommand = new RelayCommand(MKeyMouseDown);
            this.MKeyMouseUpCommand = new RelayCommand(MKeyMouseUp);
            this.BroadcastCallCommand = new RelayCommand(MakeBroadcastCall);
            this.ClearCommand = new RelayCommand(Clear);
            this.DialerTextInputCommand = new RelayCommand(CheckDialedText);
            this.CallToLinkedTurbineStationOnEventCommand = new RelayCommand<IEvent>(CallToLinkedTurbineStationOnEvent);
            this.ShowStreamFromCameraOnEventCommand = new RelayCommand<IEvent>(ShowStreamFromCameraOnEvent);
            this.AddBookmarkForEventCommand = new RelayCommand<IEvent>(AddBookmarkForEvent);
            this.ClearEventListCommand = new RelayCommand(ClearEventList);
            this.RedialCommand = new RelayCommand(Redial);
            this.DropDownCommand = new RelayCommand<IEvent>(DropDown);
            this.CallCommand = new RelayCommand<StationState>(Call);
        }

        /// <summary>
        /// Acts only on rows of type "VxEvent" that have at least one linked data source, and other
        /// rows leave LinkedTurbineStations as it was. Only the first linked source is used. A link
        /// matches when its camera Id string contains that source's Id, so an exact match also
        /// passes. The rebuild runs on the dispatcher because the collection is bound to the view.
        /// </summary>
        private void DropDown(IEvent eventObj)
        {
            AppLogger.Trace("AlphaComModel::DropDown - Start");
            if (eventObj.Type == "VxEvent")
            {
                if (eventObj.LinkedDataSource?.Count > 0)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        LinkedTurbineStations?.Clear();
                        foreach (LinkedCameraAndTurbine linkedCameraTurbine in ViewModelLocator.LinkVM.LinkedCameraAndTurbineList)
                        {
                            //Only turbines linked to this camera are populated in the event row
                            if (linkedCameraTurbine.Camera.Id.Contains(eventObj.LinkedDataSource.First().Id))
                            {
                                LinkedTurbineStations.Add(linkedCameraTurbine.TurbineStation);
                            }
                        }
                    }
                    );
                }
            }
            AppLogger.Trace("AlphaComModel::DropDown - End");
        }

        /// <summary>
        /// The station is looked up again in the state storage by its number, and the first stored
        /// match becomes the selection. The passed object is not selected directly. The number must
        /// exist in the storage, because First is used. The selection is set on the dispatcher
        /// because its setter updates bound properties, and the call itself is then made on the
        /// calling thread.
        /// </summary>
        private void Call(StationState station)
        {
            AppLogger.Trace("AlphaComModel::Call - Start");

            Application.Current.Dispatcher.Invoke(() =>
            {
                SelectedTurbineStationState = AlphaComModel.Instance.StateStorage.GetStationListMatchingDirnNo(station.DirectoryNumber.GetDirNo())?.First();
            });
            MakeCallToTurbineStation();
            AppLogger.Trace("AlphaComModel::Call - End");
        }

        /// <summary>
        /// Method toi check whether WorkStation has input devices connected or not 
        /// </summary>
        private bool CheckForConnectedHeadphones()
        {
            // Scans active endpoints of both data flows and reads each endpoint's form-factor
            // property. The result is true if any endpoint reports the value 4. An exception is
            // logged, and whatever value was found before it is returned.
            AppLogger.Trace("AlphaComModel::CheckForConnectedHeadphones - Start");
            bool retVal = false;

            try
            {
                var enumerator = new NAudio.CoreAudioApi.MMDeviceEnumerator();

                foreach (var endpoint in enumerator.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.All, NAudio.CoreAudioApi.DeviceState.Active))
                {
                    var key = NAudio.CoreAudioApi.PropertyKeys.PKEY_AudioEndpoint_FormFactor;

                    var ps = endpoint.Properties;

                    for (int n = 0; n < ps.Count; ++n)
                    {
                        var prop = ps.Get(n);
                        if (prop.Equals(key))
                        {
                            var form = (uint)ps.GetValue(n).Value;

                            if (form == 4)
                                retVal = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.ErrorException(ex);
            }
            AppLogger.Trace("AlphaComModel::CheckForConnectedHeadphones - End");
            return retVal;
        }

        /// <summary>
        /// Method to open soft-client
        /// </summary>
        public void OpenSoftClient()
        {
            // The soft-client number is the Sip id before the first '@'. For example, "2001@x"
            // gives "2001", and an id without '@' gives the whole id. The first branch runs only
            // when the three ini flags hold exactly the strings this method writes, compared
            // case-sensitively, and the number matches LinkVM.SoftClientNumber and is longer than
            // one character. Any other state goes to the reconfigure branch, which kills running
            // SoftClient processes and rewrites the ini before starting.
            AppLogger.Trace("AlphaComModel::OpenSoftClient - Start");
            Process[] pname = Process.GetProcessesByName("SoftClient");
            var userAlphaId = ViewModelLocator.LinkVM._reader.IniReadValue("Sip", "id");
            var userNumber = userAlphaId.Split('@').First();

            //Queued-Call Mode
            if (ViewModelLocator.LinkVM._reader.IniReadValue("Sip", "windowPopUpOnIncommingCall") == "false"
                && ViewModelLocator.LinkVM._reader.IniReadValue("Sip", "windowPopUpOnCAllRequest") == "false"
                && ViewModelLocator.LinkVM._reader.IniReadValue("Sip", "windowHideOnCallEnd") == "true"
                && userNumber.Length > 1 && userNumber == ViewModelLocator.LinkVM.SoftClientNumber)
            {
                // The soft client is already running with the expected settings. It is transferred
                // to only if its station reports line state 18 and LinkVM has a desktop station;
                // each other case turns routing off.
                if (pname.Length != 0)
                {
                    if (AlphaComModel.Instance.StateStorage.GetStationListMatchingDirnNo(ViewModelLocator.LinkVM.SoftClientNumber)?.First()?.LineState == 18)
                    {
                        if (ViewModelLocator.LinkVM.SelectedDesktopStationState?.DirectoryNumber != null)
                        {
                            CallTransfer();
                        }
                        else
                        {
                            AppLogger.Error("Error configuring SoftClient");
                            RoutePCAudio = false;
                        }
                    }
                    else
                    {
                        ShowSoftClientError();
                        RoutePCAudio = false;
                    }
                }
                else
                {
                    // The soft client is configured but not running. It is started unless its
                    // station already reports line state 18, which is treated as an error.
                    if (AlphaComModel.Instance.StateStorage.GetStationListMatchingDirnNo(ViewModelLocator.LinkVM.SoftClientNumber)?.First()?.LineState != 18)
                    {
                        StartSoftClient();
                    }
                    else
                    {
                        ShowSoftClientError();
                        RoutePCAudio = false;
                    }
                }

            }
            else
            {
                if (pname.Length != 0)
                {
                    foreach (Process prs in pname)
                    {
                        prs.Kill();
                    }
                }
                // The line-state check is made after the processes are killed, so a station still
                // reporting 18 stops the restart and shows the error.
                if (AlphaComModel.Instance.StateStorage.GetStationListMatchingDirnNo(ViewModelLocator.LinkVM.SoftClientNumber)?.First()?.LineState == 18)
                {
                    ShowSoftClientError();
                    RoutePCAudio = false;
                }
                else
                {
                    //Configure soft-client 
                    ViewModelLocator.LinkVM._reader.IniWriteValue("Sip", "windowPopUpOnIncommingCall", "false");
                    ViewModelLocator.LinkVM._reader.IniWriteValue("Sip", "windowPopUpOnCAllRequest", "false");
                    ViewModelLocator.LinkVM._reader.IniWriteValue("Sip", "windowHideOnCallEnd", "true");
                    // Keeps everything from the first '@' onward and swaps in the soft-client
                    // number. For example, "2001@x" with SoftClientNumber "3005" becomes "3005@x".
                    ViewModelLocator.LinkVM._reader.IniWriteValue("Sip", "id", ViewModelLocator.LinkVM.SoftClientNumber + userAlphaId.Substring(userNumber.Length));
                    StartSoftClient();
                }
            }
            AppLogger.Trace("AlphaComModel::OpenSoftClient - End");
        }

        /// <summary>
        /// Runs on the dispatcher and first makes the soft client's station this view model's
        /// desktop station; its setter also rebuilds the dialable list without that station. The
        /// command then pairs LinkVM's desktop number, read from LinkVM, with the soft client's
        /// number, read from this view model's now-updated selection.
        /// </summary>
        private void CallTransfer()
        {
            AppLogger.Trace("AlphaComModel::CallTransfer - Start");
            Application.Current.Dispatcher.Invoke(() =>
            {
                SelectedDesktopStationState = AlphaComModel.Instance.StateStorage.GetStationListMatchingDirnNo(ViewModelLocator.LinkVM.SoftClientNumber)?.First();
                AlphaComModel.Instance.Client.SendAlphaCommand("$SCRT L" + ViewModelLocator.LinkVM.SelectedDesktopStationState?.DirectoryNumber.GetDirNo() + " L"
                    + SelectedDesktopStationState?.DirectoryNumber?.GetDirNo());
            });
            AppLogger.Trace("AlphaComModel::CallTransfer - End");
        }

        /// <summary>
        /// Launches the executable at LinkVM.SoftClientPath and marks the state Connecting on the
        /// calling thread. The background task loops until IsSoftClientOnline is changed elsewhere
        /// or RoutePCAudio becomes false. Online leads to CallTransfer, which marshals itself. Any
        /// other outcome resets the state to Offline and turns routing off on the dispatcher. The
        /// End trace is written before the task finishes.
        /// </summary>
        private async void StartSoftClient()
        {
            AppLogger.Trace("AlphaComModel::StartSoftClient - Start");
            Process.Start(ViewModelLocator.LinkVM.SoftClientPath);
            IsSoftClientOnline = SoftClientState.Connecting;
            Task.Run(() =>
            {
                while (IsSoftClientOnline == SoftClientState.Connecting && RoutePCAudio == true) { };
                if (IsSoftClientOnline == SoftClientState.Online)
                {
                    CallTransfer();
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        IsSoftClientOnline = SoftClientState.Offline;
                        RoutePCAudio = false;
                    });
                }
            });

            AppLogger.Trace("AlphaComModel::StartSoftClient - End");

        }

        /// <summary>
        /// Error dialog to show if soft-client unable to connect
        /// </summary>
        private void ShowSoftClientError()
        {
            // Restores the desktop station from LinkVM before the modal dialog, so the view shows
            // the original station while the error is up. Routing is switched off once the dialog
            // closes.
            AppLogger.Trace("AlphaComModel::ShowSoftClientError - Start");
            SelectedDesktopStationState = ViewModelLocator.LinkVM.SelectedDesktopStationState;
            ErrorDialog softClientError = new ErrorDialog(new ErrorDialogViewModel("Connection Failure.", "SoftClient could not connect to AlphaCom", "Unable to connect to AlphaCom server with the directory number : " + ViewModelLocator.LinkVM.SoftClientNumber, 300));
            softClientError.ShowDialog();
            RoutePCAudio = false;
            AppLogger.Trace("AlphaComModel::ShowSoftClientError - End");
        }
        /// <summary>
        /// method to open login window
        /// </summary>
        public async void OpenLoginWindow()
        {
            // With the DebugTestData setting on and no connected systems, LinkVM is seeded with
            // one sample system, which is then selected. The window scan runs on the dispatcher
            // and opens ConfigureWindow only when none is already open, so repeated commands do
            // not stack dialogs. ShowDialog blocks inside Dispatcher.Invoke, so this method
            // returns only after the window closes.
            AppLogger.Trace("AlphaComModel::OpenLoginWindow - Start");
            bool isWindowOpen = false;
            if (Settings.Default.DebugTestData)
            {
                if (ViewModelLocator.LinkVM.NumberOfConnectedSystems == 0)
                {
                    List<SystemInfo> systemList = new List<SystemInfo>();
                    var sample = new SystemInfo();
                    sample.BaseURI = "https://203.0.113.10/";
                    sample.Id = "5f563b8d-312c-43cc-ac99-1d695ac40f0d";
                    sample.Name = "VX SYSTEM";
                    sample.AuthToken = string.Empty;
                    systemList.Add(sample);
                    if (ViewModelLocator.LinkVM.NumberOfConnectedSystems != systemList.Count)
                    {
                        ViewModelLocator.LinkVM.NumberOfConnectedSystems = systemList.Count;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                ViewModelLocator.LinkVM.ConnectedSystems = new ObservableCollection<SystemInfo>(systemList);
                                ViewModelLocator.LinkVM.SelectedSystem = ViewModelLocator.LinkVM.ConnectedSystems[0];
                                AppLogger.Trace("OpenLoginWindow: SelectedSystem[0] = " + ViewModelLocator.LinkVM.SelectedSystem.BaseURI);
                            }
                            catch (Exception ex) { AppLogger.Trace("OpenLoginWindow Exception: " + ex.Message); }
                        });
                    }
                }

            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (Window w in Application.Current.Windows)
                {
                    if (w is ConfigureWindow)
                    {
                        isWindowOpen = true;
                    }
                }
                if (!isWindowOpen)
                {
                    var configure = new ConfigureWindow();
                    configure.ShowDialog();
                }
            });

            AppLogger.Trace("AlphaComModel::OpenLoginWindow - End");
        }

        /// <summary>
        /// Method to establish connection
        /// </summary>
        public async void EstablishAlphacomConnection()
        {
            // Chooses between the configure window and a direct LinkVM.Connect based on ShowLogin.
            AppLogger.Trace("AlphaComModel::EstablishAlphacomConnection - Start");
            if (ShowLogin) OpenLoginWindow(); else ViewModelLocator.LinkVM.Connect();
            AppLogger.Trace("AlphaComModel::EstablishAlphacomConnection - End");
        }

        /// <summary>
        /// Does nothing until a call has set LastCalledTurbineStationState. If the number is no
        /// longer in storage, FirstOrDefault gives null and the setter clears the dialer.
        /// MakeCallToTurbineStation then reaches the branch of CallTurbineStation that sets
        /// CanMakeCalls to false.
        /// </summary>
        private void Redial()
        {
            AppLogger.Trace($"AlphaComModel::Redial - Start");
            if (!string.IsNullOrEmpty(LastCalledTurbineStationState))
            {
                SelectedTurbineStationState = AlphaComModel.Instance.StateStorage.GetStationListMatchingDirnNo(LastCalledTurbineStationState).FirstOrDefault();
                MakeCallToTurbineStation();
            }
            AppLogger.Trace($"AlphaComModel::Redial - End");
        }

        /// <summary>
        /// MKeyMouseUp/ mkey release
        /// </summary>
        public async void MKeyMouseUp()
        {
            // The M-key release sends the command built with KeyPressState.pskmLocal. It pairs
            // with MKeyMouseDown, which sends pskmRemote when the key is pressed.
            AppLogger.Trace($"AlphaComModel::MKeyMouseUp - Start");
            if (SelectedDesktopStationState?.DirectoryNumber != null)
            {
                SelectedDesktopStationState?.MakeCommandMKey(KeyPressState.pskmLocal);
                AlphaComModel.Instance.Client?.SendAlphaCommand(SelectedDesktopStationState);
            }
            AppLogger.Trace($"AlphaComModel::MKeyMouseUp - End");
        }
        /// <summary>
        /// Method of mkey click from WorkStaion
        /// </summary>
        public async void MKeyMouseDown()
        {
            // The M-key command is built on the desktop station object, and that object is then
            // passed to SendAlphaCommand. Nothing is sent when no desktop station with a number is
            // selected.
            AppLogger.Trace($"AlphaComModel::MKeyMouseDown - Start");
            if (SelectedDesktopStationState?.DirectoryNumber != null)
            {
                SelectedDesktopStationState.MakeCommandMKey(KeyPressState.pskmRemote);
                AlphaComModel.Instance.Client?.SendAlphaCommand(SelectedDesktopStationState);
            }
            AppLogger.Trace($"AlphaComModel::MKeyMouseDown - End");
        }

        /// <summary>
        /// Clear event list
        /// </summary>
        private void ClearEventList()
        {
            // Clears the view's list and the plugin's list together, since every event insert in
            // this class writes to both.
            AppLogger.Trace("AlphaComModel::ClearEventList - Start");
            AlphaComVxEvents?.Clear();
            Plugin.AlphaComVxEvents?.Clear();
            AppLogger.Trace("AlphaComModel::ClearEventList - End");
        }
        /// <summary>
        /// Add bookmark for event on specific camera source, invokes only with AlphaCom events
        /// </summary>
        private void AddBookmarkForEvent(IEvent @event)
        {
            // Creates one bookmark per linked data source at the event time converted to UTC, with
            // a description of "Stentofon-", the event description, ':' and the local timestamp
            // text. A failed bookmark is logged and the loop continues with the next source.
            AppLogger.Trace($"StentofonManagerViewModel::AddBookmarkForEvent - start");

            foreach (var item in @event.LinkedDataSource)
            {
                if (VxSdkCommunicator.VxInstance.AddBookmark(new NewBookmark { DataSourceId = item.Id, Time = @event.TimeStamp.ToUniversalTime(), Description = "Stentofon-" + @event.Description + ":" + @event.TimeStamp.ToString() }))
                {
                    AppLogger.Info("Created bookmark for " + item.Name + " at " + @event.TimeStamp.ToString());
                }
                else
                {
                    AppLogger.Info("Creating bookmark failed for " + item.Name + " at " + @event.TimeStamp.ToString());
                }
            }

            AppLogger.Trace("AlphaComModel::AddBookmarkForEvent - End");
        }

        /// <summary>
        /// Method do show clear button if the dialed text box is not empty
        /// </summary>
        private void CheckDialedText()
        {
            // Only sets visibility for the clear button; the dialed text itself is not changed.
            AppLogger.Trace("AlphaComModel::CheckDialedText - Start");
            if (DialedNumber != string.Empty)
                ShouldShowDialerTextClearButton = true;
            else
                ShouldShowDialerTextClearButton = false;

            AppLogger.Trace("AlphaComModel::CheckDialedText - End");
        }

        /// <summary>
        /// method to clear the diled text
        /// </summary>
        private void Clear()
        {
            // Setting the property also runs ChangeSelectedRemoteStation. With an empty number
            // this usually sets the selection index to -1. The clear-button flag is left for
            // CheckDialedText.
            DialedNumber = string.Empty;
            AppLogger.Info("Cleared dialed number");
        }

        /// <summary>
        /// Method to make broadcast call
        /// </summary>
        private async void MakeBroadcastCall()
        {
            // Runs only for a selected, idle desktop station. It sets the selection index to -1
            // and the dialed number to "84" on the dispatcher. Which branch of CallTurbineStation
            // then runs depends on whether SelectedTurbineStationState still has a directory
            // number after these assignments.
            AppLogger.Trace("AlphaComModel::MakeBroadcastCall - Start");
            if (SelectedDesktopStationState?.DirectoryNumber != null)
            {
                if (!SelectedDesktopStationState.IsBusy())
                {
                    Application.Current.Dispatcher.Invoke(() =>
                      {
                          SelectedTurbineStationStateIndex = -1;
                          DialedNumber = "84";
                      });
                    if (await CallTurbineStation())
                    {
                        AppLogger.Info("Broadcast call - success");
                        // One UTC time is shared by both rows. The view row stores it as local
                        // time and the plugin row stores it as UTC, the same as for outgoing
                        // calls.
                        DateTime currTime = DateTime.UtcNow;
                        CallStatusText = "Broadcast Call";
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            CanMakeCalls = true;
                            AlphaComVxEvents.Insert(0, new AlphaComEvents() { Description = "Broadcast Call", Source = "Station " + SelectedDesktopStationState.DirectoryNumber.GetDirNo(), TimeStamp = currTime.ToLocalTime(), Type = "AlphaComEvent", ShowCallButton = false, ShowCameraIcon = false });
                            ShouldShowCallButton = false;
                            Plugin.AlphaComVxEvents.Insert(0, new EventState() { Source = "Station " + SelectedDesktopStationState.DirectoryNumber.GetDirNo(), LinkedDataSource = new List<string>(), LinkedTurbineStation = string.Empty, CallDestination = string.Empty, CallSource = string.Empty, Description = "Broadcast Call", Type = "AlphaComEvent", TimeStamp = currTime, ShowCallButton = false, ShowCameraIcon = false });

                        });
                    }
                    else
                    {
                        AppLogger.Info("Broadcast call not success");
                    }
                }
            }
            AppLogger.Trace("AlphaComModel::MakeBroadcastCall - End");
        }
        /// <summary>
        /// Method to update dialed text
        /// </summary>
        private void DialDigit(string digit)
        {
            // Appends to the current text; in C# concatenating onto null gives the digit alone.
            // Each append reruns ChangeSelectedRemoteStation, so typing 1, 2, 0, 1 selects station
            // "1201" only once all four digits are in.
            DialedNumber += digit;
        }

        /// <summary>
        /// Method to call station
        /// </summary>
        private async Task<bool> CallTurbineStation()
        {
            // Has two sending modes. With both desktop and turbine selected, the call-setup
            // command is built on the desktop station and sent, and the returned value is the send
            // result. With only a desktop and dialed text, one dial-digit command is sent per
            // character, so "1201" sends four commands and the result is that of the last send.
            // With neither, CanMakeCalls becomes false and false is returned. Exceptions are
            // logged and return false.
            AppLogger.Trace("AlphaComModel::CallTurbineStation - Start");
            bool retVal = false;

            try
            {
                if (SelectedDesktopStationState?.DirectoryNumber != null && SelectedTurbineStationState?.DirectoryNumber != null)
                {
                    LastCalledTurbineStationState = SelectedTurbineStationState.DirectoryNumber.GetDirNo();
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        CanMakeCalls = true;
                        if (SelectedTurbineStationState.IsBusy())
                        {
                            CallStatusText = SelectedTurbineStationState + " is busy.";
                        }
                    });

                    retVal = SelectedDesktopStationState.MakeCommandCallSetup(SelectedTurbineStationState);
                    retVal = AlphaComModel.Instance.Client.SendAlphaCommand(SelectedDesktopStationState);
                }
                else if (SelectedDesktopStationState?.DirectoryNumber != null && !string.IsNullOrEmpty(DialedNumber))
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        CanMakeCalls = true;
                    });

                    foreach (char c in _dialedNumber)
                    {
                        retVal = SelectedDesktopStationState.MakeCommandDialDigits(c.ToString());
                        AppLogger.Trace("MakeCommandDialDigits() :" + c.ToString() + " : " + retVal.ToString());
                        retVal = AlphaComModel.Instance.Client.SendAlphaCommand(SelectedDesktopStationState);
                        AppLogger.Trace("SendAlphaCommand() : " + retVal.ToString());
                    }

                    AppLogger.Info("Call made to " + _dialedNumber + " from " + SelectedDesktopStationState.DirectoryNumber);
                }
                else
                {
                    AppLogger.Info("Cannot make call. select Turbine and Desktop station.");
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        CanMakeCalls = false;
                    });
                }

                // Unless the dialed text is exactly "84", live streams start on a background task
                // from cameras linked to the selected turbine's number. The number is null when no
                // turbine is selected.
                if (DialedNumber != "84")
                {
                    Task.Run(() =>
                    {
                        GetStreamFromLinkedDataSource(SelectedTurbineStationState?.DirectoryNumber?.GetDirNo());
                    });
                }
            }
            catch (Exception ex)
            {
                AppLogger.ErrorException(ex);
                retVal = false;
            }
            AppLogger.Trace("AlphaComModel::CallTurbineStation - End");
            return retVal;
        }

        /// <summary>
        /// Requires an idle desktop station with a number. Any dialed text starting with "84", such
        /// as "8412", is treated as a broadcast, and MakeBroadcastCall then resets the text to
        /// "84". Other numbers go to CallTurbineStation. On success the turbine's linked data
        /// sources are fetched, and the out flag decides ShowCameraIcon.
        /// </summary>
        private async void MakeCallToTurbineStation()
        {
            AppLogger.Trace("AlphaComModel::MakeCallToTurbineStation - Start");
            if (SelectedDesktopStationState?.DirectoryNumber != null && !SelectedDesktopStationState.IsBusy())
            {

                if (DialedNumber?.StartsWith("84") == true)
                {
                    MakeBroadcastCall();
                }
                else if (await CallTurbineStation())
                {
                    DateTime currTime = DateTime.UtcNow;
                    bool retVal = false;
                    List<DataSource> dataSource = new List<DataSource>();
                    dataSource = AlphaComModel.Instance.GetLinkedDataSource(SelectedTurbineStationState?.DirectoryNumber?.GetDirNo(), out retVal);
                    try
                    {
                        if (DialedNumber != "84")
                        {
                            if (SelectedTurbineStationState?.DirectoryNumber != null)
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    // The view row keeps the StationState and DataSource objects.
                                    // The plugin row stores only directory numbers and data source
                                    // ids, with a UTC timestamp.
                                    AlphaComVxEvents.Insert(0, new AlphaComEvents() { Description = "Outgoing call", LinkedTurbineStation = SelectedTurbineStationState, CallSource = SelectedDesktopStationState?.DirectoryNumber?.GetDirNo(), CallDestination = SelectedTurbineStationState?.DirectoryNumber?.GetDirNo(), Source = "Station " + SelectedDesktopStationState?.DirectoryNumber?.GetDirNo(), TimeStamp = currTime.ToLocalTime(), Type = "AlphaComEvent", ShowCallButton = true, LinkedDataSource = new List<DataSource>(dataSource), ShowCameraIcon = retVal });
                                    Plugin.AlphaComVxEvents.Insert(0, new EventState() { Description = "Outgoing call", LinkedTurbineStation = SelectedTurbineStationState?.DirectoryNumber?.GetDirNo(), CallSource = _selectedDesktopStationState?.DirectoryNumber?.GetDirNo(), CallDestination = SelectedTurbineStationState?.DirectoryNumber?.GetDirNo(), Source = "Station " + SelectedDesktopStationState?.DirectoryNumber?.GetDirNo(), TimeStamp = currTime, Type = "AlphaComEvent", ShowCallButton = true, LinkedDataSource = new List<string>(dataSource?.Select(x => x.Id).ToList()), ShowCameraIcon = retVal });
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        AppLogger.ErrorException(ex);
                    }
                }

            }
            else if (SelectedDesktopStationState?.DirectoryNumber == null)
            {
                CanMakeCalls = false;
            }
            else
            {
                CallStatusText = SelectedDesktopStationState + " is busy.";
                AppLogger.Info("Station : " + SelectedDesktopStationState + " busy.");
            }
            AppLogger.Trace("AlphaComModel::MakeCallToTurbineStation - End");
        }

        private async void CallToLinkedTurbineStationOnEvent(IEvent eventObj)
        {
            // Both assignments run on the dispatcher. If the event has no linked turbine, the
            // selection becomes null and the dialed text becomes null, so MakeCallToTurbineStation
            // reaches the branch of CallTurbineStation that only sets CanMakeCalls to false.
            AppLogger.Trace("AlphaComModel::CallToLinkedTurbineStationOnEvent - Start");
            Application.Current.Dispatcher.Invoke(() =>
            {
                SelectedTurbineStationState = eventObj.LinkedTurbineStation;
                DialedNumber = eventObj?.LinkedTurbineStation?.DirectoryNumber?.GetDirNo();
            });
            MakeCallToTurbineStation();
            AppLogger.Trace("AlphaComModel::CallToLinkedTurbineStationOnEvent - End");
        }

        private async void ShowStreamFromCameraOnEvent(IEvent obj)
        {
            // Collects the ids of the non-null linked sources and starts playback at the event
            // time in UTC on a background task. Events without linked sources start nothing.
            AppLogger.Trace("AlphaComModel::ShowStreamFromCameraOnEvent - Start");
            List<string> cameraIdList = new List<string>();

            if (obj.LinkedDataSource?.Count > 0)
            {
                foreach (var dataSource in obj.LinkedDataSource)
                {
                    if (dataSource != null)
                    {
                        cameraIdList.Add(dataSource.Id);
                    }
                }

                Task.Run(() =>
                {
                    VxSdkCommunicator.VxInstance.StartPlaybackStream(cameraIdList, obj.TimeStamp.ToUniversalTime());
                });
            }

            AppLogger.Trace("AlphaComModel::ShowStreamFromCameraOnEvent - End");
        }

        private void DisconnectCall()
        {
            // The receiving station is tried first. After a C-key command is sent, it is reset to
            // a new StationState, so the next disconnect falls through to the desktop station.
            // Either way the status text is cleared and the call button shown again.
            AppLogger.Trace("AlphaComModel::DisconnectCall - Start");
            try
            {
                AppLogger.Trace("AlphaComModel::DisconnectCall - Start");
                bool retVal = false;

                if (_receivingStation.DirectoryNumber != null)
                {
                    retVal = _receivingStation.MakeCommandCKey();
                    AppLogger.Trace("MakeCommandCKey() : " + retVal.ToString());
                    retVal = AlphaComModel.Instance.Client.SendAlphaCommand(_receivingStation);
                    AppLogger.Trace("SendAlphaCommand() : " + retVal.ToString());
                    AppLogger.Info("Disconnected the connected call : " + retVal.ToString());
                    _receivingStation = new StationState();
                    CallStatusText = string.Empty;
                    ShouldShowCallButton = true;
                }
                else if (SelectedDesktopStationState?.DirectoryNumber != null)
                {
                    retVal = SelectedDesktopStationState.MakeCommandCKey();
                    AppLogger.Trace("MakeCommandCKey() : " + retVal.ToString());
                    retVal = AlphaComModel.Instance.Client.SendAlphaCommand(SelectedDesktopStationState);
                    AppLogger.Trace("SendAlphaCommand() : " + retVal.ToString());
                    AppLogger.Info("Disconnected the connected call : " + retVal.ToString());
                    CallStatusText = string.Empty;
                    ShouldShowCallButton = true;
                }

                else
                {
                    AppLogger.Info("Could not disconnect call : There is no desktop station selected or there is no ongoing call");
                }
                AppLogger.Trace("AlphaComModel::DisconnectCall - End");
            }
            catch (Exception ex)
            {
                AppLogger.ErrorException(ex);
                AppLogger.Trace("AlphaComModel::DisconnectCall - End");
            }
            // Runs after success, no-op and exception alike, so the incoming-calls count is always
            // resynced to the current CallRequests.Count.
            ViewModelLocator.IncomingCallsVM.CallRequestsCount = ViewModelLocator.IncomingCallsVM.CallRequests.Count;
            AppLogger.Trace("AlphaComModel::DisconnectCall - End");
        }

        /// <summary>
        /// Looks for an exact number match in Stations and selects the first one on the dispatcher,
        /// unless it is already selected. For example, "120" among "1201" and "1202" has no match
        /// and sets the index to -1. Typing the final "1" then selects "1201". Any exception thrown
        /// during the search also sets the index to -1.
        /// </summary>
        private void ChangeSelectedRemoteStation()
        {
            AppLogger.Trace("AlphaComModel::ChangeSelectedRemoteStation - Start");
            try
            {
                if (Stations.Where(x => x.DirectoryNumber.GetDirNo() == DialedNumber).Any())
                {
                    if (SelectedTurbineStationState?.DirectoryNumber?.GetDirNo() != _dialedNumber)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            SelectedTurbineStationState = Stations?.Where(x => x.DirectoryNumber.GetDirNo() == DialedNumber).First();
                        });
                    }
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SelectedTurbineStationStateIndex = -1;
                    });
                }
            }
            catch
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SelectedTurbineStationStateIndex = -1;
                });
            }
            AppLogger.Trace("AlphaComModel::ChangeSelectedRemoteStation - End");
        }

        /// <summary>
        /// Includes each linked camera whose turbine number matches and that is still in
        /// LinkVM.DataSourceList. A PTZ camera with a controller and a linked preset is moved to
        /// that preset and streamed only if the controller lists a preset of the same name, and is
        /// skipped otherwise. Other cameras stream without moving. The live stream request is sent
        /// even when no camera matched. Exceptions are logged, and on that path no End trace is
        /// written.
        /// </summary>
        public async void GetStreamFromLinkedDataSource(string turbineStation)
        {
            AppLogger.Trace("AlphaComModel::GetStreamFromLinkedDataSource - Start");
            try
            {
                List<string> idList = new List<string>();
                foreach (LinkedCameraAndTurbine linkedCameraTurbine in ViewModelLocator.LinkVM.LinkedCameraAndTurbineList)
                {
                    if (turbineStation == linkedCameraTurbine.TurbineStation.DirectoryNumber.GetDirNo() && ViewModelLocator.LinkVM.DataSourceList.Contains(linkedCameraTurbine.Camera))
                    {
                        DataSource source = linkedCameraTurbine.Camera;

                        if (source != null)
                        {
                            if (source.IsPTZ && source.PTZController != null && linkedCameraTurbine.PtzPreset != null)
                            {
                                if (source.PTZController.Presets.Where(x => x.Name == linkedCameraTurbine.PtzPreset.Name).Any())
                                {
                                    source.PTZController.TriggerPreset(linkedCameraTurbine.PtzPreset);
                                    idList.Add(source.Id);
                                    AppLogger.Info("Started live streaming from: " + source.Name);
                                }
                            }
                            else
                            {
                                idList.Add(source.Id);
                                AppLogger.Info("Started live streaming from: " + source.Name);
                            }
                        }
                    }
                }
                await VxSdkCommunicator.VxInstance.StartLiveStream(idList);
                AppLogger.Trace("AlphaComModel::GetStreamFromLinkedDataSource - End");
            }
            catch (Exception ex)
            {
                AppLogger.ErrorException(ex);
            }
        }

        /// <summary>
        /// Removes view rows whose timestamp is more than one day before local now. View rows are
        /// stored in local time, so the comparison uses the same clock. The matches are copied to a
        /// list first, so removing items does not change the collection being enumerated. Each
        /// removal is marshalled to the dispatcher. Plugin.AlphaComVxEvents is not pruned here.
        /// </summary>
        public async void ResetEventList()
        {
            AppLogger.Trace("AlphaComModel::ResetEventList - Start");
            try
            {
                var checkingTime = DateTime.Now;
                checkingTime = checkingTime.AddDays(-1);
                List<IEvent> removeItems = AlphaComVxEvents.Where(m => DateTime.Compare(m.TimeStamp, checkingTime) < 0).ToList();

                foreach (IEvent item in removeItems)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        AlphaComVxEvents.Remove(item);
                    });

                }
            }
            catch (Exception ex)
            {
                AppLogger.ErrorException(ex);
            }
            finally
            {
                AppLogger.Trace("AlphaComModel::ResetEventList - End");
            }
        }
    }
}
