/*
 * Connects the plugin to an AlphaCom intercom server and mirrors its station and call activity
 * into the plugin's view models, which it reaches through ViewModelLocator. Connect creates an
 * AlphaNetClient and an AlphaComState store over it, attaches the private handlers to the client's
 * events, and then opens the connection. The handlers fill the desktop, turbine and dialable
 * station lists, track busy and connected pairs, and log node up and down events. When a call
 * request reaches the selected desktop station, the handlers start live video from the cameras
 * linked to the calling station. Close and a TCP drop undo this by detaching the handlers and
 * clearing the shared lists and counters.
 */
using Stentofon.AlphaCom.AlphaNet.Client;
using Stentofon.AlphaCom.AlphaNet.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using VxSdkNet;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Models;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.SdkApi;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Utilities;
using System.Windows;
using static Dranetia.VideoXpertStentofonIntegration.StentofonManager.ViewModel.StentofonManagerViewModel;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Events;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Messages;
using GalaSoft.MvvmLight.Messaging;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.ViewModel
{
    /// <summary>
    /// Holds one AlphaNetClient at a time, together with the AlphaComState store built over it.
    /// Most UI-facing changes are made inside Application.Current.Dispatcher.Invoke, because the
    /// client's events are handled here and the collections they change belong to the WPF views.
    /// </summary>
    public class AlphaComModel : GalaSoft.MvvmLight.ViewModelBase
    {
        #region Private fields

        /// <summary>
        /// Source node numbers added by HandleOnNodeInfoRecieved, and emptied again by
        /// ClearStationInTheList.
        /// </summary>
        private List<int> _nodeList = new List<int>();
        /// <summary>
        /// Goes up on each node-up event and down on each node-down event. HandleOnNodeInfoRecieved
        /// overwrites it with the size of _nodeList, and ClearStationInTheList sets it back to
        /// zero.
        /// </summary>
        private int _registeredNodeCounter;
        /// <summary>
        /// Counts the stations that StateStorage reported as newly created in
        /// HandleStationStateReceived. It is reset to zero when the lists are cleared.
        /// </summary>
        private int _registeredStationCounter;
        private static AlphaComModel _instance;
        #endregion

        #region Public properties

        /// <summary>
        /// Creates the model the first time it is read and returns that same object on every later
        /// read. The constructor is public, so other instances can still be made with new.
        /// </summary>
        public static AlphaComModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AlphaComModel();
                }

                return _instance;
            }
        }

        public string Token { get; set; }

        /// <summary>
        /// Stays null until Connect runs. Each call to InitializeAlphaComClient puts a new client
        /// here.
        /// </summary>
        public AlphaNetClient Client { get; set; }

        /// <summary>
        /// Built from Client in InitializeAlphaComClient, before any handler is attached, because
        /// the station and call handlers read it without checking for null.
        /// </summary>
        public AlphaComState StateStorage { get; set; }

        #endregion

        #region Public methods

        public AlphaComModel()
        {
        }

        /// <summary>
        /// Gathers the IDs of the cameras linked to the given directory number that are present in
        /// DataSourceList and have a live stream, then starts all of their streams in one call. The
        /// method is async void, so callers cannot await it, and any failure is only logged. For
        /// example, say station "101" is linked to a live PTZ camera and to a camera with no live
        /// stream. Only the first camera's ID is sent, and its preset is triggered first.
        /// </summary>
        public async void GetStreamFromLinkedDataSource(string turbineStation)
        {
            AppLogger.Trace($"AlphaComModel::GetStreamFromLinkedDataSource - Start");

            try
            {
                var dataSourceIDs = new List<string>();
                foreach (var linkedCameraTurbine in ViewModelLocator.LinkVM.LinkedCameraAndTurbineList)
                {
                    // Links are matched on the turbine station's directory number string, so each
                    // station may have several linked cameras.
                    if (turbineStation == linkedCameraTurbine.TurbineStation.DirectoryNumber.GetDirNo())
                    {
                        if (ViewModelLocator.LinkVM.DataSourceList.Contains(linkedCameraTurbine.Camera))
                        {
                            DataSource camera = linkedCameraTurbine.Camera;

                            if (camera != null && camera.HasLiveStream)
                            {
                                // A PTZ camera goes through the preset step only when its
                                // controller exists. Either branch adds the camera's ID to the
                                // list.
                                if (camera.IsPTZ && camera.PTZController != null)
                                {
                                    // trigger only if desired preset exists
                                    if (camera.PTZController.Presets.Where(x => x.Name == linkedCameraTurbine.PtzPreset.Name).Any())
                                    {
                                        camera.PTZController.TriggerPreset(linkedCameraTurbine.PtzPreset);
                                    }
                                    // The ID is added even when no preset with the linked name
                                    // exists, so the stream still starts without moving the
                                    // camera.
                                    dataSourceIDs.Add(camera.Id);
                                    AppLogger.Info("Started live streaming from: " + camera.Name);
                                }
                                else
                                {
                                    dataSourceIDs.Add(camera.Id);
                                    AppLogger.Info("Started live streaming from: " + camera.Name);
                                }
                            }
                            else
                            {
                                // The null-conditional keeps this log line from throwing when the
                                // link has no camera. In that case the name is logged as empty.
                                AppLogger.Info("Stream not available for " + camera?.Name);
                            }
                        }
                    }
                }
                // Runs even when no link matched, in which case the list passed in is empty.
                await VxSdkCommunicator.VxInstance.StartLiveStream(dataSourceIDs);
                AppLogger.Trace($"AlphaComModel::GetStreamFromLinkedDataSource - End");
            }
            catch (Exception ex)
            {
                AppLogger.ErrorException(ex);
            }
        }

        /// <summary>
        /// Returns the linked cameras, present in DataSourceList, that are recording right now.
        /// ShowCameraIcon becomes true as soon as one of them qualifies. If any exception is
        /// thrown, the method returns null and sets ShowCameraIcon to false, not a partial list, so
        /// callers must handle null as well as an empty list.
        /// </summary>
        public List<DataSource> GetLinkedDataSource(string turbineStation, out bool ShowCameraIcon)
        {
            AppLogger.Trace($"AlphaComModel::GetLinkedDataSource - Start");

            List<DataSource> dataSource = new List<DataSource>();
            ShowCameraIcon = false;
            try
            {
                foreach (var linkedCameraTurbine in ViewModelLocator.LinkVM.LinkedCameraAndTurbineList)
                {
                    if (turbineStation == linkedCameraTurbine.TurbineStation.DirectoryNumber.GetDirNo())
                    {
                        if (ViewModelLocator.LinkVM.DataSourceList.Contains(linkedCameraTurbine.Camera))
                        {
                            // A camera counts only when IsRecording is true and its State is also
                            // DataSource.States.Recording. If either one fails, the camera is
                            // skipped.
                            if (linkedCameraTurbine.Camera.IsRecording && linkedCameraTurbine.Camera.State == DataSource.States.Recording)
                            {
                                AppLogger.Info("Play stream button for : " + linkedCameraTurbine.Camera.Name);
                                ShowCameraIcon = true;
                                dataSource.Add(linkedCameraTurbine.Camera);
                            }
                            else
                            {
                                AppLogger.Info("Recording not available for " + linkedCameraTurbine.Camera?.Name);
                            }
                        }
                    }
                }
                AppLogger.Trace($"AlphaComModel::GetLinkedDataSource - End");
                return dataSource;
            }
            catch (Exception ex)
            {
                AppLogger.ErrorException(ex);
            }
            ShowCameraIcon = false;
            AppLogger.Trace($"AlphaComModel::GetLinkedDataSource - End");
            return null;
        }

        /// <summary>
        /// Finds the turbine station linked to a camera by checking whether the camera's Id
        /// contains dataSourceId. This is a substring match, not equality, so an argument of "12"
        /// also matches a camera whose Id is "123". The method returns the first match, or null if
        /// there is none. The out flag reports whether more than one link matched.
        /// </summary>
        public StationState GetLinkedTurbineStation(string dataSourceId, out bool hasLinkedMultipleTurbines)
        {
            AppLogger.Trace($"AlphaComModel::GetLinkedTurbineStation - Start");

            hasLinkedMultipleTurbines = false;

            // The flag counts every matching link. The loop below still returns only the first
            // one, so callers use the flag to learn that other turbines were skipped.
            if (ViewModelLocator.LinkVM.LinkedCameraAndTurbineList.Where(x => x.Camera.Id.Contains(dataSourceId)).ToList().Count > 1)
            {
                hasLinkedMultipleTurbines = true;
            }
            foreach (var linkedCameraTurbine in ViewModelLocator.LinkVM.LinkedCameraAndTurbineList)
            {
                if (linkedCameraTurbine.Camera.Id.Contains(dataSourceId))
                {
                    return linkedCameraTurbine.TurbineStation;
                }
            }
            AppLogger.Trace($"AlphaComModel::GetLinkedTurbineStation - End");
            return null;
        }

        /// <summary>
        /// The two steps have to run in order, because ConnectAlphaComClient uses the Client that
        /// InitializeAlphaComClient creates. The method logs the message from whichever step fails
        /// first and returns false. It returns true only if both steps succeed.
        /// </summary>
        public bool Connect(string ipAddress, int port)
        {
            AppLogger.Trace($"AlphaComModel::Connect - Start");
            // Initialize and check that client is OK.            
            if (!InitializeAlphaComClient(ipAddress, port, out string message))
            {
                AppLogger.Info(message);
                return false;
            }
            if (!ConnectAlphaComClient(out message))
            {
                AppLogger.Info(message);
                return false;
            }
            AppLogger.Trace($"AlphaComModel::Connect - End");
            return true;
        }


        /// <summary>
        /// Shutdown runs in this order: save the plugin state, send a command for the selected
        /// desktop station, detach and dispose the client, then broadcast ExitPluginMessage.
        /// Everything is in one try block, so an exception in any step skips the steps after it,
        /// including the exit message.
        /// </summary>
        public void Close()
        {
            AppLogger.Trace($"AlphaComModel::Close - Start");
            try
            {
                PluginAPI.Plugin.SavePluginStateToFile();
                // The command is built and sent only when a desktop station with a directory
                // number is selected. MakeCommandCKey prepares the station before it is handed to
                // SendAlphaCommand.
                if (ViewModelLocator.StentofonManagerVM?.SelectedDesktopStationState?.DirectoryNumber != null)
                {
                    ViewModelLocator.StentofonManagerVM?.SelectedDesktopStationState?.MakeCommandCKey();
                    Client?.SendAlphaCommand(ViewModelLocator.StentofonManagerVM?.SelectedDesktopStationState);
                }
                
                UnSubscribeAlphaComEvents();
                Messenger.Default.Send(new ExitPluginMessage());
            }
            catch (Exception ex)
            {
                AppLogger.ErrorException(ex);
            }
            AppLogger.Trace($"AlphaComModel::Close - End");
        }

        /// <summary>
        /// Detaches each handler that InitializeAlphaComClient attached. Any handler added there
        /// must also be removed here. RoutePCAudio is switched off before the client is torn down.
        /// The client stops listening only when LinkVM still reports a connection, and it is
        /// disposed in either case.
        /// </summary>
        public void UnSubscribeAlphaComEvents()
        {
            AppLogger.Trace($"AlphaComModel::UnSubscribeAlphaComEvents - Start");
            if (Client != null)
            {
                ViewModelLocator.StentofonManagerVM.RoutePCAudio = false;

                try
                {
                    Client.OnTCPConnectionUp -= HandleTCPUp;
                    Client.OnTCPConnectionDown -= HandleTCPDown;
                    Client.OnNodeConnectionDown -= HandleNodeDown;
                    Client.OnNodeConnectionUp -= HandleNodeUp;
                    Client.OnStationState -= HandleStationState;
                    Client.OnStationStateReceived -= HandleStationStateReceived;
                    Client.OnStationBusyReceived -= HandleStationBusy;
                    Client.OnStationFreeReceived -= HandleStationFree;
                    Client.OnStationConnect -= HandleStationConnect;
                    Client.OnStationDisconnect -= HandleStationDisconnect;
                    Client.OnCallRequest -= HandleCallRequestReceived;
                    Client.OnCallRequestRemoved -= HandleCallRequestRemoved;
                    if (ViewModelLocator.LinkVM.IsConnected)
                    {
                        Client.SafeStopListen();
                    }
                    Client.Dispose();
                }
                catch (Exception ex)
                {
                    AppLogger.ErrorException(ex);
                }
            }
            AppLogger.Trace($"AlphaComModel::UnSubscribeAlphaComEvents - End");
        }

        /// <summary>
        /// Resets the model's counters first, then empties the shared view-model collections on the
        /// UI thread. Dispatcher.Invoke is synchronous, so the lists are already empty when this
        /// method returns. The selected stations are replaced with new empty StationState objects,
        /// and the dialed number is set to an empty string.
        /// </summary>
        public void ClearStationInTheList()
        {
            AppLogger.Trace($"AlphaComModel::ClearStationInTheList - Start");

            _nodeList?.Clear();
            _registeredNodeCounter = 0;
            _registeredStationCounter = 0;
            Application.Current.Dispatcher.Invoke(() =>
            {
                ViewModelLocator.LinkVM.IsConnected = false;
                ViewModelLocator.StentofonManagerVM.ShowLoading = false;
                ViewModelLocator.LinkVM.DesktopStations?.Clear();
                ViewModelLocator.LinkVM.TurbineStations?.Clear();
                ViewModelLocator.StentofonManagerVM.Stations?.Clear();
                ViewModelLocator.StentofonManagerVM.DialableStations?.Clear();
                ViewModelLocator.IncomingCallsVM.CallRequests?.Clear();
                ViewModelLocator.IncomingCallsVM.CallRequestsCount = 0;
                ViewModelLocator.LinkVM.LinkedCameraAndTurbineList?.Clear();
                ViewModelLocator.LinkVM.LinkedCameraList?.Clear();
                ViewModelLocator.LinkVM.SelectedDesktopStationState = new StationState();
                ViewModelLocator.LinkVM.SelectedTurbineStationState = new StationState();
                ViewModelLocator.StentofonManagerVM.SelectedDesktopStationState = new StationState();
                ViewModelLocator.StentofonManagerVM.SelectedTurbineStationState = new StationState();
                ViewModelLocator.StentofonManagerVM.DialedNumber = "";
            });

            AppLogger.Trace($"AlphaComModel::ClearStationInTheList - End");
        }
        #endregion

        #region Private methods 
        /// <summary>
        /// A lost TCP connection discards all station, call and link data. The next node-up event
        /// and state synchronization fill it again.
        /// </summary>
        private void HandleTCPDown(string message)
        {
            AppLogger.Trace("AlphaComModel::HandleTCPDown - Start");
            try
            {
                ClearStationInTheList();
            }
            catch (Exception ex)
            {
                AppLogger.ErrorException(ex);
            }
            AppLogger.Trace("AlphaComModel::HandleTCPDown - End");
        }

        /// <summary>
        /// Logs the address and port held by LinkVM, not values read from the client, and turns on
        /// the loading indicator.
        /// </summary>
        private void HandleTCPUp(int status)
        {
            AppLogger.Trace("AlphaComModel::HandleTCPUp - Start");

            AppLogger.Info("Connected directly to AlphaCom server IP:" + ViewModelLocator.LinkVM.IpAddress + " on port number " + ViewModelLocator.LinkVM.Port);
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ViewModelLocator.StentofonManagerVM.ShowLoading = true; // This will stay active until we do synchronized registration (HandleNodeUp).

            }));
            AppLogger.Trace("AlphaComModel::HandleTCPUp - End");
        }

        /// <summary>
        /// Takes one UTC timestamp before dispatching, so both event entries share it. The UI entry
        /// stores it as local time and the plugin's EventState keeps UTC. Both are inserted at
        /// index 0, so the newest event comes first.
        /// </summary>
        private void HandleNodeDown(int node)
        {
            AppLogger.Trace("AlphaComModel::HandleNodeDown - Start");
            DateTime currTime = DateTime.UtcNow;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ViewModelLocator.StentofonManagerVM.AlphaComVxEvents.Insert(0, new AlphaComEvents()
                {
                    Description = $"Node {node} Down for AlphaCom",
                    Source = "AlphaCom Server",
                    TimeStamp = currTime.ToLocalTime(),
                    Type = "AlphaComEvent",
                    ShowCameraIcon = false,
                    ShowCallButton = false
                });
                PluginAPI.Plugin.AlphaComVxEvents.Insert(0, new EventState()
                {
                    Description = $"Node {node} Down for AlphaCom",
                    Source = "AlphaCom Server",
                    LinkedDataSource = new List<string>(),
                    CallSource = string.Empty,
                    CallDestination = string.Empty,
                    LinkedTurbineStation = string.Empty,
                    TimeStamp = currTime,
                    Type = "AlphaComEvent",
                    ShowCameraIcon = false,
                    ShowCallButton = false
                });
            }));
            _registeredNodeCounter--;
            AppLogger.Trace("AlphaComModel::HandleNodeDown - End");
        }

        /// <summary>
        /// Marks the link as connected. It then selects the first desktop station and the first
        /// turbine station if the lists have any, hides the loading indicator that HandleTCPUp
        /// turned on, and records the node-up event in both event lists. After that it reloads the
        /// plugin state from file, fetches the event list and saves the details, in that order. The
        /// camera and turbine links are rebuilt outside the dispatcher call.
        /// </summary>
        private void HandleNodeUp(int node)
        {
            AppLogger.Trace("AlphaComModel::HandleNodeUp - Start");
            _registeredNodeCounter++;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ViewModelLocator.LinkVM.IsConnected = true;
                if (ViewModelLocator.LinkVM.DesktopStations.Count > 0)
                {
                    ViewModelLocator.LinkVM.SelectedDesktopStationState = ViewModelLocator.LinkVM.DesktopStations[0];
                }
                if (ViewModelLocator.StentofonManagerVM.Stations.Count > 0)
                {
                    ViewModelLocator.StentofonManagerVM.SelectedTurbineStationState = ViewModelLocator.StentofonManagerVM.Stations[0];
                }
                ViewModelLocator.StentofonManagerVM.ShowLoading = false;
                // As in HandleNodeDown, one UTC time serves both entries. The view's entry gets
                // local time and the plugin's EventState keeps UTC.
                DateTime currTime = DateTime.UtcNow;
                ViewModelLocator.StentofonManagerVM.AlphaComVxEvents.Insert(0, new AlphaComEvents()
                {
                    Description = $"Node {node} Up for AlphaCom",
                    Source = "AlphaCom Server",
                    TimeStamp = currTime.ToLocalTime(),
                    Type = "AlphaComEvent",
                    ShowCallButton = false,
                    ShowCameraIcon = false
                });
                PluginAPI.Plugin.AlphaComVxEvents.Insert(0, new EventState()
                {
                    Description = $"Node {node} Up for AlphaCom",
                    Source = "AlphaCom Server",
                    CallDestination = string.Empty,
                    CallSource = string.Empty,
                    TimeStamp = currTime,
                    Type = "AlphaComEvent",
                    ShowCallButton = false,
                    ShowCameraIcon = false
                });
                PluginAPI.Plugin.GetPluginStateFromFile();
                PluginAPI.Plugin.GetEventList();
                PluginAPI.Plugin.SaveDetailsFromPluginState();
            }));
            ViewModelLocator.LinkVM.SetCameraTurbineList(ViewModelLocator.LinkVM.CameraTurbineDatatObjectList);
            AppLogger.Trace("AlphaComModel::HandleNodeUp - End");
        }

        /// <summary>
        /// Repeated node numbers are not filtered out, so the same node reported twice is counted
        /// twice in _registeredNodeCounter.
        /// </summary>
        private void HandleOnNodeInfoRecieved(DeviceInfo deviceInfo)
        {
            AppLogger.Trace("AlphaComModel::HandleOnNodeInfoRecieved - Start");

            _nodeList.Add((int)deviceInfo.GetSourceNode());
            _registeredNodeCounter = _nodeList.Count;
            AppLogger.Trace("AlphaComModel::HandleOnNodeInfoRecieved - End");
        }

        /// <summary>
        /// Only logs the directory number and the update reason. The state itself is handled in
        /// HandleStationStateReceived.
        /// </summary>
        private void HandleStationState(StationState st, StationUpdateReason reason)
        {
            AppLogger.Trace("AlphaComModel::HandleStationState - Start");

            string DN = st.DirectoryNumber.GetDirNo();
            AppLogger.Trace("    Directory Number: " + DN + " reason: " + reason.ToString());

            AppLogger.Trace("AlphaComModel::HandleStationState - End");
        }

        /// <summary>
        /// First updates the soft client's online state from this update, then adds the station to
        /// the shared lists if StateStorage has just created it. The first and second try blocks
        /// are separate, so a failure while adding to the lists is logged and the station counter
        /// is still incremented.
        /// </summary>
        private void HandleStationStateReceived(StationState st)
        {
            AppLogger.Trace("AlphaComModel::HandleStationStateReceived - Start");

            var DN = st.DirectoryNumber.GetDirNo();
            AppLogger.Trace("    DisplayText:      " + st.DisplayText);
            AppLogger.Trace("    Directory Number: " + DN);
            AppLogger.Trace("    StationType:      " + st.StationType.ToString());
            try
            {
                // The three branches apply only to a PC soft-client station whose number equals
                // LinkVM.SoftClientNumber. While connecting, an OnAirRes line state gives Online
                // and any other state gives Offline. While online with PC audio routed, a
                // non-OnAirRes state turns routing off and sets Offline. Example: with
                // SoftClientNumber "200" in Connecting, an update for "200" in OnAirRes sets
                // Online. Any other combination leaves the state unchanged.
                if (st.IPStHwTypeID == (ushort)IPStationType.StPCsoft && st.LineState == (byte)ST.OnAirRes && st.DirectoryNumber.GetDirNo() == ViewModelLocator.LinkVM.SoftClientNumber && ((SoftClientState)ViewModelLocator.StentofonManagerVM.IsSoftClientOnline == SoftClientState.Connecting))
                {
                    ViewModelLocator.StentofonManagerVM.IsSoftClientOnline = SoftClientState.Online;
                }
                else if (st.IPStHwTypeID == (ushort)IPStationType.StPCsoft && st.LineState != (byte)ST.OnAirRes && st.DirectoryNumber.GetDirNo() == ViewModelLocator.LinkVM.SoftClientNumber && ((SoftClientState)ViewModelLocator.StentofonManagerVM.IsSoftClientOnline == SoftClientState.Connecting))
                {
                    ViewModelLocator.StentofonManagerVM.IsSoftClientOnline = SoftClientState.Offline;
                }
                else if (st.IPStHwTypeID == (ushort)IPStationType.StPCsoft && st.LineState != (byte)ST.OnAirRes && st.DirectoryNumber.GetDirNo() == ViewModelLocator.LinkVM.SoftClientNumber && (int)ViewModelLocator.StentofonManagerVM.IsSoftClientOnline == (int)SoftClientState.Online && ViewModelLocator.StentofonManagerVM.RoutePCAudio == true)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ViewModelLocator.StentofonManagerVM.RoutePCAudio = false;
                        ViewModelLocator.StentofonManagerVM.IsSoftClientOnline = SoftClientState.Offline;
                    });
                }

                // A positive result from UpdateStation means the station is new to the store.
                // Updates for stations it already holds skip the list additions below.
                if (StateStorage.UpdateStation(st) > 0)
                {// We have created a new station and added it to the internal dictionary.
                    try
                    {
                        // Desktop stations are matched by directory number, so a number already in
                        // the list is not added twice.
                        if (!ViewModelLocator.LinkVM.DesktopStations.Where(x => x.DirectoryNumber.GetDirNo() == st.DirectoryNumber.GetDirNo()).Any())
                        {
                            AppLogger.Trace("DesktopStations.Add " + st.DirectoryNumber?.ToString());
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                ViewModelLocator.LinkVM.DesktopStations.Add(StateStorage.GetStationState(st.DirectoryNumber));
                                // Last() is the entry added by the line above in the same
                                // dispatcher call. The update's hardware type ID is set on it.
                                ViewModelLocator.LinkVM.DesktopStations.Last().IPStHwTypeID = st.IPStHwTypeID;
                            }));
                            
                        }
                        // The turbine list, the station list and the dialable list are filled
                        // together. A station is added to all three only when it is absent from
                        // both TurbineStations and Stations.
                        if (!ViewModelLocator.LinkVM.TurbineStations.Where(x => x.DirectoryNumber.GetDirNo() == st.DirectoryNumber.GetDirNo()).Any()
                            && !ViewModelLocator.StentofonManagerVM.Stations.Where(x => x.DirectoryNumber.GetDirNo() == st.DirectoryNumber.GetDirNo()).Any())
                        {
                            AppLogger.Trace("TurbineStations.Add " + st.DirectoryNumber?.ToString());
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                ViewModelLocator.LinkVM.TurbineStations.Add(StateStorage.GetStationState(st.DirectoryNumber));
                                ViewModelLocator.LinkVM.TurbineStations.Last().IPStHwTypeID = st.IPStHwTypeID;

                                ViewModelLocator.StentofonManagerVM.Stations.Add(StateStorage.GetStationState(st.DirectoryNumber));
                                ViewModelLocator.StentofonManagerVM.Stations.Last().IPStHwTypeID = st.IPStHwTypeID;

                                ViewModelLocator.StentofonManagerVM.DialableStations.Add(StateStorage.GetStationState(st.DirectoryNumber));
                                ViewModelLocator.StentofonManagerVM.DialableStations.Last().IPStHwTypeID = st.IPStHwTypeID;
                            }));
                        }
                        else
                        {
                            AppLogger.Trace("NOT Added " + st.DirectoryNumber?.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        AppLogger.ErrorException(ex);
                    }

                    // Incremented for each station the store newly created, whether or not it was
                    // added to the lists above.
                    _registeredStationCounter++;
                }
            }
            catch (Exception ex)
            {
                AppLogger.ErrorException(ex);
            }
            AppLogger.Trace("AlphaComModel::HandleStationStateReceived - End");
        }

        /// <summary>
        /// When the dialed number is the literal "84", a free station brings the call button back
        /// and clears the status text. HandleStationConnect skips its call-status update for this
        /// same number. The station is then marked not busy, but only if the store knows it.
        /// </summary>
        private void HandleStationFree(StationFree sf)
        {
            AppLogger.Trace("AlphaComModel::HandleStationFree - Start");
            if (ViewModelLocator.StentofonManagerVM.DialedNumber == "84")
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ViewModelLocator.StentofonManagerVM.ShouldShowCallButton = true;
                    ViewModelLocator.StentofonManagerVM.CallStatusText = string.Empty;
                }));
            }

            StationState stationstate = StateStorage.GetStationState(sf.Station);
            stationstate?.SetBusyState(false);
            AppLogger.Trace("AlphaComModel::HandleStationFree - End");
        }

        /// <summary>
        /// Marks the station busy in the store. Stations the store does not know are ignored.
        /// </summary>
        private void HandleStationBusy(StationBusy sb)
        {
            AppLogger.Trace("AlphaComModel::HandleStationBusy - Start");
            StationState stationstate = StateStorage.GetStationState(sb.Station);
            stationstate?.SetBusyState(true);
            AppLogger.Trace("AlphaComModel::HandleStationBusy - End");
        }

        /// <summary>
        /// The list shown in the UI changes only when the store reports that it removed the
        /// request. The first entry with the same UniqueCallRequestID is then removed, and the
        /// count is set again from the list.
        /// </summary>
        private async void HandleCallRequestRemoved(CallRequest cr)
        {
            AppLogger.Trace("AlphaComModel::HandleCallRequestRemoved - Start");
            if (StateStorage.RemoveCallRequest(cr))
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (ViewModelLocator.IncomingCallsVM.CallRequests.Where(x => x.UniqueCallRequestID == cr.UniqueCallRequestID).Any())
                    {
                        ViewModelLocator.IncomingCallsVM.CallRequests.Remove(ViewModelLocator.IncomingCallsVM.CallRequests.Where(x => x.UniqueCallRequestID == cr.UniqueCallRequestID).First());
                        ViewModelLocator.IncomingCallsVM.CallRequestsCount = ViewModelLocator.IncomingCallsVM.CallRequests.Count;
                    }
                }));
            }
            AppLogger.Trace("AlphaComModel::HandleCallRequestRemoved - End");
        }

        /// <summary>
        /// Handles only requests addressed to the selected desktop station, comparing directory
        /// numbers. Streaming from the cameras linked to the calling station starts before the
        /// request is added to the incoming list. GetStreamFromLinkedDataSource is not awaited, so
        /// that step runs in the background.
        /// </summary>
        private async void HandleCallRequestReceived(CallRequest cr)
        {
            AppLogger.Trace("AlphaComModel::HandleCallRequestReceived - Start");
            if (cr.ReceivingStation.GetDirNo() == ViewModelLocator.StentofonManagerVM.SelectedDesktopStationState?.DirectoryNumber?.GetDirNo())
            {
                GetStreamFromLinkedDataSource(cr.SendingStation.GetDirNo());
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ViewModelLocator.IncomingCallsVM.CallRequests.Add(cr);
                    ViewModelLocator.IncomingCallsVM.CallRequestsCount = ViewModelLocator.IncomingCallsVM.CallRequests.Count;
                }));
            }
            AppLogger.Trace("AlphaComModel::HandleCallRequestReceived - End");
        }

        /// <summary>
        /// Clears the partner link on each station that the store knows. The log entry and the
        /// reset of the call UI happen only when both stations are known.
        /// </summary>
        private void HandleStationDisconnect(StationDisconnect sd)
        {
            AppLogger.Trace("AlphaComModel::HandleStationDisconnect - Start");
            StationState stA = StateStorage.GetStationState(sd.StationA);
            StationState stB = StateStorage.GetStationState(sd.StationB);


            if (stA != null)
            {
                stA.RelatedStation = null;
            }
            if (stB != null)
            {
                stB.RelatedStation = null;
            }
            if (stA != null && stB != null)
            {
                AppLogger.Info(stA + " and " + stB + " disconnected.");
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ViewModelLocator.StentofonManagerVM.CallStatusText = string.Empty;
                    ViewModelLocator.StentofonManagerVM.ShouldShowCallButton = true;
                }));
            }
            AppLogger.Trace("AlphaComModel::HandleStationDisconnect - End");
        }

        /// <summary>
        /// Sets _receivingStation to the first stored station whose directory number matches
        /// station A, or to a new empty StationState if there is none. Each known station then
        /// points at the other as RelatedStation. The call UI shows "Call from A to B" only when
        /// both stations have directory numbers and the dialed number is not "84".
        /// </summary>
        private void HandleStationConnect(StationConnect sc)
        {
            AppLogger.Trace("AlphaComModel::HandleStationConnect - Start");
            ViewModelLocator.StentofonManagerVM._receivingStation = StateStorage.GetStationListMatchingDirnNo(sc.StationA.GetDirNo()).FirstOrDefault() ?? new StationState();
            StationState stationA = StateStorage.GetStationState(sc.StationA);
            StationState stationB = StateStorage.GetStationState(sc.StationB);

            if (stationA != null)
            {
                stationA.RelatedStation = sc.StationB;
            }
            if (stationB != null)
            {
                stationB.RelatedStation = sc.StationA;
            }
            if (stationA?.DirectoryNumber != null && stationB?.DirectoryNumber != null && ViewModelLocator.StentofonManagerVM.DialedNumber != "84")
            {
                AppLogger.Info(stationA + " and " + stationB + " connected.");
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ViewModelLocator.StentofonManagerVM.ShouldShowCallButton = false;
                    ViewModelLocator.StentofonManagerVM.CallStatusText = string.Format("Call from {0} to {1}",stationA,stationB);
                }));
            }
            AppLogger.Trace("AlphaComModel::HandleStationConnect - End");
        }

        /// <summary>
        /// Opens the connection on the Client created by InitializeAlphaComClient. On success the
        /// message is "Connected OK". On failure it is the exception's message and the method
        /// returns false.
        /// </summary>
        private bool ConnectAlphaComClient(out string message)
        {
            AppLogger.Trace("AlphaComModel::GetConnected - Start");
            bool success = true;
            try
            {
                Client.Connect();
                message = "Connected OK";
            }
            catch (Exception ex)
            {
                AppLogger.ErrorException(ex);
                message = ex.Message;
                success = false;
            }
            AppLogger.Trace("AlphaComModel::GetConnected - End");
            return success;
        }

        /// <summary>
        /// Builds a new client with state synchronization on, creates the state store over it, and
        /// attaches every handler before Connect is called. This order lets the first TCP-up event
        /// and the synchronized station states reach the handlers. Any failure is logged, returned
        /// as the message, and makes the method return false.
        /// </summary>
        private bool InitializeAlphaComClient(string ipAddress, int port, out String message)
        {
            AppLogger.Trace("AlphaComModel::InitializeAlphaComClient - Start");
            bool success = true;
            try
            {
                // DoSynchronizeStates is set here, and HandleTCPUp's loading indicator stays on
                // until HandleNodeUp runs.
                Client = new AlphaNetClient(ipAddress, port, AlphaComConnctionType.Normal)
                {
                    DoSynchronizeStates = true
                };

                StateStorage = new AlphaComState(Client);

                Client.OnTCPConnectionUp += HandleTCPUp;
                Client.OnTCPConnectionDown += HandleTCPDown;

                Client.OnNodeConnectionDown += HandleNodeDown;
                Client.OnNodeConnectionUp += HandleNodeUp;

                Client.OnStationState += HandleStationState;
                Client.OnStationStateReceived += HandleStationStateReceived;
                Client.OnStationBusyReceived += HandleStationBusy;
                Client.OnStationFreeReceived += HandleStationFree;
                Client.OnStationConnect += HandleStationConnect;
                Client.OnStationDisconnect += HandleStationDisconnect;
                Client.OnCallRequest += HandleCallRequestReceived;
                Client.OnCallRequestRemoved += HandleCallRequestRemoved;

                // Sets the client's message print format. This is the last step before "Init Ok"
                // is reported.
                Client.SetMessagePrinformat(MessagePrintFormat.FormatProtocolStatusExtensionsStrings);
                message = "Init Ok";
            }
            catch (Exception ex)
            {
                AppLogger.ErrorException(ex);
                message = ex.Message;
                success = false;
            }

            AppLogger.Trace("AlphaComModel::InitializeAlphaComClient - End");
            return success;
        }
        #endregion
    }
}
