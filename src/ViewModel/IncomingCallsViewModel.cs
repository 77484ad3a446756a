/*
 * Keeps the list of pending intercom call requests and turns accept and reject commands, keyed by
 * a request's UniqueCallRequestID, into AlphaCom commands sent through the shared AlphaComModel
 * client. Setting CallRequestsCount creates and shows the incoming call window the first time the
 * count is positive, and hides it when the count drops to zero or below. After a send succeeds,
 * each handler looks up station states and linked VX data sources. It then inserts a newest-first
 * event into both the StentofonManagerVM event list and the plugin event list on the UI
 * dispatcher. Exceptions are caught and logged inside the handlers, so the async void commands do
 * not let them escape.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Utilities;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Views;
using Stentofon.AlphaCom.AlphaNet.Messages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.ViewModel
{
    /// <summary>
    /// Implementation of the incoming call requests
    /// </summary>
    public class IncomingCallsViewModel : ViewModelBase
    {
        /// <summary>
        /// Command to be executed on accepting call
        /// </summary>
        public RelayCommand<int> AcceptCallCommand { get; private set; }

        /// <summary>
        /// Command to be executed on rejecting the call 
        /// </summary>
        public RelayCommand<int> RejectCallCommand { get; private set; }

        /// <summary>
        /// Observable collection holding values for call requests
        /// </summary>
        public ObservableCollection<CallRequest> CallRequests
        {
            get => _callRequests;

            // Replacing the whole collection needs a change notification so bindings switch to the
            // new instance; adding to or removing from the existing collection is reported by the
            // collection itself.
            set
            {
                _callRequests = value;
                // The property name is passed as a literal, so renaming the property without
                // changing this string would leave bindings unaware of the new collection.
                RaisePropertyChanged("CallRequests");
            }
        }

        /// <summary>
        /// Writing this field directly skips the window show and hide logic in the setter.
        /// </summary>
        private int _callRequestsCount;
        /// <summary>
        /// Count of incoming calls
        /// in case of non-zero count of incoming calls the incoming call view should be visible and in case
        /// of zero the incoming call view is hidden
        /// </summary>
        public int CallRequestsCount
        {
            get => _callRequestsCount;
            // Example: setting 3 creates the window if needed and makes it visible; a later 0 only
            // hides it. A negative value is treated the same as zero.
            set
            {
                _callRequestsCount = value;
                if (_callRequestsCount > 0)
                {
                    // The window is created at most once and Show is called only at creation;
                    // after that, only its Visibility is toggled.
                    if (_incomingCallsView == null)
                    {
                        _incomingCallsView = new IncomingCallsView();
                        _incomingCallsView.Show();

                    }
                    _incomingCallsView.Visibility = Visibility.Visible;
                }
                else
                {
                    if (_incomingCallsView != null)
                    {
                        // Hidden keeps the window alive rather than closing it, so the same
                        // instance is reused when the count rises again.
                        _incomingCallsView.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// The observable collection containing the call requets
        /// </summary>
        private ObservableCollection<CallRequest> _callRequests = new ObservableCollection<CallRequest>();

        /// <summary>
        /// instance of the view that houses the incoming calls for AlphaCom
        /// </summary>
        IncomingCallsView _incomingCallsView;

        /// <summary>
        /// A call request that has been selected
        /// </summary>
        CallRequest _onGoingCallRequest = new CallRequest();

        /// <summary>
        /// Creates a new instance of <see cref="IncomingCallsViewModel"/> class
        /// </summary>
        public IncomingCallsViewModel()
        {
            // Both commands take the request's UniqueCallRequestID as their int parameter and
            // forward it to the private handlers.
            AcceptCallCommand = new RelayCommand<int>((callRequestID) => AcceptCall(callRequestID));
            RejectCallCommand = new RelayCommand<int>((callRequestID) => RejectCall(callRequestID));
        }

        /// <summary>
        /// Function to be executed on rejecting a incoming call
        /// </summary>
        /// <param name="callRequestID">The unique call request id of the call request that we are rejecting</param>
        private async void RejectCall(int callRequestID)
        {
            AppLogger.Trace("AlphaComModel::RejectCall - Start");

            try
            {

                // The collection is scanned twice, once to test for a match and once to fetch it.
                // If IDs repeat, the first matching request is the one rejected.
                if (_callRequests.Where(x => x.UniqueCallRequestID == callRequestID).Any())
                {

                    var cr = _callRequests.Where(x => x.UniqueCallRequestID == callRequestID).First();

                    // The command text joins the two directory numbers. For example, sending 101
                    // and receiving 202 give "$CANM L101 L202". The event is logged only when
                    // SendAlphaCommand returns true.
                    if (AlphaComModel.Instance.Client.SendAlphaCommand("$CANM L" + cr.SendingStation.GetDirNo() + " L" + cr.ReceivingStation.GetDirNo()))
                    {
                        StationState sendingStation = AlphaComModel.Instance.StateStorage.GetStationState(cr.SendingStation);
                        StationState receivingStation = AlphaComModel.Instance.StateStorage.GetStationState(cr.ReceivingStation);

                        // The time is taken once so both event entries share it: the manager entry
                        // stores it converted to local time, and the plugin entry stores the UTC
                        // value.
                        DateTime currTime = DateTime.UtcNow;

                        bool retVal = false;
                        List<VxSdkNet.DataSource> dataSource = new List<VxSdkNet.DataSource>();
                        // The empty list created above is replaced by the returned list. retVal is
                        // filled through the out parameter and later decides ShowCameraIcon.
                        dataSource = AlphaComModel.Instance.GetLinkedDataSource(sendingStation.DirectoryNumber.GetDirNo(), out retVal);

                        // Invoke runs the inserts synchronously on the UI thread, because
                        // ObservableCollection changes that feed WPF bindings must happen on the
                        // dispatcher thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // Inserting at index 0 keeps the newest event at the top. The data
                            // source list is copied so this entry does not share the list instance
                            // with the plugin entry.
                            ViewModelLocator.StentofonManagerVM.AlphaComVxEvents.Insert(0, new Events.AlphaComEvents()
                            {
                                Description = "Incoming call Rejected",
                                LinkedTurbineStation = sendingStation,
                                CallSource = sendingStation?.DirectoryNumber?.GetDirNo(),
                                CallDestination = receivingStation?.DirectoryNumber?.GetDirNo(),
                                Source = "Station " + cr.SendingStation.GetDirNo(),
                                TimeStamp = currTime.ToLocalTime(),
                                Type = "AlphaComEvent",
                                ShowCallButton = true,
                                LinkedDataSource = new List<VxSdkNet.DataSource>(dataSource),
                                ShowCameraIcon = retVal
                            });
                            // The plugin entry carries plain strings: directory numbers for the
                            // stations, and the Id of each linked data source.
                            PluginAPI.Plugin.AlphaComVxEvents.Insert(0, new Events.EventState()
                            {
                                Source = "Station " + cr.SendingStation.GetDirNo(),
                                Description = "Incoming call Rejected",
                                Type = "AlphaComEvent",
                                TimeStamp = currTime,
                                CallDestination = receivingStation.DirectoryNumber.GetDirNo(),
                                CallSource = sendingStation.DirectoryNumber.GetDirNo(),
                                LinkedTurbineStation = sendingStation.DirectoryNumber.GetDirNo(),
                                LinkedDataSource = new List<string>(dataSource.Select(x => x.Id).ToList()),
                                ShowCallButton = true,
                                ShowCameraIcon = retVal
                            });
                        });


                    }
                    else
                    {
                        // This path is reached when the reject command could not be sent.
                        AppLogger.Trace("Could not disconnect the call.", null);
                    }
                }
                else
                {
                    // This path is reached when no request has the given ID, and it logs the same
                    // message as a failed send.
                    AppLogger.Trace("Could not disconnect the call.", null);
                }
            }
            catch (Exception e)
            {
                // After any exception is logged, execution continues, so the End trace is still
                // written.
                AppLogger.ErrorException(e);
            }
            AppLogger.Trace("AlphaComModel::RejectCall - End");
        }

        /// <summary>
        /// Funciton to be executed on accepting a incoming call
        /// </summary>
        /// <param name="callRequestID">The unique call request id of the call request that we are accepting</param>
        private async void AcceptCall(int callRequestID)
        {
            AppLogger.Trace("AlphaComModel::AcceptCall - Start");
            try
            {
                // FirstOrDefault yields null when no request matches, and that null overwrites
                // whatever request was stored before.
                _onGoingCallRequest = _callRequests.Where(x => x.UniqueCallRequestID == callRequestID).FirstOrDefault();
                if (_onGoingCallRequest != null)
                {
                    // The receiving station's state is written to the StentofonManagerVM field
                    // before the call setup. The condition below uses it both to build the setup
                    // and as the command to send.
                    ViewModelLocator.StentofonManagerVM._receivingStation = AlphaComModel.Instance.StateStorage.GetStationState(_onGoingCallRequest.ReceivingStation);

                    // The call is logged only if MakeCommandCallSetup returns true and the command
                    // is sent; otherwise only an info message is written.
                    if (ViewModelLocator.StentofonManagerVM._receivingStation.MakeCommandCallSetup(_onGoingCallRequest.SendingStation)
                        && AlphaComModel.Instance.Client.SendAlphaCommand(ViewModelLocator.StentofonManagerVM._receivingStation))
                    {
                        DateTime currTime = DateTime.UtcNow;
                        bool retVal = false;
                        List<VxSdkNet.DataSource> dataSource = new List<VxSdkNet.DataSource>();
                        // Linked data sources are looked up by the sending station's directory
                        // number. retVal comes back through the out parameter and later sets
                        // ShowCameraIcon.
                        dataSource = AlphaComModel.Instance.GetLinkedDataSource(_onGoingCallRequest.SendingStation.GetDirNo(), out retVal);


                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // This inner try covers only the StentofonManagerVM updates, so a
                            // failure there is logged and the plugin event below is still
                            // inserted.
                            try
                            {

                                // The call button is hidden and the status text names both
                                // stations, using their ToString output.
                                ViewModelLocator.StentofonManagerVM.ShouldShowCallButton = false;
                                // Example: stations whose ToString gives A and B produce "Call
                                // from A to B".
                                ViewModelLocator.StentofonManagerVM.CallStatusText = string.Format("Call from {0} to {1}", _onGoingCallRequest.SendingStation.ToString(), _onGoingCallRequest.ReceivingStation.ToString());
                                ViewModelLocator.StentofonManagerVM.AlphaComVxEvents.Insert(0, new Events.AlphaComEvents()
                                {
                                    Description = "Incoming call Accepted",
                                    LinkedTurbineStation = AlphaComModel.Instance.StateStorage.GetStationState(_onGoingCallRequest.SendingStation),
                                    CallSource = _onGoingCallRequest.SendingStation?.GetDirNo(),
                                    CallDestination = _onGoingCallRequest.ReceivingStation?.GetDirNo(),
                                    Source = "Station " + _onGoingCallRequest.SendingStation.GetDirNo(),
                                    TimeStamp = currTime.ToLocalTime(),
                                    Type = "AlphaComEvent",
                                    ShowCallButton = true,
                                    LinkedDataSource = new List<VxSdkNet.DataSource>(dataSource),
                                    ShowCameraIcon = retVal
                                });
                            }
                            catch (Exception dt)
                            {
                                AppLogger.ErrorException(dt);
                            }
                            // This insert is outside the inner try. An exception here comes back
                            // out of Invoke and is caught by the outer handler.
                            PluginAPI.Plugin.AlphaComVxEvents.Insert(0, new Events.EventState()
                            {
                                Description = "Incoming call Accepted",
                                CallDestination = _onGoingCallRequest.ReceivingStation.GetDirNo(),
                                CallSource = _onGoingCallRequest.SendingStation.GetDirNo(),
                                LinkedTurbineStation = _onGoingCallRequest.SendingStation.GetDirNo(),
                                Source = "Station " + _onGoingCallRequest.SendingStation.GetDirNo(),
                                TimeStamp = currTime,
                                Type = "AlphaComEvent",
                                ShowCallButton = true,
                                LinkedDataSource = new List<string>(dataSource?.Select(x => x.Id).ToList()),
                                ShowCameraIcon = retVal
                            });
                        });
                    }
                    else
                    {
                        // Reached when MakeCommandCallSetup returns false or the command cannot be
                        // sent. The stored request is kept in _onGoingCallRequest either way.
                        AppLogger.Info("Could not connect to call" + _onGoingCallRequest?.ToString());
                    }
                }
                else
                {
                    // Reached when no request matches the ID; only an info message is written.
                    AppLogger.Info("No ongoing call with the id : " + callRequestID.ToString());
                }
            }
            catch (Exception e)
            {
                AppLogger.ErrorException(e);
            }

            AppLogger.Trace("AlphaComModel::AcceptCall - End");
        }
    }
}
