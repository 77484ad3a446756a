// Stand-in for the host's plug-in SDK (Dranetia.Phoenix.PluginHostInterfaces). Own code, written
// from the plug-in's calls: what the host calls on a plug-in and the services it offers to one.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Dranetia.Phoenix.PluginHostInterfaces
{
    /// <summary>The host as a plug-in sees it: a provider of host services.</summary>
    public interface IHost : IServiceProvider
    {
        void RequestClose();
    }

    public static class ServiceProviderUtil
    {
        /// <summary>The host service of type T, or null when the host has none.</summary>
        public static T GetService<T>(this IServiceProvider provider) where T : class
        {
            return provider?.GetService(typeof(T)) as T;
        }
    }

    /// <summary>What every plug-in gives the host.</summary>
    public abstract class PluginBase
    {
        public abstract string Description { get; }
        public abstract bool IsOverlay { get; }
        public abstract string Name { get; }
        public abstract string PluginID { get; }
        public abstract string Version { get; }
        public abstract FrameworkElement CreateControl();
        public abstract string GetPluginKey();
        public abstract void Shutdown();
    }

    /// <summary>What the host calls on a plug-in.</summary>
    public interface IOCCPluginGeneral
    {
        bool RequiresCredentials { get; }
        string GetPluginState();
        void SetPluginState(string pluginState);
        void Login(string credentials);
        void Logout();
        void OnCameraOnScreen(string cameraId, bool onScreen);
        void OnThumbnailPreferenceNotification(bool show);
    }

    public interface IOCCPluginReserved
    {
        void ReservedSetDataSource(string dataSourceID, string number);
    }

    /// <summary>Host service: shows content and keeps credentials.</summary>
    public interface IOCCHostGeneral
    {
        void LaunchContent(LaunchContent content);
        void LaunchContentList(List<LaunchContent> contents);
        void RegisterForThumbnailPreference(bool send);
        void RegisterForOnScreenNotifications(bool send);
        void StoreCredentials(string credentials);
    }

    /// <summary>Host service: notifications about camera tiles.</summary>
    public interface IOCCHost1
    {
        void RegisterForOnScreenNotifications(bool send);
        void RegisterForThumbnailPreference(bool send);
    }

    /// <summary>Host service: the VideoXpert systems the host is logged in to.</summary>
    public interface IOCCHostSerenity
    {
        List<SystemInfo> GetConnectedSystems();
    }

    public interface IOCCHostRegisterForDragDrop
    {
        void RegisterForDragDrop(bool register);
    }

    public class SystemInfo
    {
        public string BaseURI { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string AuthToken { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>Content the host shows: a camera live, or played back from a time when PlaybackTime is set.</summary>
    public class LaunchContent
    {
        public string DataSourceId { get; set; }
        public DateTime? PlaybackTime { get; set; }

        public override string ToString()
        {
            return DataSourceId + (PlaybackTime.HasValue ? " playback from " + PlaybackTime.Value.ToString("u") : " live");
        }
    }
}
