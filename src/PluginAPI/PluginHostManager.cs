/*
 * Wraps the host interface handed to the plug-in and gathers cameras from each connected video
 * system. The constructor keeps the host and asks it for an IOCCHostSerenity service; a null host
 * means stand-alone use. PopulateConsolidatedDataSourceList walks the systems that service reports
 * and initializes VxSdkCommunicator against each in turn. It collects each system's DataSources
 * under the system's Id, and LinkVM.Token ends up holding the last system's token.
 */
using Dranetia.Phoenix.PluginHostInterfaces;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.SdkApi;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Utilities;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.ViewModel;
using System.Collections.Generic;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.PluginAPI
{
    public class PluginHostManager
    {
        /// <summary>
        /// When running in Serenity you can use the IHost interface.
        /// </summary>
        private IHost _host;

        /// <summary>
        /// Interface used to communicate between VxHost and Plugin.   
        /// </summary>
        private IOCCHostSerenity _OCCHostSerenity;

        /// <summary>
        /// Null when the object was built with the parameterless constructor or given no host.
        /// </summary>
        public IHost Host
        {
            get { return _host; }
        }

        /// <summary>
        /// Stores the host and acquires the host service interfaces.
        /// </summary>
        public PluginHostManager(Dranetia.Phoenix.PluginHostInterfaces.IHost host)
        {
            AppLogger.Trace("PluginHostManager - Start");

            _host = host;
            if (_host != null)
            {
                //Get service interfaces
                _OCCHostSerenity = ServiceProviderUtil.GetService<IOCCHostSerenity>(_host);
                // This is only logged; construction continues either way.
                if (_OCCHostSerenity == null)
                {
                    AppLogger.Error("PluginHostManager: Unable to get required interfaces - IOCCHostSerenity");
                }
            }
            else
            {
                AppLogger.Info("PluginHostManager -> Host interface is null. We must be running as a stand alone application.");
            }
            AppLogger.Trace("PluginHostManager - End");
        }

        /// <summary>
        /// Leaves both host fields null.
        /// </summary>
        public PluginHostManager()
        {
        }

        public Dictionary<string, List<VxSdkNet.DataSource>> PopulateConsolidatedDataSourceList()
        {
            AppLogger.Trace("PluginHostManager::PopulateConsolidatedDataSourceList - Start");

            Dictionary<string, List<VxSdkNet.DataSource>> dictionaryCameraGroupsDataSources = new Dictionary<string, List<VxSdkNet.DataSource>>();
            // Needs the service obtained in the host constructor. A null list from it yields an
            // empty dictionary.
            var connectedSystemList = _OCCHostSerenity.GetConnectedSystems();
            if (connectedSystemList != null)
            {
                foreach (var connectedSystem in connectedSystemList)
                {
                    // Initialize and discover sdk
                    var uri = new System.Uri(connectedSystem.BaseURI);
                    // Runs before CurrentSystem is read below, so the data sources collected are
                    // those after this system's initialization. Only the host and port of BaseURI
                    // are passed, and any path is dropped.
                    VxSdkCommunicator.VxInstance.InitializeVxSDK(uri.Host, uri.Port, connectedSystem.AuthToken, "", "");
                    //record token
                    ViewModelLocator.LinkVM.Token = connectedSystem.AuthToken;
                    // On Success assgin the list to the local list object 
                    if (VxSdkCommunicator.CurrentSystem != null && VxSdkCommunicator.CurrentSystem.DataSources != null)
                    {
                        List<VxSdkNet.DataSource> innerDataSources = VxSdkCommunicator.CurrentSystem.DataSources;
                        // Keeps the first list for each system Id. A repeated Id is skipped rather
                        // than throwing on Add; for example, systems A, B, A give two entries.
                        if (innerDataSources != null && !dictionaryCameraGroupsDataSources.ContainsKey(connectedSystem.Id))
                        {
                            dictionaryCameraGroupsDataSources.Add(connectedSystem.Id, innerDataSources);
                        }
                    }
                }
            }

            AppLogger.Trace("PluginHostManager::PopulateConsolidatedDataSourceList - End");

            return dictionaryCameraGroupsDataSources;
        }
    }
}
