/*
 * Holds the plug-in's saved UI state and loads its stored settings. The JsonInclude-tagged
 * properties carry the event list, call requests and the station, camera and preset selections.
 * The two Get methods each fetch a named data object through VxSdkCommunicator and deserialize it
 * into a metadata facade that writes a shared singleton. They then copy the values to view models
 * on the UI dispatcher. StartClearEventListTimer clears the main view model's event list once an
 * hour.
 */
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Events;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Models;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.SdkApi;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Utilities;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.ViewModel;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Windows;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.PluginAPI
{
    public class PluginState
    {
        [JsonInclude("AlphaComVxEvents")]
        public List<EventState> AlphaComVxEvents { get; set; }

        [JsonInclude("CallRequests")]
        public List<CallRequestModel> CallRequests { get; set; }

        [JsonInclude("DialerSeletedDesktopStation")]
        public string DialerSeletedDesktopStation { get; set; }

        [JsonInclude("DialerSeletedTurbineStation")]
        public string DialerSeletedTurbineStation { get; set; }

        [JsonInclude("LinkSeletedDesktopStation")]
        public string LinkSeletedDesktopStation { get; set; }

        [JsonInclude("LinkSeletedTurbineStation")]
        public string LinkSeletedTurbineStation { get; set; }

        [JsonInclude("LinkSeletedDataSource")]
        public string LinkSeletedDataSource { get; set; }

        [JsonInclude("LinkSeletedPtzPreset")]
        public string LinkSeletedPtzPreset { get; set; }

        [JsonInclude("LastCalledTurbineStationState")]
        public string LastCalledTurbineStationState { get; set; }

        /// <summary>
        /// Starts both lists empty rather than null, so a fresh state can be added to directly.
        /// </summary>
        public PluginState()
        {
            AlphaComVxEvents = new List<EventState>();
            CallRequests = new List<CallRequestModel>();
        }
        public void GetAlphacomConfigurationDetails()
        {
            AppLogger.Trace("PluginHostManager::GetAlphacomConfigurationDetails - Start");             
            try
            {
                // A null or empty result is treated as having no saved credentials.
                var data = VxSdkCommunicator.VxInstance.GetDataObjects("StentofonAlphacomCredentials");

                if (!string.IsNullOrEmpty(data))
                {
                    AppLogger.Info("PluginHostManager::GetAlphacomConfigurationDetails - Have saved AlphaCom credentials");
                    // Deserializing works through the facade's setters, which write IpAddress and
                    // PortNumber into AlphacomConfigurationDataObject.Instance; the following
                    // lines read them from there.
                    var settings = new JavaScriptSerializer().Deserialize<AlphacomConfigurationMetadata>(System.Convert.ToString(data));
                    AppLogger.Info("IpAddress = " + AlphacomConfigurationDataObject.Instance.IpAddress + ": Port = " + AlphacomConfigurationDataObject.Instance.PortNumber.ToString());
                    // View-model properties are set on the UI thread through Invoke, which blocks
                    // until done. Saved settings also hide the login view.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ViewModelLocator.LinkVM.IpAddress = AlphacomConfigurationDataObject.Instance.IpAddress;
                        ViewModelLocator.LinkVM.Port = AlphacomConfigurationDataObject.Instance.PortNumber;
                        ViewModelLocator.StentofonManagerVM.ShowLogin = false;
                    });
                }
                else
                {
                    AppLogger.Info("PluginHostManager::GetAlphacomConfigurationDetails - Doesn't have saved AlphaCom credentials");

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Login is shown only if LinkVM has no address yet; an existing address
                        // leaves ShowLogin as it was.
                        if (string.IsNullOrEmpty(ViewModelLocator.LinkVM.IpAddress))
                        {
                            ViewModelLocator.StentofonManagerVM.ShowLogin = true;
                        }
                    });
                }
                // Establish Alphacom Connection.
                ViewModelLocator.StentofonManagerVM.EstablishAlphacomConnection();
            }
            catch (System.Exception ex)
            {
                 // Catches failures from fetching, parsing and the connection attempt, which runs
                 // whether or not settings were found. Only the message is logged, and nothing is
                 // rethrown.
                 AppLogger.Fatal(ex.Message);
            }
            AppLogger.Trace("PluginHostManager::GetAlphacomConfigurationDetails - End");            
        }

        public void GetLinkedCameraAndTurbineListFromServer()
        {
            AppLogger.Trace("PluginHostManager::GetLinkedCameraAndTurbineListFromServer - Start");

            try
            {
                var data = VxSdkCommunicator.VxInstance.GetDataObjects("StentofonCameraTurbineList");

                // With no saved list, LinkVM keeps whatever list it already has.
                if (!string.IsNullOrEmpty(data))
                {
                    // The LinkedCameraTurbineMetadata setter stores the list into
                    // LinkedCameraTurbineDataObject.Instance, which the dispatcher block then
                    // hands to LinkVM.
                    var settings = new JavaScriptSerializer().Deserialize<LinkedCameraTurbineMetadata>(System.Convert.ToString(data));

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ViewModelLocator.LinkVM.CameraTurbineDatatObjectList = LinkedCameraTurbineDataObject.Instance.CameraTurbinelist;
                    });
                }
                // The End trace is inside the try, so it is skipped when an exception is logged.
                AppLogger.Trace("PluginHostManager::GetLinkedCameraAndTurbineListFromServer - End");
            }
            catch (System.Exception ex)
            {
                AppLogger.Fatal("PluginHostManager::GetLinkedCameraAndTurbineListFromServer - Error-" + ex.Message);
            }
        }

        // Timer will periodically reset the event list
        public void StartClearEventListTimer()
        {
            // Each call creates a separate timer, so calling this twice clears the list twice per
            // hour.
            System.Timers.Timer timer = new System.Timers.Timer();
            // Hook up the Elapsed event for the timer.
            timer.Elapsed += OnTimedEvent;

            // Set the Interval to 60 minutes
            timer.Interval = 3600 * 1000;

            // Have the timer fire repeated events.
            timer.Enabled = true;
        }

        // Specify what you want to happen when the Elapsed event is
        // raised.
        private void OnTimedEvent(object sender, System.Timers.ElapsedEventArgs e)
        {           
            // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread,
            // because no SynchronizingObject is set.
            ViewModelLocator.StentofonManagerVM.ResetEventList();
        }
    }
}
