/*
 * Shared shape of the plug-in's events, implemented by AlphaComEvents and VxEvents, so code can
 * treat either kind, with its camera and call-button flags, through one type.
 */
using System;
using System.Collections.Generic;
using VxSdkNet;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Events
{
    public interface IEvent
    {
        string Description { get; set; }
        string Source { get; set; }
        DateTime TimeStamp { get; set; }
        string Type { get; set; }
        bool ShowCameraIcon { get; set; }
        bool ShowCallButton { get; set; }
        Stentofon.AlphaCom.AlphaNet.Messages.StationState LinkedTurbineStation { get; set; }
        string CallSource { get; set; }
        string CallDestination { get; set; }
        List<DataSource> LinkedDataSource { get; set; }

    }
}
