/*
 * Hosts the intercom manager as a client plug-in. The constructor takes the host, resolves its
 * services and hooks exception logging; CreateControl merges global resources, builds the view and
 * starts a background poller that checks connected systems every five seconds. Saved state moves
 * through two static PluginState objects: SetPluginState or GetPluginStateFromFile fills
 * PluginStateFromServer, SaveDetailsFromPluginState pushes it and the event file's entries into
 * the view models on the UI thread, and GetPluginState rebuilds a snapshot from the view models
 * and returns it as JSON. Shutdown writes EventsFile.xml and PluginState.xml beside the assembly,
 * which GetEventList and GetPluginStateFromFile read back.
 */
using Dranetia.Phoenix.PluginHostInterfaces;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Events;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Messages;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Models;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Translators;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Utilities;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.ViewModel;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;


using GalaSoft.MvvmLight.Messaging;
using System.Collections.ObjectModel;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.PluginAPI
{
    /// <summary>
    /// Plug-in entry point hosted by the client application
    /// </summary>
    public class Plugin : PluginBase, IOCCPluginGeneral, IOCCPluginReserved, IOCCHostGeneral
    {
        /// <summary>
        /// Snapshot rebuilt by SavePluginState each time the host asks for state; GetPluginState
        /// serializes this object.
        /// </summary>
        public static PluginState PluginState = new PluginState();
        /// <summary>
        /// State received from the host or read from PluginState.xml. SaveDetailsFromPluginState
        /// applies its call requests and selections, and its event list is copied into every
        /// snapshot that is saved.
        /// </summary>
        public static PluginState PluginStateFromServer = new PluginState();

        /// <summary>
        /// Set by the poller in CheckMSAEnabled: true when more than one system is connected,
        /// otherwise false.
        /// </summary>
        public static bool IsSupportMSA = false;

        public static string SystemId = string.Empty;

        /// <summary>
        /// Signaled by SavePluginState and awaited by GetPluginState; because it is auto-reset,
        /// each Set releases one wait and then closes again.
        /// </summary>
        private static EventWaitHandle pluginStateCallbackWaitHandle = new AutoResetEvent(false);

        /// <summary>
        /// Static, so it holds the service from whichever instance last assigned a new Host.
        /// </summary>
        private static IOCCHost1 _occHost;

        private IHost _host;

        /// <summary>
        /// Set by CreateControl; stays null when building the view fails.
        /// </summary>
        private Views.StentofonManager _pluginUIControl;

        /// <summary>
        /// Created in PluginInitialRegistrations with the current host.
        /// </summary>
        private PluginHostManager _pluginHostManager;

        /// <summary>
        /// Source of GetConnectedSystems for the poller; it stays null when the host lacks the
        /// service, and then each poll cycle throws and logs.
        /// </summary>
        private IOCCHostSerenity _occHostSerenity;

        public override string Description
        {
            get { return "Plug-in works by linking cameras and intercom stations for a highly effective audio and video solution."; }
        }

        public override bool IsOverlay
        {
            get { return false; }
        }

        public override string Name
        {
            get { return "Stentofon Manager"; }
        }

        public override string PluginID
        {
            get { return "4A87A3D6-AA42-4E43-A3AC-EFD428933D2D"; }
        }

        /// <summary>
        /// Tells the host that credentials are needed, although Login below only logs.
        /// </summary>
        public bool RequiresCredentials
        {
            get { return true; }
        }

        public override string Version
        {
            get { return "3.10.1.0"; }
        }

        /// <summary>
        /// Created in the constructor only when a host is given, and started only from
        /// CreateControl when _host is set, so without a host no polling runs.
        /// </summary>
        static Thread _checkMSAThread;

        /// <summary>
        /// Host's general service, resolved in the constructor; the LaunchContent, Register and
        /// StoreCredentials forwarders at the end of the class all call through it.
        /// </summary>
        public static IOCCHostGeneral IOCCHostGeneralInstance { get; set; }

        /// <summary>
        /// Gets or sets the host.
        /// OCC will set the Host when it creates Plugin. Plugin instantiates any interface only after host is set.
        /// Once the host is set, it should register for host events.
        /// If host doesnt provide an interface requested by callee, log an error.
        /// </summary>
        /// <value>The host.</value>
        public IHost Host
        {
            get
            {
                return _host;
            }

            set
            {
                // A null host is stored as is; services resolved earlier stay in their fields.
                if (value == null)
                {
                    _host = value;
                    return;
                }

                // Need to update only if the value changed
                if (_host != value)
                {
                    _host = value;

                    // Resolving again on each change ties _occHost to the current host. The two
                    // registrations request the on-screen and thumbnail notifications that are
                    // handled further down.
                    _occHost = _host.GetService<IOCCHost1>();

                    if (_occHost == null)
                    {
                        AppLogger.Error("Could not resolve service - IOCCHost1");
                    }
                    else
                    {
                        _occHost.RegisterForOnScreenNotifications(true);
                        _occHost.RegisterForThumbnailPreference(true);
                    }

                    // get reference to OCC's exposed serenity service. 
                    _occHostSerenity = _host.GetService<IOCCHostSerenity>();
                    if (_occHostSerenity == null)
                    {
                        AppLogger.Error("Could not resolve service - IOCCHostSerenity");
                    }

                    var drag = _host.GetService<IOCCHostRegisterForDragDrop>();
                    if (drag == null)
                    {
                        AppLogger.Error("Could not resolve service - IOCCHostRegisterForDragDrop");
                    }
                    else
                    {
                        drag.RegisterForDragDrop(true);
                    }

                    // Each missing service is logged on its own line but does not stop resolution
                    // of the others; success is logged only when all three resolved.
                    if (_occHost != null &&
                        _occHostSerenity != null &&
                        drag != null)
                    {
                        AppLogger.Info("All host services resolved successfully");
                    }
                }
            }
        }

        /// <summary>
        /// Live event list; Shutdown writes it to EventsFile.xml, and GetEventList appends the
        /// file's contents back into it.
        /// </summary>
        public static List<EventState> AlphaComVxEvents { get; set; } = new List<EventState>();

        /// <summary>
        /// Events last read from EventsFile.xml by GetEventList; SetEventListFromPluginState turns
        /// them into view-model entries.
        /// </summary>
        public static List<EventState> AlphaComVxEventsFromFile { get; set; } = new List<EventState>();

        /// <summary>
        /// Gate for the poller: it is reset while paused and set on resume, and as an
        /// AutoResetEvent each Set lets one WaitOne through.
        /// </summary>
        private static AutoResetEvent _waitHandle = new AutoResetEvent(true);

        private static bool _pauseMSAThread = false;

        /// <summary>
        /// Setting true closes the gate and setting false opens it. The poller checks the flag only
        /// at the top of each cycle, so a pause takes effect after the current poll and its
        /// five-second sleep, while a resume releases a waiting thread at once.
        /// </summary>
        public static bool PauseMSAThread
        {
            get
            {
                return _pauseMSAThread;
            }
            set
            {
                _pauseMSAThread = value;
                if (_pauseMSAThread)
                {
                    _waitHandle.Reset();
                }
                else
                {
                    _waitHandle.Set();
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Plugin" /> class.
        /// </summary>
        /// <param name="hostInstance">IHost instance</param>
        public Plugin(IHost hostInstance)
        {
            // Failures while wiring the host are logged and swallowed, so the constructor always
            // completes and the exit-message registration below still runs.
            try
            {
                AppLogger.Info("Invoking plug-in");
                AppDomain currentDomain = AppDomain.CurrentDomain;
                // Exception handlers are attached only when running inside a WPF application.
                if (currentDomain != null && Application.Current != null)
                {
                    currentDomain.UnhandledException += new UnhandledExceptionEventHandler(Plugin_UnhandledException);
                    Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(PluginDispatcher_UnhandledException);
                }

                if (hostInstance != null)
                {
                    AppLogger.Info("Plugin invoked - Host reference passed in is OK");
                    // Going through the Host setter resolves and registers the host services
                    // before the general service is fetched.
                    Host = hostInstance;
                    IOCCHostGeneralInstance = Host.GetService<IOCCHostGeneral>();
                    // Background thread, so it does not keep the process alive; CreateControl
                    // starts it later.
                    _checkMSAThread = new Thread(new ThreadStart(CheckMSAEnabled)) { IsBackground = true };
                }
                else
                {
                    AppLogger.Error("Plugin invoked - Host reference passed in is NULL");
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error("Plugin : throws " + ex.Message + "Inner Ex :" + ex.StackTrace);
            }

            // An ExitPluginMessage sent through the MvvmLight messenger runs Shutdown; this
            // instance is the registered recipient.
            Messenger.Default.Register<ExitPluginMessage>(this, (msg) =>
            {
                Shutdown();
            });
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="Plugin"/> class.
        /// </summary>
        ~Plugin()
        {
            // Removing a newly built delegate works because delegates compare equal when they
            // share target and method, so this detaches the handlers the constructor attached.
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(Plugin_UnhandledException);
            if (Application.Current != null)
            {
                Application.Current.DispatcherUnhandledException -= new DispatcherUnhandledExceptionEventHandler(PluginDispatcher_UnhandledException);
            }
        }

        /// <summary>
        /// Pauses polling from the start of its next cycle; StartMSAThread releases it.
        /// </summary>
        public static void StopMSAThread()
        {
            PauseMSAThread = true;
        }

        public static void StartMSAThread()
        {
            PauseMSAThread = false;
        }

        /// <summary>
        /// Poller: every five seconds it asks the host for the connected systems. Only when their
        /// count differs from LinkVM.NumberOfConnectedSystems does it rebuild the connected-system
        /// list and selection on the UI thread, so a change of systems that keeps the same count is
        /// not picked up.
        /// </summary>
        private void CheckMSAEnabled()
        {
            while (true)
            {
                if (PauseMSAThread)
                {
                    // Blocks until StartMSAThread sets the gate.
                    _waitHandle.WaitOne();
                }

                try
                {
                    // Throws when _occHostSerenity is null; the outer catch logs it and the loop
                    // continues after the sleep.
                    List<SystemInfo> systemList = _occHostSerenity.GetConnectedSystems();
                    if (systemList != null)
                    {
                        AppLogger.Trace("CheckMSAEnabled: system count = " + systemList.Count.ToString());
                        if (ViewModelLocator.LinkVM.NumberOfConnectedSystems != systemList.Count)
                        {
                            AppLogger.Trace("CheckMSAEnabled: set NumberOfConnectedSystems = " + systemList.Count.ToString());
                            // Set on the worker before dispatching, so the count is recorded even
                            // if the UI update below fails, and the same count does not trigger
                            // another update.
                            ViewModelLocator.LinkVM.NumberOfConnectedSystems = systemList.Count;
                            // Invoke is synchronous: the poller waits for the UI thread to finish
                            // the update before it sleeps.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                try
                                {
                                    ViewModelLocator.LinkVM.ConnectedSystems = new ObservableCollection<SystemInfo>(systemList);
                                    // Keeps the previously chosen system selected while it is
                                    // still connected; otherwise the first system is selected.
                                    // With an empty list, indexing [0] throws and the inner catch
                                    // traces it.
                                    if (ViewModelLocator.LinkVM.ConnectedSystems.Where(x => x.Id == ViewModelLocator.LinkVM.SelectedSystemId).Any())
                                    {
                                        ViewModelLocator.LinkVM.SelectedSystem = ViewModelLocator.LinkVM.ConnectedSystems.Where(x => x.Id == ViewModelLocator.LinkVM.SelectedSystemId).First();
                                        AppLogger.Trace("CheckMSAEnabled: SelectedSystem = " + ViewModelLocator.LinkVM.SelectedSystem.BaseURI);
                                    }
                                    else
                                    {
                                        ViewModelLocator.LinkVM.SelectedSystem = ViewModelLocator.LinkVM.ConnectedSystems[0];
                                        AppLogger.Trace("CheckMSAEnabled: SelectedSystem[0] = " + ViewModelLocator.LinkVM.SelectedSystem.BaseURI);
                                        AppLogger.Trace(ViewModelLocator.LinkVM.SelectedSystem.Id);
                                        AppLogger.Trace(ViewModelLocator.LinkVM.SelectedSystem.Name);
                                    }
                                    // Example: 3 connected systems set IsMSAEnabled and
                                    // IsSupportMSA to true; 1 system sets both to false.
                                    if (systemList.Count > 1)
                                    {
                                        ViewModelLocator.LinkVM.IsMSAEnabled = true;
                                        IsSupportMSA = true;
                                    }
                                    else
                                    {
                                        ViewModelLocator.LinkVM.IsMSAEnabled = false;
                                        IsSupportMSA = false;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    AppLogger.Trace("CheckMSAEnabled: Exception: " + ex.Message);
                                }
                            }));
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppLogger.ErrorException(ex);
                }

                // Five-second period between polls, applied after a failed poll as well.
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        ///  Called by OCC host at plugin load time
        /// </summary>
        /// <returns>Frameworkelement as plugin content</returns>
        public override FrameworkElement CreateControl()
        {
            // Host-dependent setup and polling run only when a host exists. The view is built
            // either way, and any failure while building it returns null to the host instead of
            // throwing.
            AppLogger.Trace("Plugin::CreateControl - Start");

            // The host variable is NULL if using the VX SDK Client.
            if (_host != null)
            {
                PluginInitialRegistrations();
                _checkMSAThread.Start();
            }

            _pluginUIControl = null;
            try
            {
                // Resources are merged before the view is constructed so that resource lookups in
                // its XAML find them.
                SetGlobalResources();
                _pluginUIControl = new Views.StentofonManager();
                // A separate PluginState instance, not either static snapshot, starts the
                // clear-event-list timer.
                PluginState pluginState = new PluginState();
                pluginState.StartClearEventListTimer();
                AppLogger.Info("Plugin::Create Control - Success");
            }
            catch (Exception ex)
            {
                AppLogger.Error("Plugin::CreateControl - Error- ", ex);
            }

            AppLogger.Trace("Plugin::CreateControl - End");

            return _pluginUIControl;
        }

        private void PluginDispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the dispatcher running; only the message and a
            // stack trace are logged.
            e.Handled = true;
            AppLogger.Fatal("Plugin:: Unhandled exception caught :" + e.Exception.Message);
            string stackTrace = e.Exception.StackTrace;
            // When an inner exception exists, its stack trace replaces the outer one in the log.
            if (e.Exception.InnerException != null)
            {
                stackTrace = e.Exception.InnerException.StackTrace;
            }

            AppLogger.Fatal("Plugin:: Unhandled exception StackTrace :" + stackTrace);
        }

        private void Plugin_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Logs exceptions raised on any thread; this handler does not stop the process from
            // terminating.
            Exception exception = (Exception)e.ExceptionObject;
            AppLogger.ErrorException(exception);

            AppLogger.Fatal("Plugin_UnhandledException StackTrace : " + exception.StackTrace);
        }

        /// <summary>
        /// Gets the plugin key that was generated to match an advanced edition license generated for this plugin
        /// </summary>
        /// <returns>The plugin key generated for the system with an advanced edition license</returns>
        public override string GetPluginKey()
        {
            return "nexUO+0fJGa0I5GWZIkGmo6wx3X14HGEzFKmmECOvsdCtLQJPQ9Y8UfJKcsjOZNvBDtZR1LRp2FaLgqoBm7d1gffUpuWbLT5I2ejPLQpM3Y=";
        }

        /// <summary>
        /// Gets the current plug-in state.
        /// </summary>
        /// <returns>Returns the current plug-in state.</returns>
        public string GetPluginState()
        {
            // SavePluginState builds the snapshot on the calling thread and sets the wait handle
            // before the wait here, so WaitOne returns at once. The result is the JSON of the
            // static PluginState, or an empty string if anything throws.
            AppLogger.Trace("Plugin::GetPluginState - Start");
            string pluginStateJson = string.Empty;
            try
            {
                AppLogger.Info("Host is asking this plug-in - What is your current state?");
                SavePluginState();
                AppLogger.Info("Waiting for pluginStateInfo to get initialized");
                pluginStateCallbackWaitHandle.WaitOne(2000, true);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                pluginStateJson = serializer.Serialize(PluginState);
                AppLogger.Info("Saved Plugin state : " + pluginStateJson);
            }
            catch (Exception ex)
            {
                AppLogger.ErrorException(ex);
            }

            AppLogger.Trace("Plugin::GetPluginState - Start");
            return pluginStateJson;
        }

        /// <summary>
        /// Login and Logout only log; the credentials are not used here.
        /// </summary>
        public void Login(string credentials)
        {
            AppLogger.Info("Plugin::Login called");
        }

        public void Logout()
        {
            AppLogger.Info("Plugin::Logout called");
        }

        public void OnCameraOnScreeen(string cameraId, bool onScreen)
        {
        }

        /// <summary>
        /// Notifications requested in the Host setter arrive in these handlers and are ignored.
        /// </summary>
        public void OnThumbnailPreferenceNotification(bool show)
        {
        }

        public void ReservedSetDataSource(string dataSourceID, string number)
        {
        }

        /// <summary>
        /// Sets the plug-in state.
        /// </summary>
        /// <param name="pluginState">State of the plug-in.</param>
        public void SetPluginState(string pluginState)
        {
            // Only deserializes into PluginStateFromServer; nothing reaches the UI until
            // SaveDetailsFromPluginState runs. If deserialization throws, the previous
            // PluginStateFromServer is kept.
            AppLogger.Trace("Plugin::SetPluginState - Start");
            AppLogger.Info("Host is saying to this plug-in - Here is your previous state, please makeup yourself like this.");
            try
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Plugin.PluginStateFromServer = serializer.Deserialize<PluginState>(pluginState);
                // The counts are read from the new object, so a null list there throws after the
                // assignment and is caught below.
                AppLogger.Info("Calls from plugin state before adding to UI : " + Plugin.PluginStateFromServer.CallRequests.Count.ToString());
                AppLogger.Info("Events from plugin state before adding to UI : " + Plugin.PluginStateFromServer.AlphaComVxEvents.Count.ToString());
            }
            catch (Exception ex)
            {
                AppLogger.ErrorException(ex);
            }

            AppLogger.Trace("Plugin::SetPluginState - End");
        }

        public static void SaveDetailsFromPluginState()
        {
            // Applies stored state in order: events from AlphaComVxEventsFromFile, then call
            // requests and selections from PluginStateFromServer. GetEventList and SetPluginState
            // or GetPluginStateFromFile must therefore run first. Each step dispatches to the UI
            // thread itself.
            AppLogger.Trace("Plugin::SaveDetailsFromPluginState - Start");           

            Plugin.SetEventListFromPluginState();
            Plugin.SetCallRequestsFrompluginState();
            Plugin.SetSelectedItemsFromPluginState();

            AppLogger.Trace("Plugin::SaveDetailsFromPluginState - End");
        }

        public static void GetEventList()
        {
            // Reads EventsFile.xml beside the assembly and appends its events to AlphaComVxEvents
            // on the UI thread. OpenOrCreate creates an empty file when none exists; deserializing
            // an empty file throws, which is logged and leaves both lists unchanged.
            try
            {
                using (FileStream fileStream = new FileStream(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\EventsFile.xml", FileMode.OpenOrCreate))
                {
                    XmlTextReader xmlTextReader = new XmlTextReader(fileStream);
                    // With DTD processing prohibited, a document that contains a DTD fails to
                    // load.
                    xmlTextReader.DtdProcessing = DtdProcessing.Prohibit;
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<EventState>));
                    // Replaces, rather than merges with, the list from any earlier read.
                    Plugin.AlphaComVxEventsFromFile = (List<EventState>)xmlSerializer.Deserialize(xmlTextReader);

                    if (Plugin.AlphaComVxEventsFromFile?.Count > 0)
                    {
                        //Add new events
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // Appends, so calling this twice duplicates the entries in
                            // AlphaComVxEvents.
                            AlphaComVxEvents.AddRange(Plugin.AlphaComVxEventsFromFile);
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.ErrorException(ex);
            }
        }

        public static void GetPluginStateFromFile()
        {
            // Reads back the JSON that SavePluginStateToFile wrote (the file keeps an .xml name)
            // into PluginStateFromServer. A missing or unreadable file is logged, and a null
            // result keeps the previous state.
            try
            {
                string json = File.ReadAllText(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\PluginState.xml");

                PluginState obj = JsonConvert.DeserializeObject<PluginState>(json);
                if (obj != null)
                {
                    PluginStateFromServer = obj;
                }
            }
            catch (Exception ex)
            {
                AppLogger.ErrorException(ex);
            }
        }

        public static void SetEventListFromPluginState()
        {
            // Converts each stored EventState into an entry on StentofonManagerVM, all inside one
            // UI-thread call. Type "AlphaComEvent" builds AlphaComEvents; any other type, null
            // included, builds VxEvents. An exception partway through stops the remaining items
            // but keeps the entries already added.
            AppLogger.Trace("Plugin::SetEventListFromPluginState - Start");
            if (AlphaComVxEventsFromFile.Count > 0)
            {
                try
                {
                    AppLogger.Info("Events from plugin state : " + AlphaComVxEventsFromFile.Count.ToString());
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (var eventState in AlphaComVxEventsFromFile)
                        {
                            if (eventState.Type == "AlphaComEvent")
                            {
                                // Timestamps are converted to local time for display.
                                ViewModelLocator.StentofonManagerVM.AlphaComVxEvents.Add(new AlphaComEvents
                                {
                                    Type = "AlphaComEvent",
                                    Description = eventState.Description,                                    
                                    ShowCallButton = eventState.ShowCallButton,
                                    ShowCameraIcon = eventState.ShowCameraIcon,
                                    Source = eventState.Source,
                                    TimeStamp = eventState.TimeStamp.ToLocalTime()
                                });

                                if (eventState.LinkedDataSource?.Count > 0)
                                {
                                    // The entry just added is patched through the last index.
                                    // Links are rebuilt by id against LinkVM.DataSourceList, and
                                    // stored ids without a loaded data source are dropped; for
                                    // example, ids A and B with only A loaded give one link.
                                    ViewModelLocator.StentofonManagerVM.AlphaComVxEvents[ViewModelLocator.StentofonManagerVM.AlphaComVxEvents.Count - 1].LinkedDataSource = new List<VxSdkNet.DataSource>(ViewModelLocator.LinkVM.DataSourceList.Where(x => eventState.LinkedDataSource.Contains(x.Id)).ToList());
                                }

                                if (!string.IsNullOrEmpty(eventState.LinkedTurbineStation))
                                {
                                    // The station is looked up by directory number and the first
                                    // match is used, or null when none matches.
                                    ViewModelLocator.StentofonManagerVM.AlphaComVxEvents[ViewModelLocator.StentofonManagerVM.AlphaComVxEvents.Count - 1].LinkedTurbineStation = AlphaComModel.Instance.StateStorage.GetStationListMatchingDirnNo(eventState?.LinkedTurbineStation)?.FirstOrDefault();
                                }

                                if (!string.IsNullOrEmpty(eventState.CallSource))
                                {
                                    ViewModelLocator.StentofonManagerVM.AlphaComVxEvents[ViewModelLocator.StentofonManagerVM.AlphaComVxEvents.Count - 1].CallSource = eventState?.CallSource;
                                }

                                if (!string.IsNullOrEmpty(eventState.CallDestination))
                                {
                                    ViewModelLocator.StentofonManagerVM.AlphaComVxEvents[ViewModelLocator.StentofonManagerVM.AlphaComVxEvents.Count - 1].CallDestination = eventState?.CallDestination;
                                }
                            }
                            else
                            {
                                ViewModelLocator.StentofonManagerVM.AlphaComVxEvents.Add(new VxEvents
                                {
                                    Type = "VxEvent",
                                    Description = eventState.Description,
                                    LinkedTurbineStation = AlphaComModel.Instance.StateStorage.GetStationListMatchingDirnNo(eventState?.LinkedTurbineStation)?.FirstOrDefault(),                                    
                                    ShowCallButton = eventState.ShowCallButton,
                                    ShowCameraIcon = eventState.ShowCameraIcon,
                                    Source = eventState.Source,
                                    TimeStamp = eventState.TimeStamp.ToLocalTime()
                                });

                                if (eventState?.LinkedDataSource?.Count > 0)
                                {
                                    ViewModelLocator.StentofonManagerVM.AlphaComVxEvents[ViewModelLocator.StentofonManagerVM.AlphaComVxEvents.Count - 1].LinkedDataSource = new List<VxSdkNet.DataSource>(ViewModelLocator.LinkVM.DataSourceList.Where(x => eventState.LinkedDataSource.Contains(x.Id)).ToList());
                                }

                                if (eventState?.LinkedTurbineStation != string.Empty)
                                {
                                    if (eventState?.LinkedTurbineStation != null)
                                    {
                                        ViewModelLocator.StentofonManagerVM.AlphaComVxEvents[ViewModelLocator.StentofonManagerVM.AlphaComVxEvents.Count - 1].LinkedTurbineStation = AlphaComModel.Instance.StateStorage.GetStationListMatchingDirnNo(eventState?.LinkedTurbineStation)?.FirstOrDefault();
                                    }
                                }
                            }
                        }
                    }));
                }
                catch (Exception ex)
                {
                    AppLogger.ErrorException(ex);
                }
            }
            else
            {
                AppLogger.Info("No events in plugin state.");
            }

            AppLogger.Trace("Plugin::SetEventListFromPluginState - End");
        }

        public static void SetCallRequestsFrompluginState()
        {
            // Restores only call requests whose sending and receiving stations both resolve in
            // station storage; for example, three stored requests with one unknown receiving
            // station add two. Directory numbers come from the first matching station.
            AppLogger.Trace("Plugin::SetCallRequestsFrompluginState - Start");
            try
            {
                // A null CallRequests list throws here, and the exception is logged.
                if (PluginStateFromServer.CallRequests.Count > 0)
                {
                    AppLogger.Info("Calls from plugin state : " + PluginStateFromServer.CallRequests.Count.ToString());
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {

                        foreach (var item in PluginStateFromServer.CallRequests.Where(x => AlphaComModel.Instance.StateStorage.GetStationListMatchingDirnNo(x.SendingStation).Any() && AlphaComModel.Instance.StateStorage.GetStationListMatchingDirnNo(x.ReceivingStation).Any()))
                        {
                            ViewModelLocator.IncomingCallsVM.CallRequests.Add(new Stentofon.AlphaCom.AlphaNet.Messages.CallRequest
                            {
                                UniqueCallRequestID = item.UniqueCallRequestId,
                                SendingStation = AlphaComModel.Instance.StateStorage.GetStationListMatchingDirnNo(item.SendingStation).First().DirectoryNumber,
                                ReceivingStation = AlphaComModel.Instance.StateStorage.GetStationListMatchingDirnNo(item.ReceivingStation).First().DirectoryNumber
                            });                            
                            // Refreshed after each add to the total size of the list, including
                            // any requests that were already present.
                            ViewModelLocator.IncomingCallsVM.CallRequestsCount = ViewModelLocator.IncomingCallsVM.CallRequests.Count;
                        }
                    }));
                }
                else
                {
                    AppLogger.Info("No call requests in plugin state.");
                }
            }
            catch (Exception ex)
            {
                AppLogger.ErrorException(ex);
            }

            AppLogger.Trace("Plugin::SetCallRequestsFrompluginState - End");
        }

        public static void SetSelectedItemsFromPluginState()
        {
            // Restores dialer and link selections by directory number, the data source by id, and
            // the last called station, all in one UI-thread call, applying each value only when it
            // is non-empty. A station lookup with no match makes First throw, which is logged and
            // skips the remaining selections.
            AppLogger.Trace("Plugin::SetSelectedItemsFromPluginState - Start");

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    if (!string.IsNullOrEmpty(PluginStateFromServer?.DialerSeletedDesktopStation))
                    {
                        ViewModelLocator.StentofonManagerVM.SelectedDesktopStationState = AlphaComModel.Instance.StateStorage.GetStationListMatchingDirnNo(PluginStateFromServer?.DialerSeletedDesktopStation)?.First();
                    }

                    if (!string.IsNullOrEmpty(PluginStateFromServer?.DialerSeletedTurbineStation))
                    {
                        ViewModelLocator.StentofonManagerVM.SelectedTurbineStationState = AlphaComModel.Instance.StateStorage.GetStationListMatchingDirnNo(PluginStateFromServer?.DialerSeletedTurbineStation)?.First();
                    }

                    if (!string.IsNullOrEmpty(PluginStateFromServer?.LinkSeletedDesktopStation))
                    {
                        ViewModelLocator.LinkVM.SelectedDesktopStationState = AlphaComModel.Instance.StateStorage.GetStationListMatchingDirnNo(PluginStateFromServer?.LinkSeletedDesktopStation)?.First();
                    }

                    if (!string.IsNullOrEmpty(PluginStateFromServer?.LinkSeletedTurbineStation))
                    {
                        ViewModelLocator.LinkVM.SelectedTurbineStationState = AlphaComModel.Instance.StateStorage.GetStationListMatchingDirnNo(PluginStateFromServer?.LinkSeletedTurbineStation)?.First();
                    }

                    if (!string.IsNullOrEmpty(PluginStateFromServer?.LinkSeletedDataSource))
                    {
                        // FirstOrDefault sets the selection to null for an unknown id instead of
                        // throwing.
                        ViewModelLocator.LinkVM.SelectedDataSourceFromList = ViewModelLocator.LinkVM.DataSourceBindingList?.Where(x => x.DataSource.Id == PluginStateFromServer.LinkSeletedDataSource)?.FirstOrDefault();
                    }

                    if (!string.IsNullOrEmpty(PluginStateFromServer?.LastCalledTurbineStationState))
                    {
                        ViewModelLocator.StentofonManagerVM.LastCalledTurbineStationState = PluginStateFromServer?.LastCalledTurbineStationState;
                    }
                    // Assigned unconditionally, null included, unlike the values above.
                    ViewModelLocator.LinkVM.SelectedPTZPresetName = PluginStateFromServer?.LinkSeletedPtzPreset;

                }
                catch (Exception ex)
                {
                    AppLogger.ErrorException(ex);
                }
            }));

            AppLogger.Trace("Plugin::SetSelectedItemsFromPluginState - End");
        }

        /// <summary>
        /// Saves the state of the plug-in.
        /// </summary>
        private void SavePluginState()
        {
            // Fills the static snapshot from the view models and then signals GetPluginState.
            // Events come from PluginStateFromServer.AlphaComVxEvents, not from the live
            // AlphaComVxEvents list. Unselected items become null through the null-conditional
            // chains, and call requests are reduced to their id and directory numbers through
            // GetDirNo.
            AppLogger.Trace("Plugin::SavePluginState - Start");
            AppLogger.Info("Initializing PluginState");
            PluginState.AlphaComVxEvents = new List<EventState>(PluginStateFromServer.AlphaComVxEvents);
                PluginState.CallRequests = ViewModelLocator.IncomingCallsVM.CallRequests.Select(x => new CallRequestModel
                                            {
                                                UniqueCallRequestId = x.UniqueCallRequestID,                                                
                                                SendingStation = x.SendingStation.GetDirNo(),
                                                ReceivingStation = x.ReceivingStation.GetDirNo(),
                                            }).ToList();
                PluginState.DialerSeletedDesktopStation = ViewModelLocator.StentofonManagerVM.SelectedDesktopStationState?.DirectoryNumber?.GetDirNo();
                PluginState.DialerSeletedTurbineStation = ViewModelLocator.StentofonManagerVM.SelectedTurbineStationState?.DirectoryNumber?.GetDirNo();
                PluginState.LinkSeletedDesktopStation = ViewModelLocator.LinkVM.SelectedDesktopStationState?.DirectoryNumber?.GetDirNo();
                PluginState.LinkSeletedTurbineStation = ViewModelLocator.LinkVM.SelectedTurbineStationState?.DirectoryNumber?.GetDirNo();
                PluginState.LinkSeletedDataSource = ViewModelLocator.LinkVM.SelectedDataSourceFromList?.DataSource.Id;
                PluginState.LinkSeletedPtzPreset = ViewModelLocator.LinkVM.SelectedPTZPreset?.Name;
                PluginState.LastCalledTurbineStationState = ViewModelLocator.StentofonManagerVM.LastCalledTurbineStationState;

            AppLogger.Info("PluginState - initialized");

            AppLogger.Info("Releasing the wait");
            // Set comes last so the waiter sees a fully populated snapshot.
            pluginStateCallbackWaitHandle.Set();
            AppLogger.Trace("Plugin::SavePluginState - End");
        }

        private void SavePluginStateFromServerToFile()
        {
            AppLogger.Trace("Plugin::SavePluginStateFromServer - Start");
            AppLogger.Info("Initializing PluginState");
            PluginStateFromServer.AlphaComVxEvents.AddRange(PluginStateFromServer.AlphaComVxEvents);
            PluginState.CallRequests = ViewModelLocator.IncomingCallsVM.CallRequests.Select(x => new CallRequestModel
            {
                UniqueCallRequestId = x.UniqueCallRequestID,
                SendingStation = x.SendingStation.GetDirNo(),
                ReceivingStation = x.ReceivingStation.GetDirNo(),
            }).ToList();
            PluginState.DialerSeletedDesktopStation = ViewModelLocator.StentofonManagerVM.SelectedDesktopStationState?.DirectoryNumber?.GetDirNo();
            PluginState.DialerSeletedTurbineStation = ViewModelLocator.StentofonManagerVM.SelectedTurbineStationState?.DirectoryNumber?.GetDirNo();
            PluginState.LinkSeletedDesktopStation = ViewModelLocator.LinkVM.SelectedDesktopStationState?.DirectoryNumber?.GetDirNo();
            PluginState.LinkSeletedTurbineStation = ViewModelLocator.LinkVM.SelectedTurbineStationState?.DirectoryNumber?.GetDirNo();
            PluginState.LinkSeletedDataSource = ViewModelLocator.LinkVM.SelectedDataSourceFromList?.DataSource.Id;
            PluginState.LinkSeletedPtzPreset = ViewModelLocator.LinkVM.SelectedPTZPreset?.Name;
            PluginState.LastCalledTurbineStationState = ViewModelLocator.StentofonManagerVM.LastCalledTurbineStationState;

            AppLogger.Info("PluginState - initialized");

            AppLogger.Info("Releasing the wait");
            pluginStateCallbackWaitHandle.Set();
            AppLogger.Trace("Plugin::SavePluginState - End");
        }

        public static void SavePluginStateToFile()
        {
            try
            {
                // Builds a fresh PluginState from the same sources as SavePluginState, leaving the
                // static snapshot untouched, and writes it as JSON to PluginState.xml for
                // GetPluginStateFromFile. Failures are logged, not thrown.
                AppLogger.Trace("Plugin::SavePluginStateToFile - Start");
                PluginState pluginState = new PluginState();
                // As in SavePluginState, events come from PluginStateFromServer rather than the
                // live list.
                pluginState.AlphaComVxEvents.AddRange(Plugin.PluginStateFromServer.AlphaComVxEvents);
                pluginState.CallRequests = ViewModelLocator.IncomingCallsVM.CallRequests.Select(x => new CallRequestModel
                {
                    UniqueCallRequestId = x.UniqueCallRequestID,
                    SendingStation = x.SendingStation.GetDirNo(),
                    ReceivingStation = x.ReceivingStation.GetDirNo(),
                }).ToList();
                pluginState.DialerSeletedDesktopStation = ViewModelLocator.StentofonManagerVM.SelectedDesktopStationState?.DirectoryNumber?.GetDirNo();
                pluginState.DialerSeletedTurbineStation = ViewModelLocator.StentofonManagerVM.SelectedTurbineStationState?.DirectoryNumber?.GetDirNo();
                pluginState.LinkSeletedDesktopStation = ViewModelLocator.LinkVM.SelectedDesktopStationState?.DirectoryNumber?.GetDirNo();
                pluginState.LinkSeletedTurbineStation = ViewModelLocator.LinkVM.SelectedTurbineStationState?.DirectoryNumber?.GetDirNo();
                pluginState.LinkSeletedDataSource = ViewModelLocator.LinkVM.SelectedDataSourceFromList?.DataSource.Id;
                pluginState.LinkSeletedPtzPreset = ViewModelLocator.LinkVM.SelectedPTZPreset?.Name;
                pluginState.LastCalledTurbineStationState = ViewModelLocator.StentofonManagerVM.LastCalledTurbineStationState;

                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\PluginState.xml";
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }

                string output = JsonConvert.SerializeObject(pluginState);
                System.IO.File.WriteAllText(path, output);
            }
            catch(Exception ex)
            {
                AppLogger.ErrorException(ex);
            }
            AppLogger.Trace("Plugin::SavePluginStateToFile - End");
        }

        /// <summary>
        /// Leveraged when the plugin is about to be removed
        /// </summary>
        public override void Shutdown()
        {
            // Persists in order: the linked camera list to the server, the live event list as XML
            // to EventsFile.xml, then the state file, and only then asks the host to close. A
            // failure while writing the event file is logged and the later steps still run.
            AppLogger.Trace("Plugin::Shutdown - Start");

            ViewModelLocator.LinkVM.SaveLinkedCameraTurbineListToServerAsDataObject();


            try
            {
                string xmlEventFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\EventsFile.xml";
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<EventState>));
                if (System.IO.File.Exists(xmlEventFile))
                {
                    System.IO.File.Delete(xmlEventFile);
                }

                using (FileStream filestream = new FileStream(xmlEventFile, FileMode.OpenOrCreate))
                {
                    // GetEventList reads this file back, so both sides must keep the
                    // List<EventState> XML format.
                    xmlSerializer.Serialize(filestream, AlphaComVxEvents);
                }
            }
            catch (Exception ex)
            {
                AppLogger.ErrorException(ex);
            }

            SavePluginStateToFile();
            Host.RequestClose();
            AppLogger.Trace("Plugin::Shutdown - Start");
        }

        /// <summary>
        /// Registrations which CAN/SHOULD be made when the plugin is activated.
        /// </summary>
        private void PluginInitialRegistrations()
        {
            // Gives PluginHostManager the current host, and creates DataSourceList when it is
            // missing so that later code filtering or adding to it finds a collection.
            AppLogger.Trace("Plugin::PluginInitialRegistrations - Start");
            _pluginHostManager = new PluginHostManager(_host);
            if (ViewModelLocator.LinkVM.DataSourceList == null)
            {
                ViewModelLocator.LinkVM.DataSourceList = new ObservableCollection<VxSdkNet.DataSource>();
            }
            AppLogger.Trace("Plugin::PluginInitialRegistrations - End");
        }

        /// <summary>
        /// Sets the global resources.
        /// </summary>
        private void SetGlobalResources()
        {
            AppLogger.Info("Setting global styles");
            // Registers the locator under the key "Locator". ResourceDictionary.Add throws on an
            // existing key, so a second call fails and CreateControl's catch returns null.
            System.Windows.Application.Current.Resources.Add("Locator", new StentofonManager.ViewModel.ViewModelLocator());
            AppLogger.Info("Added ViewModelLocator");

            // Dictionaries are merged in this order, and when two define the same key the one
            // merged later wins, so the order matters.
            AddResourceDictionaries(
                "/Dranetia.Phoenix.Common;component/Resources/Converters.xaml",
                "/Dranetia.Phoenix.Shared;component/Resources/Converters.xaml",
                "/Dranetia.Phoenix.Common;component/Resources/UXGGlobalStyles.xaml",
				"/Dranetia.Phoenix.Common;component/Resources/Images.xaml",
				"/Dranetia.Phoenix.Common;component/Resources/HoverImageButtonTheme.xaml",
                "/Dranetia.Phoenix.Common;component/Themes/UXGControlsRegularTheme.xaml",
                "/Dranetia.Phoenix.Common;component/Themes/UXGControlsHighVisibilityTheme.xaml",
                "/Dranetia.Phoenix.Common;component/Themes/DeprecatedStyles.xaml",
                "/Dranetia.Phoenix.Common;component/Resources/CommonStyles.xaml",
                "/Dranetia.Phoenix.Common;component/Resources/WindowTheme.xaml",
                "/Dranetia.Phoenix.Common;component/Resources/MenuItem.xaml",
                "/Dranetia.Phoenix.Common;component/Resources/HoverImageToggleButtonTheme.xaml",
                "/Dranetia.Phoenix.Common;component/Playback/Scrubber/View/PlaybackScrubberTheme.xaml",
                "/Dranetia.Phoenix.Common;component/Components/ProgressSpinnerTheme.xaml",
                "/Dranetia.Phoenix.Common;component/Components/CellLoadingSpinnerTheme.xaml",
                "/Dranetia.Phoenix.Common;component/Dialogs/DialogWindowContentTheme.xaml",
                "/Dranetia.Phoenix.Common;component/Resources/GlobalScrollBarStyle.xaml",
                "/Dranetia.Phoenix.Common;component/Resources/TabControlTheme.xaml",
                "/Dranetia.Phoenix.Common;component/Components/Buttons/DropDownButtonTheme.xaml",
                "/Dranetia.Phoenix.Common;component/Components/CustomTabControl/CustomTabControlStyles.xaml",
                "/Dranetia.Phoenix.Common;component/Components/NumericUpDownTheme.xaml",
                "/Dranetia.Phoenix.Common;component/Themes/UXGWindowTheme.xaml",
                "/Dranetia.Phoenix.Common;component/Components/ComboBoxes/MultiSelectFilterBoxTheme.xaml",
                "/Dranetia.Phoenix.Common;component/Components/TagSelector/TagSelectorTheme.xaml",
                "/Dranetia.Phoenix.Common;component/Themes/Generic.xaml",
                "/Dranetia.Phoenix.Common;component/Components/ComboBoxes/FilterSelectorBoxTheme.xaml");

            AppLogger.Trace("SetGlobalResources- End");
        }

        /// <summary>
        /// Adds the resource dictionaries.
        /// </summary>
        /// <param name="uris">The uris.</param>
        private void AddResourceDictionaries(params string[] uris)
        {
            // Each URI is loaded as a relative resource and merged into the application resources.
            // An exception on one URI stops the loop, keeps the dictionaries already merged, and
            // is logged.
            try
            {
                foreach (string uri in uris)
                {
                    ResourceDictionary resource = new ResourceDictionary();
                    resource.Source = new Uri(uri, UriKind.Relative);
                    System.Windows.Application.Current.Resources.MergedDictionaries.Add(resource);
                    AppLogger.Info("Added resource " + uri);
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error("Plugin.AddResourceDictionaries - Error-" + ex.Message, ex);
            }
        }

        public void LaunchContent(LaunchContent content)
        {
            // These forwarders pass calls straight to the host's general service; they throw when
            // no host was supplied, because IOCCHostGeneralInstance is then null.
            IOCCHostGeneralInstance.LaunchContent(content);
        }

        public void LaunchContentList(List<LaunchContent> contents)
        {
            // Launch multiple content - specific to an individual Serenity view or map)
            IOCCHostGeneralInstance.LaunchContentList(contents);
        }

        public void RegisterForThumbnailPreference(bool send)
        {
            // Register to get OCC notifications about thumbnail visibility - comes back in OnThumbNailPreferenceNotification
            IOCCHostGeneralInstance.RegisterForThumbnailPreference(send);
        }

        public void RegisterForOnScreenNotifications(bool send)
        {
            // Register to get camera tile updates as being On/Off screen - comes back in OnCameraOnScreen
            IOCCHostGeneralInstance.RegisterForOnScreenNotifications(send);
        }

        public void StoreCredentials(string credentials)
        {
            IOCCHostGeneralInstance.StoreCredentials(credentials);
        }

        /// <summary>
        /// Explicit implementation reached through IOCCPluginGeneral; it does nothing.
        /// </summary>
        void IOCCPluginGeneral.OnCameraOnScreen(string cameraId, bool onScreen)
        {
        }
    }
}
