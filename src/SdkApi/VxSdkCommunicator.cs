using Dranetia.Phoenix.PluginHostInterfaces;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Events;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.PluginAPI;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Utilities;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.ViewModel;
using Stentofon.AlphaCom.AlphaNet.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using VxSdkNet;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.SdkApi
{
    /// <summary>
    /// Talks to the VideoXpert system the host is connected to: login, cameras, data objects and
    /// bookmarks. Video is shown by the host, so streams are handed to it as launch content.
    /// </summary>
    public class VxSdkCommunicator
    {
        private static VxSdkCommunicator _vxInstance;

        /// <summary>
        /// Gets the one instance, created on first read.
        /// </summary>
        public static VxSdkCommunicator VxInstance
        {
            get
            {
                if (_vxInstance == null)
                {
                    _vxInstance = new VxSdkCommunicator();
                }

                return _vxInstance;
            }
        }

        /// <summary>
        /// Gets the logged-in system, or null when the last login failed.
        /// </summary>
        public static VxSystem CurrentSystem { get; private set; }

        /// <summary>
        /// Logs in to the system with the token, or with the user and password when the token is
        /// empty, and subscribes to its camera events. The login is done when this returns.
        /// </summary>
        /// <param name="host">The system's host.</param>
        /// <param name="port">The system's port.</param>
        /// <param name="token">The host's authentication token.</param>
        /// <param name="user">The user name.</param>
        /// <param name="password">The password.</param>
        /// <returns>A completed task.</returns>
        public Task InitializeVxSDK(string host, int port, string token, string user, string password)
        {
            AppLogger.Trace("VxSdkCommunicator::InitializeVxSDK - Start");
            if (CurrentSystem != null)
            {
                CurrentSystem.SystemEventReceived -= HandleSystemEvent;
            }

            var system = new VxSystem(host, port);
            Results.Value result = string.IsNullOrEmpty(token) ? system.Login(user, password) : system.Login(token);
            if (result == Results.Value.Success)
            {
                system.SystemEventReceived += HandleSystemEvent;
                CurrentSystem = system;
                AppLogger.Info("Logged in to VideoXpert system " + host + ":" + port);
            }
            else
            {
                CurrentSystem = null;
                AppLogger.Error("Login to VideoXpert system " + host + ":" + port + " failed: " + result);
            }

            AppLogger.Trace("VxSdkCommunicator::InitializeVxSDK - End");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the data of the data object of a type.
        /// </summary>
        /// <param name="type">The data object type.</param>
        /// <returns>The data, or an empty string when there is none.</returns>
        public string GetDataObjects(string type)
        {
            AppLogger.Trace("VxSdkCommunicator::GetDataObjects - Start");
            string data = CurrentSystem?.GetDataObject(type) ?? string.Empty;
            AppLogger.Trace("VxSdkCommunicator::GetDataObjects - End");
            return data;
        }

        /// <summary>
        /// Stores a data object on the system.
        /// </summary>
        /// <param name="type">The data object type.</param>
        /// <param name="isPublic">Whether it is exposed through the system's API.</param>
        /// <param name="data">The data.</param>
        /// <returns><c>true</c> when the system stored it.</returns>
        public bool AddDataObject(string type, bool isPublic, string data)
        {
            AppLogger.Trace("VxSdkCommunicator::AddDataObject - Start");
            Results.Value result = CurrentSystem?.AddDataObject(type, isPublic, data) ?? Results.Value.None;
            AppLogger.Info("VxSdkCommunicator::AddDataObject " + type + " : " + result);
            AppLogger.Trace("VxSdkCommunicator::AddDataObject - End");
            return result == Results.Value.Success;
        }

        /// <summary>
        /// Deletes the data object of a type.
        /// </summary>
        /// <param name="type">The data object type.</param>
        public void DeleteDataObject(string type)
        {
            AppLogger.Trace("VxSdkCommunicator::DeleteDataObject - Start");
            Results.Value result = CurrentSystem?.DeleteDataObject(type) ?? Results.Value.None;
            AppLogger.Info("VxSdkCommunicator::DeleteDataObject " + type + " : " + result);
            AppLogger.Trace("VxSdkCommunicator::DeleteDataObject - End");
        }

        /// <summary>
        /// Adds a bookmark on a camera.
        /// </summary>
        /// <param name="bookmark">The bookmark.</param>
        /// <returns><c>true</c> when the system took it.</returns>
        public bool AddBookmark(NewBookmark bookmark)
        {
            AppLogger.Trace("VxSdkCommunicator::AddBookmark - Start");
            bool added = CurrentSystem?.CreateBookmark(bookmark) == Results.Value.Success;
            AppLogger.Trace("VxSdkCommunicator::AddBookmark - End");
            return added;
        }

        /// <summary>
        /// Asks the host to show the cameras live.
        /// </summary>
        /// <param name="dataSourceIds">The camera ids.</param>
        /// <returns>A completed task.</returns>
        public Task StartLiveStream(List<string> dataSourceIds)
        {
            Launch(dataSourceIds, null);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Asks the host to play the cameras back from a time.
        /// </summary>
        /// <param name="dataSourceIds">The camera ids.</param>
        /// <param name="time">The time in UTC.</param>
        public void StartPlaybackStream(List<string> dataSourceIds, DateTime time)
        {
            Launch(dataSourceIds, time);
        }

        private void Launch(List<string> dataSourceIds, DateTime? time)
        {
            AppLogger.Trace("VxSdkCommunicator::Launch - Start");
            Plugin.IOCCHostGeneralInstance?.LaunchContentList(dataSourceIds.Select(x => new LaunchContent { DataSourceId = x, PlaybackTime = time }).ToList());
            AppLogger.Trace("VxSdkCommunicator::Launch - End");
        }

        /// <summary>
        /// Logs an event of a camera that is linked to a station at the top of the event list, in
        /// the view and in the plug-in state.
        /// </summary>
        private void HandleSystemEvent(SystemEvent systemEvent)
        {
            AppLogger.Trace("VxSdkCommunicator::HandleSystemEvent - Start");
            try
            {
                StationState station = AlphaComModel.Instance.GetLinkedTurbineStation(systemEvent.DataSourceId, out bool hasLinkedMultipleTurbines);
                DataSource camera = ViewModelLocator.LinkVM.DataSourceList?.FirstOrDefault(x => x.Id == systemEvent.DataSourceId);
                if (station != null && camera != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ViewModelLocator.StentofonManagerVM.HasLinkedMultipleTurbines = hasLinkedMultipleTurbines;
                        ViewModelLocator.StentofonManagerVM.AlphaComVxEvents.Insert(0, new VxEvents() { Description = systemEvent.Situation, Source = camera.Name, TimeStamp = systemEvent.Time.ToLocalTime(), DataSourceId = camera.Id, Type = "VxEvent", LinkedTurbineStation = station, LinkedDataSource = new List<DataSource> { camera }, ShowCallButton = true, ShowCameraIcon = camera.IsRecording });
                        Plugin.AlphaComVxEvents.Insert(0, new EventState() { Description = systemEvent.Situation, Source = camera.Name, TimeStamp = systemEvent.Time, Type = "VxEvent", LinkedTurbineStation = station.DirectoryNumber?.GetDirNo(), LinkedDataSource = new List<string> { camera.Id }, CallSource = string.Empty, CallDestination = string.Empty, ShowCallButton = true, ShowCameraIcon = camera.IsRecording });
                    });
                }
            }
            catch (Exception ex)
            {
                AppLogger.ErrorException(ex);
            }

            AppLogger.Trace("VxSdkCommunicator::HandleSystemEvent - End");
        }
    }
}
