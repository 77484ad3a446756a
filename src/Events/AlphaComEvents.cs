/*
 * Carries one intercom-side event as a property bag implementing IEvent. Unlike EventState, it
 * keeps the linked station as a live StationState object and the linked cameras as VxSdkNet
 * DataSource objects.
 */
using System.Collections.Generic;
using VxSdkNet;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Events
{
    public class AlphaComEvents : IEvent
    {
        public string Description { get; set; }
        public string Source { get; set; }
        public System.DateTime TimeStamp { get; set; }
        public string Type { get; set; }
        public Stentofon.AlphaCom.AlphaNet.Messages.StationState LinkedTurbineStation { get; set; }
        public string CallSource { get; set; }
        public string CallDestination { get; set; }
        public List<DataSource> LinkedDataSource { get; set; }
        public bool ShowCameraIcon { get; set; }
        public bool ShowCallButton { get; set; }        
    }
}
