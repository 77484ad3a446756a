// Stand-in for the VideoXpert SDK (VxSdkNet): the types the plug-in uses. Own code, written from
// the plug-in's calls; the cameras behind them belong to the in-process system of VxSystem.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VxSdkNet
{
    public static class Results
    {
        public enum Value
        {
            None,
            Success,
            Unauthorized,
            NotFound,
            InvalidArgument
        }
    }

    public class Preset
    {
        public string Name { get; set; }
    }

    public class NewBookmark
    {
        public string DataSourceId { get; set; }
        public DateTime Time { get; set; }
        public string Description { get; set; }
    }

    /// <summary>A camera of the system.</summary>
    public class DataSource
    {
        public enum Types
        {
            Video,
            Audio
        }

        public enum States
        {
            Online,
            Recording,
            Offline
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public Types Type { get; set; }
        public States State { get; set; }
        public bool IsRecording { get; set; }
        public string SnapshotUri { get; set; }
        public PtzController PTZController { get; set; }

        public bool IsPTZ
        {
            get { return PTZController != null; }
        }

        public bool HasLiveStream
        {
            get { return State != States.Offline; }
        }
    }

    /// <summary>Moves a PTZ camera: presets, continuous moves and stop.</summary>
    public class PtzController
    {
        public enum ZoomDirections
        {
            None,
            ZoomIn,
            ZoomOut
        }

        public List<Preset> Presets { get; } = new List<Preset>();

        /// <summary>The preset the camera last moved to, or null.</summary>
        public Preset CurrentPreset { get; private set; }

        public int PanSpeed { get; private set; }
        public int TiltSpeed { get; private set; }
        public ZoomDirections Zoom { get; private set; }

        public Results.Value TriggerPreset(Preset preset)
        {
            CurrentPreset = Presets.FirstOrDefault(x => x.Name == preset?.Name);
            Stop();
            return CurrentPreset == null ? Results.Value.NotFound : Results.Value.Success;
        }

        public Results.Value ContinuousMove(int pan, int tilt, ZoomDirections zoom)
        {
            PanSpeed = pan;
            TiltSpeed = tilt;
            Zoom = zoom;
            CurrentPreset = null;
            return Results.Value.Success;
        }

        public Results.Value Stop()
        {
            PanSpeed = TiltSpeed = 0;
            Zoom = ZoomDirections.None;
            return Results.Value.Success;
        }

        /// <summary>Stores the camera's position as preset "PRESET" + index.</summary>
        public Results.Value AddPreset(int index)
        {
            if (index < 1)
            {
                return Results.Value.InvalidArgument;
            }
            string name = "PRESET" + index;
            CurrentPreset = Presets.FirstOrDefault(x => x.Name == name);
            if (CurrentPreset == null)
            {
                CurrentPreset = new Preset { Name = name };
                Presets.Add(CurrentPreset);
            }
            return Results.Value.Success;
        }
    }
}
