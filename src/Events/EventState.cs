/*
 * Flattened, string-only copy of an event, kept in PluginState's AlphaComVxEvents list. The linked
 * station and cameras are held as text rather than as AlphaCom or VxSdkNet objects.
 */
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Models;
using System.Collections.Generic;
using VxSdkNet;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Events
{
    public class EventState
    {
        public string Description { get; set; }
        public string Source { get; set; }
        public System.DateTime TimeStamp { get; set; }
        public string Type { get; set; }
        public bool ShowCameraIcon { get; set; }
        public bool ShowCallButton { get; set; }
        /// <summary>
        /// Holds the station as text, where IEvent holds a StationState object.
        /// </summary>
        public string LinkedTurbineStation { get; set; }
        public string CallSource { get; set; }
        public string CallDestination { get; set; }
        public List<string> LinkedDataSource { get; set; }
    }
}
