// Stand-in for a VideoXpert system, run in-process. Own code: its cameras come from cameras.txt
// beside this assembly, its data objects are files in DataObjectFolder (so they survive a
// restart), bookmarks are kept for its cameras, and camera events reach its subscribers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VxSdkNet
{
    /// <summary>An event the system reports for one of its cameras.</summary>
    public class SystemEvent
    {
        public string DataSourceId { get; set; }
        public string Situation { get; set; }
        public DateTime Time { get; set; }
    }

    /// <summary>A VideoXpert system at a host and port.</summary>
    public class VxSystem
    {
        private static readonly string Folder = Path.GetDirectoryName(new Uri(typeof(VxSystem).Assembly.CodeBase).LocalPath);
        private static readonly List<VxSystem> LoggedIn = new List<VxSystem>();

        public VxSystem(string host, int port)
        {
            Host = host;
            Port = port;
        }

        /// <summary>Setting: the folder that keeps the data objects, one file a type.</summary>
        public static string DataObjectFolder { get; set; } = Path.Combine(Folder, "DataObjects");

        /// <summary>Setting: the file that lists the cameras.</summary>
        public static string CamerasFile { get; set; } = Path.Combine(Folder, "cameras.txt");

        public event Action<SystemEvent> SystemEventReceived;

        public string Host { get; private set; }
        public int Port { get; private set; }

        /// <summary>The cameras; null until logged in.</summary>
        public List<DataSource> DataSources { get; private set; }

        public List<NewBookmark> Bookmarks { get; } = new List<NewBookmark>();

        public Results.Value Login(string token)
        {
            return string.IsNullOrEmpty(token) ? Results.Value.Unauthorized : Open();
        }

        public Results.Value Login(string user, string password)
        {
            return string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password) ? Results.Value.Unauthorized : Open();
        }

        /// <summary>The data of the data object of a type, or null when there is none.</summary>
        public string GetDataObject(string type)
        {
            string file = DataObjectFile(type);
            return File.Exists(file) ? File.ReadAllLines(file).Skip(1).FirstOrDefault() : null;
        }

        public Results.Value AddDataObject(string type, bool isPublic, string data)
        {
            if (DataSources == null)
            {
                return Results.Value.Unauthorized;
            }
            Directory.CreateDirectory(DataObjectFolder);
            File.WriteAllLines(DataObjectFile(type), new[] { isPublic ? "public" : "private", data });
            return Results.Value.Success;
        }

        public Results.Value DeleteDataObject(string type)
        {
            string file = DataObjectFile(type);
            if (DataSources == null || !File.Exists(file))
            {
                return DataSources == null ? Results.Value.Unauthorized : Results.Value.NotFound;
            }
            File.Delete(file);
            return Results.Value.Success;
        }

        /// <summary>Records a bookmark on one of the system's cameras; refused for any other.</summary>
        public Results.Value CreateBookmark(NewBookmark bookmark)
        {
            if (DataSources == null || !DataSources.Any(x => x.Id == bookmark?.DataSourceId))
            {
                return Results.Value.NotFound;
            }
            Bookmarks.Add(bookmark);
            return Results.Value.Success;
        }

        /// <summary>Reports an event of a camera to every logged-in system that has it.</summary>
        public static void RaiseCameraEvent(string dataSourceId, string situation)
        {
            var systemEvent = new SystemEvent { DataSourceId = dataSourceId, Situation = situation, Time = DateTime.UtcNow };
            lock (LoggedIn)
            {
                foreach (var system in LoggedIn.Where(s => s.DataSources.Any(x => x.Id == dataSourceId)))
                {
                    system.SystemEventReceived?.Invoke(systemEvent);
                }
            }
        }

        private Results.Value Open()
        {
            DataSources = File.ReadAllLines(CamerasFile).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).Select(ReadCamera).ToList();
            lock (LoggedIn)
            {
                LoggedIn.Add(this);
            }
            return Results.Value.Success;
        }

        private DataSource ReadCamera(string line)
        {
            string[] f = line.Split(';');
            var camera = new DataSource
            {
                Id = f[0],
                Name = f[1],
                Type = DataSource.Types.Video,
                State = (DataSource.States)Enum.Parse(typeof(DataSource.States), f[3]),
                IsRecording = f[4] == "1",
                SnapshotUri = "https://" + Host + ":" + Port + f[6]
            };
            if (f[2] == "1")
            {
                camera.PTZController = new PtzController();
                camera.PTZController.Presets.AddRange(f[5].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => new Preset { Name = x }));
            }
            return camera;
        }

        private static string DataObjectFile(string type)
        {
            return Path.Combine(DataObjectFolder, type + ".txt");
        }
    }
}
