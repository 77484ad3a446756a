/*
 * Links cameras of the selected system to turbine stations, optionally with a PTZ preset, and
 * stores those links on the server. Choosing a system loads its video sources, and choosing a
 * camera loads its presets and resumes a three-second snapshot timer. Links are kept twice.
 * LinkedCameraAndTurbineList holds objects bound to the UI. CameraTurbineDatatObjectList holds
 * plain records (directory number, camera id, preset name) that are serialized to JSON and
 * rewritten on the server. Many setters send commands or change other view models through
 * ViewModelLocator and the AlphaComModel and VxSdkCommunicator singletons, so the order of
 * assignments matters.
 */
namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.ViewModel
{
    using Microsoft.Win32;
    using Models;
    using PluginAPI;
    using Dranetia.Phoenix.Common.Dialogs;
    using Dranetia.Phoenix.PluginHostInterfaces;
    using Dranetia.VideoXpertStentofonIntegration.StentofonManager.SdkApi;
    using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Utilities;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using Stentofon.AlphaCom.AlphaNet.Messages;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Web.Script.Serialization;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using VxSdkNet;

    /// <summary>
    /// LinkViewModel
    /// </summary>
    public class LinkViewModel : ViewModelBase
    {
        private bool _showCameraLoading;
        private int _port;
        private string _ipAddress;
        private StationState _selectedDesktopStationState = new StationState();
        private StationState _selectedTurbineStationState = new StationState();
        private bool _isConnected;
        private bool _isPtzEnabled;

        private BitmapImage _cameraImageSource = new BitmapImage();
        private DataSourceModel _selectedDataSourceFromList;
        private Preset _selectedPTZPreset;
        private DataSource _selectedDataSource;
        private string _selectedPTZPresetName;
        private List<DataSource> _linkedCameraList = new List<DataSource>();
        private ObservableCollection<DataSource> _dataSourceList;
        private ObservableCollection<DataSourceModel> _dataSourceBindingList = new ObservableCollection<DataSourceModel>();
        private ObservableCollection<Preset> _ptzPresets = new ObservableCollection<Preset>();
        private ObservableCollection<LinkedCameraAndTurbine> _linkedCameraTurbineList = new ObservableCollection<LinkedCameraAndTurbine>();
        private List<LinkedCameraTurbinelist> _cameraTurbineDatatObjectList = new List<LinkedCameraTurbinelist>();
        private ObservableCollection<StationState> _desktopStations = new ObservableCollection<StationState>();
        private ObservableCollection<StationState> _turbineStations = new ObservableCollection<StationState>();
        private bool _isEditingLinkedListEnabled = true;
        private AutoResetEvent _waitHandle = new AutoResetEvent(true);
        private bool _pauseThumbnailThread;
        private ObservableCollection<SystemInfo> _connectedSystems = new ObservableCollection<SystemInfo>();
        private SystemInfo _selectedSystem = new SystemInfo();
        private bool _isMSAEnabled = true;
        /// <summary>
        /// The two port numbers offered for the server connection; the Ports property exposes this
        /// collection without a setter.
        /// </summary>
        private ObservableCollection<int> _ports = new ObservableCollection<int> { 61112, 61113 };
        private bool _shouldShowWarning;
        private string _warningMessage = string.Empty;
        private string _softClientNumber;
        /// <summary>
        /// Reads the SoftClient.ini file under the user's roaming application data folder; the
        /// IsConnected and SoftClientPath setters read the id key of its Sip section to obtain the
        /// soft client number.
        /// </summary>
        public INIReader _reader = new INIReader(Path.Combine($"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\\STENTOFON\\SoftClient.ini"));
        private string _softClientPath = string.Empty;
        private string _presetString = string.Empty;
        private bool _isBrowseEnabled;
        /// <summary>
        /// Interval is 3000 ms once started; it is started and stopped only through
        /// PauseThumbnailThread, and each elapsed event calls DownloadThumbnailImage.
        /// </summary>
        private System.Timers.Timer _thumbnailTimer = new System.Timers.Timer(3000);

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkViewModel"/> class
        /// </summary>
        public LinkViewModel()
        {
            // Only the handler is attached here; the timer stays stopped until
            // PauseThumbnailThread is set to false, which happens when an online camera is
            // selected.
            _thumbnailTimer.Elapsed += _thumbnailTimer_Elapsed;
            // Commands wire view controls to the handlers below; the delete command receives the
            // row's entry and goes through a confirmation dialog before anything is removed.
            ConnectCommand = new RelayCommand(Connect);
            AddLinkedDetailsToListCommand = new RelayCommand(AddLinkedDetailsToList);
            DeleteLinkedDetailsFromListCommand = new RelayCommand<LinkedCameraAndTurbine>(ShowDeleteConfirmationDialog);
            CreatePresetAndLinkCommand = new RelayCommand(CreatePresetAndLink);
            ControlPTZOperationsCommand = new RelayCommand<string>(ControlPTZOperations);
            RefreshLinkedCameraAndTurbineListCommand = new RelayCommand(RefreshLinkedCameraAndTurbineList);
            ShowCameraSelectionLoadingCommand = new RelayCommand(ShowCameraSelectionLoading);

            DismissWarningCommand = new RelayCommand(DismissWarning);

            BrowseLocationCommand = new RelayCommand(BrowseLocation);
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so DownloadThumbnailImage
        /// runs off the UI thread and has to marshal image updates through the dispatcher.
        /// </summary>
        private void _thumbnailTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DownloadThumbnailImage(sender, e);
        }

        /// <summary>
        /// Gets general token
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to pause the thumbnail download thread
        /// </summary>
        public bool PauseThumbnailThread
        {
            get
            {
                return _pauseThumbnailThread;
            }
            
            set 
            {
                // Pausing stops the timer and resuming starts it again; no change notification is
                // raised, so bindings to this value are not refreshed.
                _pauseThumbnailThread = value;
                if (_pauseThumbnailThread)
                {
                    _thumbnailTimer?.Stop();
                }
                else
                {
                    _thumbnailTimer?.Start();
                }
            }
        }

        /// <summary>
        /// Gets or sets the port
        /// </summary>
        public int Port
        {
            get
            {
                return _port;
            }

            set
            {
                _port = value;
                RaisePropertyChanged("Port");
            }
        }

        /// <summary>
        /// Gets or sets the IpAddress
        /// </summary>
        public string IpAddress
        {
            get
            {
                return _ipAddress;
            }

            set
            {
                _ipAddress = value;
                RaisePropertyChanged("IpAddress");
            }
        }

        /// <summary>
        /// Gets or sets the desktoc station state
        /// </summary>
        public StationState SelectedDesktopStationState
        {
            get
            {
                return _selectedDesktopStationState;
            }

            set
            {
                // Before switching, a command built from the previously selected station's
                // directory number is sent over the AlphaComModel client, but only if the old
                // selection had a directory number.
                if (_selectedDesktopStationState?.DirectoryNumber != null)
                {
                    AlphaComModel.Instance.Client.SendAlphaCommand("$SCRT L" + _selectedDesktopStationState?.DirectoryNumber?.GetDirNo());
                }
                
                _selectedDesktopStationState = value;
                // For a new station with a directory number: when RoutePCAudio is off the choice
                // is copied to the manager view model; when it is on and the manager has its own
                // station, one command carrying both directory numbers is sent instead of copying.
                if (_selectedDesktopStationState?.DirectoryNumber != null)
                {
                    if (ViewModelLocator.StentofonManagerVM.RoutePCAudio == false)
                    {
                        ViewModelLocator.StentofonManagerVM.SelectedDesktopStationState = value;
                    }
                    else if (ViewModelLocator.StentofonManagerVM.SelectedDesktopStationState?.DirectoryNumber != null)
                    {
                        AlphaComModel.Instance.Client.SendAlphaCommand("$SCRT L" + _selectedDesktopStationState?.DirectoryNumber?.GetDirNo() + " L" + ViewModelLocator.StentofonManagerVM.SelectedDesktopStationState?.DirectoryNumber?.GetDirNo());
                    }
                }
                
                RaisePropertyChanged("SelectedDesktopStationState");
            }
        }

        /// <summary>
        /// Gets or sets the selected desktop station list
        /// </summary>
        public ObservableCollection<StationState> DesktopStations
        {
            get
            {
                return _desktopStations;
            }

            set
            {
                _desktopStations = value;
                RaisePropertyChanged("DesktopStations");
            }
        }

        /// <summary>
        /// Gets or sets the turbine station list
        /// </summary>
        public ObservableCollection<StationState> TurbineStations
        {
            get
            {
                return _turbineStations;
            }

            set
            {
                _turbineStations = value;
                RaisePropertyChanged("TurbineStations");
            }
        }

        /// <summary>
        /// Gets or sets the datasource list to bind data
        /// </summary>
        public ObservableCollection<DataSourceModel> DataSourceBindingList
        {
            get
            {
                return _dataSourceBindingList;
            }

            set
            {
                _dataSourceBindingList = value;
                RaisePropertyChanged("DataSourceBindingList");
            }
        }

        /// <summary>
        /// Gets or sets the ptz preset list
        /// </summary>
        public ObservableCollection<Preset> PtzPresets
        {
            get
            {
                return _ptzPresets;
            }

            set 
            {
                _ptzPresets = value;
                RaisePropertyChanged("PtzPresets");
            }
        }

        /// <summary>
        /// Gets or sets the selected datasource from List
        /// </summary>
        public DataSourceModel SelectedDataSourceFromList
        {
            get
            {
                return _selectedDataSourceFromList;
            }

            set
            {
                _selectedDataSourceFromList = value;
                RaisePropertyChanged("SelectedDataSourceFromList");
                // Forwarding to SelectedDataSource is what triggers preset loading and the
                // thumbnail resume; clearing the list selection passes null, which disables PTZ
                // controls and blanks the image.
                SelectedDataSource = _selectedDataSourceFromList?.DataSource;
            }
        }

        /// <summary>
        /// Gets or sets the datasource list
        /// </summary>
        public ObservableCollection<DataSource> DataSourceList
        {
            get
            {
                return _dataSourceList;
            }

            set
            {
                _dataSourceList = value;
                RaisePropertyChanged("DataSourceList");
            }
        }

        /// <summary>
        /// Gets or sets the selected PTZ Preset
        /// </summary>
        public Preset SelectedPTZPreset
        {
            get
            {
                return _selectedPTZPreset;
            }

            set
            {
                _selectedPTZPreset = value;
                RaisePropertyChanged("SelectedPTZPreset");
            }
        }

        /// <summary>
        /// Gets or sets the Camera Image source
        /// </summary>
        public BitmapImage CameraImageSource
        {
            get
            {
                return _cameraImageSource;
            }

            set
            {
                try
                {
                    _cameraImageSource = value;
                    RaisePropertyChanged("CameraImageSource");
                }
                catch (Exception e)
                {
                    AppLogger.ErrorException(e);
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected PTZ Preset name
        /// </summary>
        public string SelectedPTZPresetName
        {
            get
            {
                return _selectedPTZPresetName;
            }

            set
            {
                _selectedPTZPresetName = value;
                // Setting a name looks up a preset with exactly that name in PtzPresets. On a
                // match it becomes SelectedPTZPreset and a PTZ camera is driven to it; otherwise
                // the selection is cleared and the stored name becomes empty, so assigning
                // string.Empty is how callers reset the preset choice. Example:
                // CreatePresetAndLink assigns "PRESET3" after adding index 3, which selects and
                // triggers it if the reloaded list has that name.
                var hasSelectedPreset = false;
                // Parallel.Invoke with a single action runs it and blocks until it finishes, so
                // hasSelectedPreset is already set when tested below.
                Parallel.Invoke(() => hasSelectedPreset = PtzPresets.Where(x => x.Name == _selectedPTZPresetName).Any());
                if (hasSelectedPreset)
                {
                    Parallel.Invoke(() => SelectedPTZPreset = PtzPresets.Where(x => x.Name == _selectedPTZPresetName).First());
                    if (!string.IsNullOrEmpty(SelectedPTZPreset.Name) && SelectedDataSource.IsPTZ)
                    {
                        // Reached only for a non-empty preset name on a source reporting IsPTZ;
                        // the null-conditional calls skip the trigger when no source or controller
                        // is present.
                        Parallel.Invoke(() => SelectedDataSource?.PTZController?.TriggerPreset(SelectedPTZPreset));
                    }
                }
                else
                {
                    SelectedPTZPreset = null;
                    _selectedPTZPresetName = string.Empty;
                }

                RaisePropertyChanged("SelectedPTZPresetName");
            }
        }

        /// <summary>
        /// Gets or sets the selected data souce
        /// </summary>
        public DataSource SelectedDataSource
        {
            get
            {
                return _selectedDataSource;
            }

            set 
            {
                // Every assignment first disables PTZ controls and blanks the image. Only an
                // online source gets its presets loaded and the snapshot timer resumed; an offline
                // or null source is just logged, leaving PtzPresets and the timer as they were.
                _selectedDataSource = value;
                RaisePropertyChanged("SelectedDataSource");
                IsPtzEnabled = false;
                CameraImageSource = new BitmapImage();
                if (_selectedDataSource?.State == DataSource.States.Online)
                {
                    List<Preset> presets = new List<Preset>();
                    AppLogger.Info($"Selected data source in link view : {_selectedDataSource.Name}");
                    AppLogger.Info($"Starts at : {DateTime.Now.ToString()}");
                    // PTZController?.Presets gives null for a camera without a controller; because
                    // Parallel.Invoke blocks, presets holds the fetched list or null when the test
                    // below runs.
                    Parallel.Invoke(() => presets = _selectedDataSource.PTZController?.Presets);
                    // PTZ controls are enabled only for a PTZ camera with a controller and at
                    // least one preset; resetting the name to empty drops any preset selection
                    // carried over from the previous camera.
                    if(_selectedDataSource != null && _selectedDataSource.IsPTZ && _selectedDataSource.PTZController != null && presets?.Count > 0)
                    {
                        PtzPresets = new ObservableCollection<Preset>(presets);
                        IsPtzEnabled = true;
                        SelectedPTZPresetName = string.Empty;
                    }
                    else
                    {
                        // Clearing the bound preset collection and resetting the name are run
                        // through the UI dispatcher, so PtzPresets is only modified on the UI
                        // thread in this branch.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            PtzPresets?.Clear();
                            SelectedPTZPresetName = string.Empty;
                        });
                    }
                    
                    AppLogger.Info($"Ends at : {DateTime.Now.ToString()}");
                    // Resuming the timer only here means snapshots start after the new camera's
                    // presets have been loaded.
                    PauseThumbnailThread = false;
                }
                else
                {
                    AppLogger.Info($"Selected Datasource offline : {_selectedDataSource?.Name}");
                }
            }
        }

        /// <summary>
        /// Gets or sets the linked camera and turbine list
        /// </summary>
        public ObservableCollection<LinkedCameraAndTurbine> LinkedCameraAndTurbineList
        {
            get
            {
                return _linkedCameraTurbineList;
            }

            set
            {
                _linkedCameraTurbineList = value;
                RaisePropertyChanged("LinkedCameraAndTurbineList");
            }
        }

        /// <summary>
        /// Gets or sets the Linked camera list which gets added to selected linked entries
        /// </summary>
        public List<DataSource> LinkedCameraList
        {
            get
            {
                return _linkedCameraList;
            }

            set
            {
                // No change notification is raised; the list is rebuilt after deletes and in
                // SetCameraTurbineList, and appended to in AddLinkedCameraTurbineDetailsToList.
                _linkedCameraList = value;
            }
        }

        /// <summary>
        /// Gets the ports
        /// </summary>
        public ObservableCollection<int> Ports
        {
            get
            {
                return _ports;
            }
        }

        /// <summary>
        /// Gets or sets AddLinkedDetailsToListCommand
        /// </summary>
        public RelayCommand AddLinkedDetailsToListCommand { get; private set; }

        /// <summary>
        /// Gets or sets CreatePresetAndLinkCommand
        /// </summary>
        public RelayCommand CreatePresetAndLinkCommand { get; private set; }

        /// <summary>
        /// Gets or sets the DeleteLinkedDetailsFromListCommand
        /// </summary>
        public RelayCommand<LinkedCameraAndTurbine> DeleteLinkedDetailsFromListCommand { get; private set; }

        /// <summary>
        /// Gets or sets ControlPTZOperationsCommand
        /// </summary>
        public RelayCommand<string> ControlPTZOperationsCommand { get; private set; }

        /// <summary>
        /// Gets or sets RefreshLinkedCameraAndTurbineListCommand
        /// </summary>
        public RelayCommand RefreshLinkedCameraAndTurbineListCommand { get; private set; }

        /// <summary>
        /// Gets or sets ShowCameraSelectionLoadingCommand
        /// </summary>
        public RelayCommand ShowCameraSelectionLoadingCommand { get; private set; }

        /// <summary>
        /// Gets or sets ConnectCommand
        /// </summary>
        public RelayCommand ConnectCommand { get; private set; }

        /// <summary>
        /// Gets or sets DismissWarningCommand
        /// </summary>
        public RelayCommand DismissWarningCommand { get; private set; }

        /// <summary>
        /// Gets or sets BrowseLocationCommand
        /// </summary>
        public RelayCommand BrowseLocationCommand { get; private set; }

        private void BrowseLocation()
        {
            AppLogger.Trace("LinkViewModel::BrowseLocation - Start");
            // Lets the user pick the soft client executable. The check runs in the FileOk handler,
            // before the dialog closes; since the event is not cancelled, a rejected choice still
            // closes the file dialog once the error dialog has been dismissed.
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "Exe Files|*.exe";
            fileDialog.FileOk += (object s, CancelEventArgs ev) => {
                // EndsWith with a string argument is case-sensitive, so a file named
                // softclient.exe in lower case is rejected. Accepting a path disables browsing,
                // and SoftClientPath's setter then reads the soft client number.
                if (fileDialog.FileName.EndsWith("SoftClient.exe"))
                {
                    SoftClientPath = fileDialog.FileName;
                    IsBrowseEnabled = false;
                }
                else
                {
                    // Clearing the path also clears SoftClientNumber through its setter, which
                    // turns PC audio routing off in the manager view model.
                    SoftClientPath = string.Empty;
                    IsBrowseEnabled = true;
                    Dranetia.Phoenix.Common.Dialogs.ErrorDialogViewModel viewModel =
         new Dranetia.Phoenix.Common.Dialogs.ErrorDialogViewModel(title: "File Not Found",
         message: "Selected folder doesn't contain SoftClient.exe",
         details: "Please select the folder where SoftClient is installed.",
         width: 300);
                    Dranetia.Phoenix.Common.Dialogs.ErrorDialog dialog = new Dranetia.Phoenix.Common.Dialogs.ErrorDialog(viewModel);
                    dialog.ShowDialog();
                }
            };
            fileDialog.ShowDialog();
            
            AppLogger.Trace("LinkViewModel::BrowseLocation - End");
        }

        /// <summary>
        /// Gets or sets the selected turbine station state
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
                RaisePropertyChanged("SelectedTurbineStationState");
            }
        }

        /// <summary>
        /// Gets a value indicating whether PTZ control is enabled
        /// </summary>
        public bool IsPtzEnabled
        {
            get
            {
                return _isPtzEnabled;
            }

            set
            {
                _isPtzEnabled = value;
                RaisePropertyChanged("IsPtzEnabled");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the form is connected to alphacom
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }

            set
            {
                // Connecting updates the manager's status text and looks for the soft client at
                // its default install path under Program Files (x86); a missing file enables
                // browsing, and a present one is assigned to SoftClientPath.
                _isConnected = value;
                if (_isConnected)
                {
                    ViewModelLocator.StentofonManagerVM.ConnectionStatusText = $"Connected to AlphaCom server {IpAddress} : {Port}";
                    // Check SoftClient Installed or not
                    if (!File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\STENTOFON\\SoftClient\\SoftClient.exe"))
                    {
                        // Browsing is enabled but SoftClientPath is not cleared, so a path chosen
                        // earlier is kept and still used below.
                        IsBrowseEnabled = true;
                    }
                    else
                    {
                        SoftClientPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\STENTOFON\\SoftClient\\SoftClient.exe";
                    }

                    // The number is read again here so a path kept from an earlier browse also
                    // yields a number. The Sip id is cut at the first '@': "1234@host" gives
                    // "1234"; a result of one character or less is ignored and SoftClientNumber
                    // keeps its previous value.
                    if (!string.IsNullOrEmpty(SoftClientPath))
                    {
                        string clientId = _reader.IniReadValue("Sip", "id");
                        clientId = clientId.Split('@')?.First();
                        if (clientId.Length > 1)
                        {
                            SoftClientNumber = clientId;
                        }
                    }
                }
                else
                {
                    // Disconnecting only changes the status text; the soft client path and number
                    // keep their values.
                    ViewModelLocator.StentofonManagerVM.ConnectionStatusText = "AlphaCom server connection unavailable";
                }

                RaisePropertyChanged("IsConnected");
            }
        }

        /// <summary>
        /// Gets or sets the AlphaComCameraTurbineListType
        /// "Public" - this is exposed thru the REST API
        /// or
        /// "Private" - this is only saved in the plugin
        /// </summary>
        public string AlphaComCameraTurbineListType { get; set; }

        /// <summary>
        /// Gets or sets ShowCameraLoading
        /// </summary>
        public bool ShowCameraLoading
        {
            get
            {
                return _showCameraLoading;
            }

            set 
            {
                _showCameraLoading = value;
                RaisePropertyChanged("ShowCameraLoading");
            }
        }

        /// <summary>
        /// Gets or sets the linked camera and turbine entries that are stored on the server as a data object
        /// </summary>
        public List<LinkedCameraTurbinelist> CameraTurbineDatatObjectList
        {
            get
            {
                return _cameraTurbineDatatObjectList;
            }

            set 
            {
                _cameraTurbineDatatObjectList = value;
            }
        }

        /// <summary>
        /// Gets or sets the ConnectedSystems
        /// </summary>
        public ObservableCollection<SystemInfo> ConnectedSystems
        {
            get 
            { 
                return _connectedSystems; 
            }

            set 
            {
                _connectedSystems = value; 
                RaisePropertyChanged("ConnectedSystems");
            }
        }

        /// <summary>
        /// Gets or sets NumberOfConnectedSystems
        /// </summary>
        public int NumberOfConnectedSystems { get; set; }

        /// <summary>
        /// Gets or sets SelectedSystem
        /// </summary>
        public SystemInfo SelectedSystem
        {
            get
            {
                return _selectedSystem;
            }

            set 
            { 
                // A null system is logged and returns early, with no change notification and
                // without touching the camera lists.
                _selectedSystem = value;
                if (_selectedSystem != null)
                {
                    AppLogger.Trace("SelectedSystem: " + _selectedSystem.BaseURI);
                }
                else
                {
                    AppLogger.Trace("SelectedSystem: null");
                    return;
                }
                
                // Loading runs on a background task that is not awaited, so the setter returns and
                // raises its notification before the camera lists are filled; exceptions inside
                // the task are not observed by this setter.
                SelectedSystemId = _selectedSystem.Id;
                var task = Task.Run(async () =>
                {
                    // Both lists are cleared on the UI thread before loading, so cameras from the
                    // previously selected system do not remain.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DataSourceList?.Clear();
                        DataSourceBindingList?.Clear();
                    });

                    var uri = new Uri(_selectedSystem.BaseURI);

                    string username = string.Empty;
                    string password = string.Empty;
                    // Without an auth token, a user name and password are passed to
                    // InitializeVxSDK; with a token both stay empty.
                    if (string.IsNullOrEmpty(_selectedSystem.AuthToken))
                    {
                        username = "admin";
                        password = "PASSWORD_PLACEHOLDER";
                    }

                    // InitializeVxSDK is awaited so CurrentSystem reflects the newly chosen system
                    // before its data sources are read.
                    await VxSdkCommunicator.VxInstance.InitializeVxSDK(uri.Host, uri.Port, _selectedSystem.AuthToken, username, password);
                    if (VxSdkCommunicator.CurrentSystem != null)
                    {
                        AppLogger.Trace("Getting DataSource");
                        List<DataSource> sourceList = VxSdkCommunicator.CurrentSystem.DataSources;
                        AppLogger.Trace("DataSource count: " + sourceList?.Count);
                        if (sourceList != null)
                        {
                            foreach (DataSource dataSource in sourceList)
                            {
                                // Only video data sources are kept; each is added to both
                                // DataSourceList and DataSourceBindingList on the UI thread, and
                                // DataSourceList is created if it is null.
                                if (dataSource.Type == DataSource.Types.Video)
                                {
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        AppLogger.Trace("Add dataSource: " + dataSource.Name);
                                        if (DataSourceList == null)
                                        {
                                            DataSourceList = new ObservableCollection<DataSource>();
                                        }

                                        DataSourceList.Add(dataSource);
                                        DataSourceBindingList.Add(new DataSourceModel { DataSource = dataSource });
                                    });
                                }
                            }

                            // These calls run only after the video sources have been added, and
                            // only when the system returned a non-null data source list.
                            var handler = new PluginState();
                            handler.GetAlphacomConfigurationDetails();
                            handler.GetLinkedCameraAndTurbineListFromServer();
                        }
                        else
                        {
                            AppLogger.Trace("Selecting system: System.DataSources is null");
                        }
                    }
                    else
                    {
                        AppLogger.Trace("Selecting system: System is null");
                    }
                });

                RaisePropertyChanged("SelectedSystem");
            }
        }

        /// <summary>
        /// Gets or sets SelectedSystemId
        /// </summary>
        public string SelectedSystemId { get; set; }

        /// <summary>
        /// Gets a value indicating whether MSA is enabled
        /// </summary>
        public bool IsMSAEnabled
        {
            get
            {
                return _isMSAEnabled;
            }

            set
            {
                _isMSAEnabled = value;
                RaisePropertyChanged("IsMSAEnabled");
            }
        }

        /// <summary>
        /// Gets a value indicating whether warning has to be displayed
        /// </summary>
        public bool ShouldShowWarning
        {
            get
            {
                return _shouldShowWarning;
            }

            set
            {
                _shouldShowWarning = value;
                RaisePropertyChanged("ShouldShowWarning");
            }
        }

        /// <summary>
        /// Gets the warning message
        /// </summary>
        public string WarningMessage
        {
            get
            {
                return _warningMessage;
            }

            set
            {
                _warningMessage = value;
                RaisePropertyChanged("WarningMessage");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the linked list editing (Add, Delete, Refresh) is enabled
        /// </summary>
        public bool IsEditingLinkedListEnabled
        {
            get
            {
                return _isEditingLinkedListEnabled;
            }

            set
            {
                _isEditingLinkedListEnabled = value;
                RaisePropertyChanged("IsEditingLinkedListEnabled");
            }
        }

        /// <summary>
        /// Gets or sets SoftClientNumber
        /// </summary>
        public string SoftClientNumber
        {
            get
            {
                return _softClientNumber;
            }

            set
            {
                // PC audio routing in the manager is enabled only when the number matches a
                // station with hardware type id 28708 and a soft client path is known; an empty
                // number, an unknown station or another hardware type disables it.
                _softClientNumber = value;
                if (!string.IsNullOrEmpty(_softClientNumber))
                {
                    if (AlphaComModel.Instance.StateStorage?.GetStationListMatchingDirnNo(_softClientNumber)?.FirstOrDefault()?.IPStHwTypeID == 28708u) // HW ID for SoftClient
                    {
                        // This reads _softClientPath, so the path must be stored before the number
                        // is set, as the SoftClientPath setter does.
                        if (string.IsNullOrEmpty(_softClientPath))
                        {
                            ViewModelLocator.StentofonManagerVM.RoutePCAudioEnabled = false;
                        }
                        else
                        {
                            ViewModelLocator.StentofonManagerVM.RoutePCAudioEnabled = true;
                        }
                    }
                    else
                    {
                        ViewModelLocator.StentofonManagerVM.RoutePCAudioEnabled = false;
                    }
                }
                else
                {
                    ViewModelLocator.StentofonManagerVM.RoutePCAudioEnabled = false;
                }

                RaisePropertyChanged("SoftClientNumber");
            }
        }

        /// <summary>
        /// Gets or sets PresetString
        /// </summary>
        public string PresetString
        {
            get
            {
                return _presetString;
            }

            set
            {
                _presetString = value;
                RaisePropertyChanged("PresetString");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether browsing for SoftClient is enabled
        /// </summary>
        public bool IsBrowseEnabled
        {
            get
            {
                return _isBrowseEnabled;
            }

            set
            {
                _isBrowseEnabled = value;
                RaisePropertyChanged("IsBrowseEnabled");
            }
        }

        /// <summary>
        /// Gets or sets SoftClientPath
        /// </summary>
        public string SoftClientPath
        {
            get
            {
                return _softClientPath;
            }

            set
            {
                // The field is written before SoftClientNumber is set because that setter checks
                // _softClientPath to decide PC audio routing. A non-empty path reads the Sip id
                // from the ini file and keeps the part before '@' when it is longer than one
                // character; an empty path clears the number.
                _softClientPath = value;
                if (!string.IsNullOrEmpty(_softClientPath))
                {
                    string clientId = _reader.IniReadValue("Sip", "id");
                    clientId = clientId.Split('@')?.First();
                    if (clientId.Length > 1)
                    {
                        SoftClientNumber = clientId;
                    }
                }
                else
                {
                    SoftClientNumber = string.Empty;
                }

                RaisePropertyChanged("SoftClientPath");
            }
        }

        private async void ShowAutoDismissingWarning(string message)
        {
            AppLogger.Trace("LinkViewModel::ShowAutoDismissingWarning - Start");
            // Shows a warning for five seconds; async void lets callers continue at once. Each
            // call dismisses after its own delay, so a second warning shown within five seconds of
            // the first is cleared when the first delay ends.
            WarningMessage = message;
            ShouldShowWarning = true;
            await Task.Delay(5000);
            DismissWarning();
            AppLogger.Trace("LinkViewModel::ShowAutoDismissingWarning - End");
        }

        private void DismissWarning()
        {
            AppLogger.Trace("LinkViewModel::DismissWarning - Start");
            ShouldShowWarning = false;
            WarningMessage = string.Empty;
            AppLogger.Trace("LinkViewModel::DismissWarning - End");
        }

        /// <summary>
        /// DownloadThumbnailImage
        /// </summary>
        /// <param name="senderObject">senderObject</param>
        /// <param name="e">EventArgs</param>
        public void DownloadThumbnailImage(object senderObject, EventArgs e)
        {
            // Called on each timer tick; nothing is downloaded until both a system and a camera
            // are selected.
            if (_selectedSystem == null || _selectedDataSource == null)
            {
                return;
            }

            AppLogger.Trace("LinkViewModel::DownloadThumbnailImage - Start");
            try
            {
                // An empty token makes SendRequest fall back to header credentials; a null or
                // malformed SnapshotUri makes the Uri constructor throw, which the catch below
                // handles.
                string token = _selectedSystem.AuthToken;
                Uri uri = new Uri(_selectedDataSource.SnapshotUri);

                // The timer thread waits on Result for the response; any status other than 200 OK
                // is logged and returns, leaving the current image as it is.
                HttpResponseMessage response = SendRequest(uri, token).Result;
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    AppLogger.Trace(string.Format("Unable to take snapshot, server returned {0}.", response.StatusCode));
                    return;
                }

                // The response is a byte array representing a jpeg.  This isn't very well documented, however the below code will convert the jpeg for display
                using (MemoryStream stream = new MemoryStream(response.Content.ReadAsByteArrayAsync().Result))
                {
                    BitmapImage image = new BitmapImage();
                    stream.Position = 0;
                    image.BeginInit();
                    image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    // OnLoad makes EndInit read the whole stream into the image, so the stream can
                    // be disposed afterwards without losing the pixels.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.UriSource = null;
                    image.StreamSource = stream;
                    image.EndInit();
                    // Freezing makes the image read-only, which lets the UI thread use it even
                    // though it was created on the timer thread.
                    image.Freeze();
                    // Property updates run on the UI thread; the image is first replaced by an
                    // empty one and then by the downloaded snapshot.
                    Application.Current.Dispatcher.Invoke(() => { CameraImageSource = new BitmapImage(); CameraImageSource = image; });
                    stream.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any exception, from a bad URI to a failed request or decode, blanks the image
                // and is logged; the timer keeps running, so the next tick tries again.
                Application.Current.Dispatcher.Invoke(() => { CameraImageSource = new BitmapImage(); });
                AppLogger.ErrorException(ex);
            }
            // Reached after a decoded image or a caught exception, but not after a non-OK status,
            // which returned earlier; the timer thread then sleeps 100 ms.
            System.Threading.Thread.Sleep(100);
            AppLogger.Trace("LinkViewModel::DownloadThumbnailImage - End");
        }

        /// <summary>
        /// Sends a GET request to the system. The given token is used when present,
        /// otherwise test username/password headers are sent.
        /// </summary>
        /// <param name="uri">representing the address of the item we want to talk to</param>
        /// <param name="token">representing access to the system</param>
        /// <returns>HttpResponseMessage</returns>
        public async Task<HttpResponseMessage> SendRequest(Uri uri, string token)
        {
            // Builds one GET request and returns the response after the client is disposed;
            // SendAsync buffers the body by default, so callers can still read the content
            // afterwards.
            HttpResponseMessage response = null;
            // Allow self-signed certificate, for this request only
            using (HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false, ServerCertificateCustomValidationCallback = (request, cert, chain, sslPolicyErrors) => true }))
            {
                HttpRequestMessage httpRequest = new HttpRequestMessage(HttpMethod.Get, uri);
                // A null or empty token sends user name and password headers, each ASCII-encoded
                // and then Base64-encoded; otherwise the token goes out as an auth_token cookie.
                // UseCookies is false so this manually built Cookie header is sent as written.
                if (string.IsNullOrEmpty(token))
                {
                    AppLogger.Trace("LinkViewModel::SendRequest using test username/password");
                    // Just for testing
                    httpRequest.Headers.Add("X-Serenity-User", EncodeToBase64("admin"));
                    httpRequest.Headers.Add("X-Serenity-Password", EncodeToBase64("PASSWORD_PLACEHOLDER"));
                }
                else
                {
                    AppLogger.Trace("LinkViewModel::SendRequest using token");
                    httpRequest.Headers.Add("Cookie", string.Format("{0}={1}", "auth_token", token));
                }

                // ServicePointManager.SecurityProtocol is process-wide. The first request switches
                // the whole process to TLS 1.0, 1.1 and 1.2 combined, and later requests find the
                // value already set and skip the assignment.
                if (ServicePointManager.SecurityProtocol != (SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12))
                {
                    ServicePointManager.SecurityProtocol = (SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12);
                }

                response = await client.SendAsync(httpRequest);
            }

            return response;
        }

        private static string EncodeToBase64(string toEncode)
        {
            // ASCII encoding maps any non-ASCII character to '?' before Base64 encoding; for
            // example "admin" becomes "YWRtaW4=".
            return Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(toEncode));
        }

        /// <summary>
        /// Connects to the AlphaCom server and saves the AlphaCom credentials on the server
        /// </summary>
        public void Connect()
        {
            AppLogger.Trace("LinkViewModel::Connect - Start");
            // Reconnects from scratch. Stations are cleared and events unsubscribed first so
            // nothing from an earlier session remains, and IsConnected is set false so the status
            // text reads as unavailable during the attempt.
            AlphaComModel.Instance.ClearStationInTheList();
            AlphaComModel.Instance.UnSubscribeAlphaComEvents();
            IsConnected = false;
            // A successful connection only saves the address and port to the server; this method
            // itself does not set IsConnected to true.
            if (AlphaComModel.Instance.Connect(IpAddress, Port))
            {
                AppLogger.Info("Connected to server & checking for communication.");
                SaveAlphacomCredentials();
            }
            else
            {
                IsConnected = false;
            }

            AppLogger.Trace("LinkViewModel::Connect - End");
        }

        private void ShowCameraSelectionLoading()
        {
            AppLogger.Trace("LinkViewModel::ShowCameraSelectionLoading - Start");
            // Only turns the loading indicator on; nothing in this class turns it off.
            ShowCameraLoading = true;
            AppLogger.Trace("LinkViewModel::ShowCameraSelectionLoading - End");
        }

        private void ControlPTZOperations(string direction)
        {
            AppLogger.Trace("LinkViewModel::ControlPTZOperations - Start");
            // Drives continuous movement of a PTZ camera by direction name. In the cases below,
            // the first speed is +5 for right and -5 for left, and the second is +5 for up and -5
            // for down, so "UpLeft" becomes (-5, 5, None). Zoom cases pass zero speeds, and
            // unknown names, including null, fall to default and do nothing.
            if (SelectedDataSource.IsPTZ)
            {
                PtzController controller = SelectedDataSource.PTZController;
                switch (direction)
                {
                    case "Up":
                        controller.ContinuousMove(0, 5, PtzController.ZoomDirections.None);
                        break;
                    case "UpRight":
                        controller.ContinuousMove(5, 5, PtzController.ZoomDirections.None);
                        break;
                    case "UpLeft":
                        controller.ContinuousMove(-5, 5, PtzController.ZoomDirections.None);
                        break;
                    case "Right":
                        controller.ContinuousMove(5, 0, PtzController.ZoomDirections.None);
                        break;
                    case "Left":
                        controller.ContinuousMove(-5, 0, PtzController.ZoomDirections.None);
                        break;
                    case "Down":
                        controller.ContinuousMove(0, -5, PtzController.ZoomDirections.None);
                        break;
                    case "DownRight":
                        controller.ContinuousMove(5, -5, PtzController.ZoomDirections.None);
                        break;
                    case "DownLeft":
                        controller.ContinuousMove(-5, -5, PtzController.ZoomDirections.None);
                        break;
                    case "ZoomIn":
                        controller.ContinuousMove(0, 0, PtzController.ZoomDirections.ZoomIn);
                        break;
                    case "ZoomOut":
                        controller.ContinuousMove(0, 0, PtzController.ZoomDirections.ZoomOut);
                        break;
                    case "Stop":
                        controller.Stop();
                        break;
                    default:
                        break;
                }
            }

            AppLogger.Trace("LinkViewModel::ControlPTZOperations - End");
        }

        private void CreatePresetAndLink()
        {
            AppLogger.Trace("LinkViewModel::CreatePresetAndLink - Start");
            IsEditingLinkedListEnabled = false;
            // Nothing happens unless the camera is PTZ with a controller and a turbine station
            // with a directory number is selected; editing controls are disabled meanwhile.
            if (SelectedDataSource.IsPTZ && SelectedDataSource.PTZController != null)
            {
                if (SelectedTurbineStationState?.DirectoryNumber != null)
                {
                    int index = -1;
                    try
                    {
                        // PresetString must be an integer: "3" gives index 3, while empty or
                        // non-numeric text throws FormatException, which is caught and logged with
                        // index still -1.
                        index = Convert.ToInt32(PresetString);
                        Results.Value result = Results.Value.None;
                        // Parallel.Invoke waits for AddPreset, so result is final when compared;
                        // it starts as None, so anything but Success is logged as an error.
                        Parallel.Invoke(() => result = SelectedDataSource.PTZController.AddPreset(index));
                        if (result == Results.Value.Success)
                        {
                            AppLogger.Info("Create preset - success at index : " + index.ToString());
                            // The presets are reloaded so the new one is in PtzPresets before it
                            // is selected by "PRESET" plus the index text, e.g. "PRESET3". If no
                            // preset by that name is found, the selection is cleared and
                            // AddLinkedCameraTurbineDetailsToList adds nothing while PtzPresets is
                            // non-empty.
                            PtzPresets = new ObservableCollection<Preset>(SelectedDataSource.PTZController.Presets);
                            SelectedPTZPresetName = "PRESET" + PresetString;
                            AddLinkedCameraTurbineDetailsToList();
                        }
                        else
                        {
                            AppLogger.Info("Create preset error " + result.ToString() + " at index : " + index.ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        AppLogger.Info("Create preset exception " + e.Message + "  at index : " + index.ToString());
                    }
                }
            }

            IsEditingLinkedListEnabled = true;
            AppLogger.Trace("LinkViewModel::CreatePresetAndLink - End");
        }

        private void ShowDeleteConfirmationDialog(LinkedCameraAndTurbine linkedCameraAndTurbineToBeDeleted)
        {
            AppLogger.Trace("LinkViewModel::ShowDeleteConfirmationDialog - Start");
            var viewModel = new ConfirmationDialogViewModel(title: "Delete Linked Entry",
                message: $"Do you really want to delete this entry?",
                buttons: new DialogButtonModel[] { new DialogButtonCancel(), new DialogButtonDefault() });
            ConfirmationDialog dialog = new ConfirmationDialog(viewModel);
            
            // ShowDialog returns a nullable bool; a null result is treated like confirmation, and
            // only false skips the delete.
            if (dialog.ShowDialog() ?? true)
            {
                DeleteLinkedDetailsFromList(linkedCameraAndTurbineToBeDeleted);
            }

            AppLogger.Trace("LinkViewModel::ShowDeleteConfirmationDialog - End");
        }

        private void DeleteLinkedDetailsFromList(LinkedCameraAndTurbine linkedCameraAndTurbineToBeDeleted)
        {
            AppLogger.Trace("LinkViewModel::DeleteSelectedLinkedCameraTurbineDetailsFromList - Start");
            // The UI list is matched by comparing station, camera and preset with ==. The record
            // list is matched by directory number, camera id and preset name, also accepting a
            // record whose preset name is empty.
            IsEditingLinkedListEnabled = false;
            if (LinkedCameraAndTurbineList.Where(x => x.TurbineStation == linkedCameraAndTurbineToBeDeleted.TurbineStation && x.Camera == linkedCameraAndTurbineToBeDeleted.Camera && x.PtzPreset == linkedCameraAndTurbineToBeDeleted.PtzPreset).Any())
            {
                // The UI entry is removed first, then the matching record. LinkedCameraList is
                // rebuilt from what remains, and the full record list is rewritten on the server.
                // Nothing is saved when the entry is not in the UI list.
                LinkedCameraAndTurbineList.Remove(linkedCameraAndTurbineToBeDeleted);
                if (CameraTurbineDatatObjectList.Where(x => x.TurbineStation == linkedCameraAndTurbineToBeDeleted.TurbineStation.DirectoryNumber.GetDirNo() && x.Camera == linkedCameraAndTurbineToBeDeleted.Camera?.Id && (x.PTZPreset == linkedCameraAndTurbineToBeDeleted.PtzPreset?.Name || (string.IsNullOrEmpty(x.PTZPreset)))).Any())
                {
                    var entryToBeDeleted = CameraTurbineDatatObjectList.Where(x => x.TurbineStation == linkedCameraAndTurbineToBeDeleted.TurbineStation.DirectoryNumber.GetDirNo() && x.Camera == linkedCameraAndTurbineToBeDeleted.Camera?.Id && (x.PTZPreset == linkedCameraAndTurbineToBeDeleted.PtzPreset?.Name || x.PTZPreset == string.Empty)).First();
                    var result = CameraTurbineDatatObjectList.Remove(CameraTurbineDatatObjectList.Where(x => x.TurbineStation == linkedCameraAndTurbineToBeDeleted.TurbineStation.DirectoryNumber.GetDirNo() && x.Camera == linkedCameraAndTurbineToBeDeleted.Camera?.Id && (x.PTZPreset == linkedCameraAndTurbineToBeDeleted.PtzPreset?.Name || x.PTZPreset == string.Empty)).First());
                    AppLogger.Info("Deleted entry from the list : " + result.ToString() + " " + entryToBeDeleted.TurbineStation + " " + entryToBeDeleted.Camera + " " + entryToBeDeleted.PTZPreset);
                }

                LinkedCameraList = LinkedCameraAndTurbineList.Select(x => x.Camera).ToList();
                SaveLinkedCameraTurbineListToServerAsDataObject();
            }

            IsEditingLinkedListEnabled = true;
            AppLogger.Trace("LinkViewModel::DeleteSelectedLinkedCameraTurbineDetailsFromList - End");
        }

        private void AddLinkedDetailsToList()
        {
            AppLogger.Trace("LinkViewModel::AddLinkedDetailsToList - Start");
            // Wraps the add so the add, delete and refresh controls stay disabled while it runs.
            IsEditingLinkedListEnabled = false;
            AddLinkedCameraTurbineDetailsToList();
            IsEditingLinkedListEnabled = true;
            AppLogger.Trace("LinkViewModel::AddLinkedDetailsToList - End");
        }

        private void SaveAlphacomCredentials()
        {
            AppLogger.Trace("LoginViewModel::SaveAlphacomCredentials - Start");
            try
            {
                // Address and port are read from ViewModelLocator.LinkVM rather than from this
                // object, so the values saved are those of the located instance.
                AppLogger.Info("IpAddress = " + ViewModelLocator.LinkVM.IpAddress + ": Port = " + ViewModelLocator.LinkVM.Port);
                AlphacomConfigurationDataObject.Instance.IpAddress = ViewModelLocator.LinkVM.IpAddress;
                AlphacomConfigurationDataObject.Instance.PortNumber = ViewModelLocator.LinkVM.Port;
                JavaScriptSerializer js = new JavaScriptSerializer();
                string metadata = js.Serialize(AlphacomConfigurationDataObject.Instance);
                // The data object is replaced by deleting it and adding it again with the new
                // JSON; exceptions are logged as fatal and not rethrown.
                VxSdkCommunicator.VxInstance.DeleteDataObject("StentofonAlphacomCredentials");
                VxSdkCommunicator.VxInstance.AddDataObject("StentofonAlphacomCredentials", false, metadata);
            }
            catch (Exception e)
            {
                AppLogger.Fatal(e.Message);
            }

            AppLogger.Trace("LoginViewModel::SaveAlphacomCredentials() - End");
        }

        /// <summary>
        /// AddLinkedCameraTurbineDetailsToList
        /// </summary>
        public void AddLinkedCameraTurbineDetailsToList()
        {
            AppLogger.Trace("AlphaComModel::AddLinkedCameraTurbineDetailsToList - Start");
            // A link needs a selected camera and a turbine station with a directory number, read
            // through ViewModelLocator.LinkVM. A preset is required only when the camera has a PTZ
            // controller and presets are loaded; otherwise the entry is stored with no preset.
            if (SelectedDataSource != null && ViewModelLocator.LinkVM.SelectedTurbineStationState.DirectoryNumber != null)
            {
                if (SelectedPTZPreset != null || SelectedDataSource.PTZController == null || PtzPresets.Count == 0)
                {
                    LinkedCameraAndTurbine linkedCameraAndTurbine = new LinkedCameraAndTurbine();
                    linkedCameraAndTurbine.Camera = SelectedDataSource;
                    linkedCameraAndTurbine.PtzPreset = SelectedPTZPreset;
                    linkedCameraAndTurbine.TurbineStation = SelectedTurbineStationState;

                    // Duplicates are detected by turbine station and camera only, ignoring the
                    // preset: linking station A to camera X with preset P2 after P1 shows the
                    // warning instead of adding a second entry.
                    if (!LinkedCameraAndTurbineList.Where(x => x.TurbineStation == linkedCameraAndTurbine.TurbineStation && x.Camera == linkedCameraAndTurbine.Camera).Any())
                    {
                        LinkedCameraAndTurbineList.Add(linkedCameraAndTurbine);
                        // LinkedCameraList keeps one entry per camera id here, so a camera linked
                        // to several stations is added once.
                        if (!LinkedCameraList.Any(x => x.Id == linkedCameraAndTurbine.Camera.Id))
                        {
                            LinkedCameraList.Add(linkedCameraAndTurbine.Camera);
                        }

                        // The record stores an empty string when there is no preset;
                        // DeleteLinkedDetailsFromList matches preset-less records by that empty
                        // name.
                        string ptzPreset = string.Empty;
                        if (linkedCameraAndTurbine.PtzPreset != null)
                        {
                            ptzPreset = linkedCameraAndTurbine.PtzPreset.Name;
                        }

                        AppLogger.Info("Added entry to linked list : " + linkedCameraAndTurbine.TurbineStation?.ToString() + " " + linkedCameraAndTurbine.Camera.Name + " " + ptzPreset);
                        // The record keeps only identifiers: camera id, preset name and the
                        // station's directory number, which SetCameraTurbineList later resolves
                        // back to objects.
                        CameraTurbineDatatObjectList.Add(new LinkedCameraTurbinelist
                        {
                            Camera = linkedCameraAndTurbine.Camera.Id,
                            PTZPreset = ptzPreset,
                            TurbineStation = linkedCameraAndTurbine.TurbineStation.DirectoryNumber?.GetDirNo()
                        });
                        AppLogger.Info("Entry added to global list.");
                    }
                    else
                    {
                        ShowAutoDismissingWarning("Entry already added to the list.");
                    }

                    // The save also runs when the entry was a duplicate, rewriting the unchanged
                    // record list.
                    SaveLinkedCameraTurbineListToServerAsDataObject(); // Save Camera Turbine List in Server as Data Object
                }
            }
        }

        /// <summary>
        /// SaveLinkedCameraTurbineListToServerAsDataObject
        /// </summary>
        public void SaveLinkedCameraTurbineListToServerAsDataObject()
        {
            AppLogger.Trace("AlphaComModel::SaveLinkedCameraTurbineListToServerAsDataObject - Start");
            try
            {
                // Puts the current record list into the LinkedCameraTurbineDataObject singleton,
                // serializes the singleton to JSON and replaces the server data object by deleting
                // and re-adding it. Errors are logged as fatal and swallowed, so callers get no
                // failure signal.
                LinkedCameraTurbineDataObject.Instance.CameraTurbinelist = CameraTurbineDatatObjectList;
                JavaScriptSerializer js = new JavaScriptSerializer();
                string metadata = js.Serialize(LinkedCameraTurbineDataObject.Instance);
                VxSdkCommunicator.VxInstance.DeleteDataObject("StentofonCameraTurbineList");
                bool result = VxSdkCommunicator.VxInstance.AddDataObject("StentofonCameraTurbineList", false, metadata);
                AppLogger.Info("Saving Global Data object : " + result.ToString());
                AppLogger.Trace("AlphaComModel::SaveLinkedCameraTurbineListToServerAsDataObject - End");
            }
            catch (Exception e)
            {
                AppLogger.Fatal("AlphaComModel::SaveLinkedCameraTurbineListToServerAsDataObject -" + e.Message);
                AppLogger.Trace("AlphaComModel::SaveLinkedCameraTurbineListToServerAsDataObject - End");
            }
        }

        /// <summary>
        /// RefreshLinkedCameraAndTurbineList
        /// </summary>
        public void RefreshLinkedCameraAndTurbineList()
        {
            AppLogger.Trace("AlphaComModel::RefreshLinkedCameraAndTurbineList - Start");
            IsEditingLinkedListEnabled = false;
            // The merge and rebuild run on the UI thread through the dispatcher because
            // SetCameraTurbineList replaces and fills the bound collection.
            Application.Current.Dispatcher.Invoke(() =>
            {
                List<LinkedCameraTurbinelist> previousList = new List<LinkedCameraTurbinelist>();
                // previousList keeps the old list object, which survives because the property is
                // pointed at a new list below rather than cleared.
                previousList = CameraTurbineDatatObjectList;
                AppLogger.Info("BEFORE REFRESH : " + previousList.Count.ToString());
                CameraTurbineDatatObjectList = new List<LinkedCameraTurbinelist>();

                string metadata = VxSdkCommunicator.VxInstance.GetDataObjects("StentofonCameraTurbineList");
                if (!string.IsNullOrEmpty(metadata))
                {
                    var js = new JavaScriptSerializer();
                    js.Deserialize<LinkedCameraTurbineMetadata>(Convert.ToString(metadata));
                    CameraTurbineDatatObjectList = LinkedCameraTurbineDataObject.Instance.CameraTurbinelist;
                    AppLogger.Info("FROM SERVER REFRESH : " + CameraTurbineDatatObjectList.Count.ToString());
                    // Local records whose station and camera pair is missing from the server list
                    // are appended, so links made locally are kept; for a pair on both sides the
                    // server record wins. Example: server has (101, camA) and local has (101,
                    // camA) and (102, camB); the result is the server entry plus (102, camB).
                    foreach (var obj in previousList)
                    {
                        if (!CameraTurbineDatatObjectList.Where(x => x.TurbineStation == obj.TurbineStation && x.Camera == obj.Camera).Any())
                        {
                            CameraTurbineDatatObjectList.Add(obj);
                            AppLogger.Info("Added public entry to the list : " + obj.TurbineStation + " " + obj.Camera + " " + obj.PTZPreset);
                        }
                    }
                }
                    // The UI list is rebuilt from whatever CameraTurbineDatatObjectList holds at
                    // this point.
                    SetCameraTurbineList(CameraTurbineDatatObjectList);
            });
            // The merged list is written back to the server after the dispatcher call has
            // returned.
            SaveLinkedCameraTurbineListToServerAsDataObject();
            IsEditingLinkedListEnabled = true;
            AppLogger.Trace("AlphaComModel::RefreshLinkedCameraAndTurbineList - End");
        }

        /// <summary>
        /// SetCameraTurbineList
        /// </summary>
        /// <param name="cameraTurbineDatatObjectList">cameraTurbineDatatObjectList</param>
        public void SetCameraTurbineList(List<LinkedCameraTurbinelist> cameraTurbineDatatObjectList)
        {
           AppLogger.Trace("AlphaComModel::SetCameraTurbineList - Start");
            try
            {
                // Starting from a new collection means entries are rebuilt rather than merged, and
                // the assignment raises a change notification for the binding.
                LinkedCameraAndTurbineList = new ObservableCollection<LinkedCameraAndTurbine>();
                foreach (var obj in cameraTurbineDatatObjectList)
                {
                    var linkedCameraAndTurbine = new LinkedCameraAndTurbine();
                    // The station is looked up by the record's directory number, taking the first
                    // match or null.
                    linkedCameraAndTurbine.TurbineStation = AlphaComModel.Instance.StateStorage.GetStationListMatchingDirnNo(obj.TurbineStation)?.FirstOrDefault();
                    // Cameras are resolved by id against DataSourceList; a record whose camera is
                    // not among the loaded video sources gets no camera. If DataSourceList is
                    // null, the exception is caught below and the rebuild stops part way.
                    if (DataSourceList.Where(x => x.Id == obj.Camera).Any())
                    {
                        linkedCameraAndTurbine.Camera = DataSourceList.Where(x => x.Id == obj.Camera).First();
                        // The preset is matched by name only when the camera has a PTZ controller;
                        // a record with an empty or unknown preset name gets none.
                        if (linkedCameraAndTurbine.Camera.PTZController != null && linkedCameraAndTurbine.Camera.PTZController.Presets.Where(x => x.Name == obj.PTZPreset).Any())
                        {
                            linkedCameraAndTurbine.PtzPreset = linkedCameraAndTurbine.Camera?.PTZController?.Presets?.Where(x => x.Name == obj.PTZPreset).First();
                        }
                    }

                    // Records without a resolvable station or camera are skipped: they stay in the
                    // record list but do not appear in the UI.
                    if (linkedCameraAndTurbine.TurbineStation?.DirectoryNumber != null && linkedCameraAndTurbine.Camera != null)
                    {
                        // Duplicates are dropped by station UniqueStationID, camera id and preset
                        // name, so two records for the same pair that differ only by preset both
                        // appear.
                        if (!LinkedCameraAndTurbineList.Where(x => x.TurbineStation.UniqueStationID == linkedCameraAndTurbine.TurbineStation.UniqueStationID && x.Camera.Id == linkedCameraAndTurbine.Camera.Id && x.PtzPreset?.Name == linkedCameraAndTurbine.PtzPreset?.Name).Any())
                        {
                            Application.Current.Dispatcher.Invoke(() => LinkedCameraAndTurbineList.Add(linkedCameraAndTurbine));
                            AppLogger.Info("Added new entry to the UI : " + linkedCameraAndTurbine.TurbineStation?.ToString() + " " + linkedCameraAndTurbine.Camera.Name + " " + linkedCameraAndTurbine.PtzPreset?.Name);
                        }
                    }
                }

                // Rebuilt from the shown entries without removing repeats, so a camera linked to
                // two stations appears twice here, unlike after
                // AddLinkedCameraTurbineDetailsToList.
                LinkedCameraList = LinkedCameraAndTurbineList.Select(x => x.Camera)?.ToList();
            }
            catch (Exception ex)
            {
                AppLogger.ErrorException(ex);
            }
            AppLogger.Trace("AlphaComModel::SetCameraTurbineList - End");
        }
    }
}
