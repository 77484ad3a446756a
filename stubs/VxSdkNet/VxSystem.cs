// Stand-in for a VideoXpert system, run in-process. Own code: its cameras come from cameras.txt
// beside this assembly, its data objects are files in DataObjectFolder (so they survive a
// restart), bookmarks are kept for its cameras, camera events reach its subscribers, and the
// cameras' snapshots are served over HTTP on localhost.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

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
        private static TcpListener _snapshots;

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
                SnapshotUri = "http://localhost:" + SnapshotPort() + f[6]
            };
            if (f[2] == "1")
            {
                camera.PTZController = new PtzController();
                camera.PTZController.Presets.AddRange(f[5].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => new Preset { Name = x }));
            }
            return camera;
        }

        /// <summary>The port of the snapshot server, started on first use.</summary>
        private static int SnapshotPort()
        {
            lock (LoggedIn)
            {
                if (_snapshots == null)
                {
                    _snapshots = new TcpListener(IPAddress.Loopback, 0);
                    _snapshots.Start();
                    new Thread(ServeSnapshots) { IsBackground = true }.Start();
                }
                return ((IPEndPoint)_snapshots.LocalEndpoint).Port;
            }
        }

        /// <summary>Answers "GET /snapshots/&lt;camera id&gt;" from a client that sends a token or a user with a picture of that camera.</summary>
        private static void ServeSnapshots()
        {
            while (true)
            {
                using (TcpClient client = _snapshots.AcceptTcpClient())
                {
                    try
                    {
                        var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                        string request = reader.ReadLine() ?? string.Empty;
                        bool authorized = false;
                        string header;
                        while (!string.IsNullOrEmpty(header = reader.ReadLine()))
                        {
                            authorized |= header.StartsWith("Cookie: auth_token=") || header.StartsWith("X-Serenity-User:");
                        }
                        string id = request.Split(' ').Skip(1).FirstOrDefault()?.Split('/').Last();
                        DataSource camera;
                        lock (LoggedIn)
                        {
                            camera = LoggedIn.SelectMany(x => x.DataSources).FirstOrDefault(x => x.Id == id && x.State != DataSource.States.Offline);
                        }
                        byte[] body = authorized && camera != null ? Picture(camera) : new byte[0];
                        string status = !authorized ? "401 Unauthorized" : camera == null ? "404 Not Found" : "200 OK";
                        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: image/bmp\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                        client.GetStream().Write(head, 0, head.Length);
                        client.GetStream().Write(body, 0, body.Length);
                    }
                    catch (IOException)
                    {
                        // The client went away.
                    }
                }
            }
        }

        /// <summary>A 160 x 90 bitmap in a colour of the camera's own, brighter while it records, with a mark off centre the way its PTZ head moves.</summary>
        private static byte[] Picture(DataSource camera)
        {
            const int width = 160, height = 90, row = width * 3;
            int hash = camera.Id.GetHashCode();
            int markX = 80 + 7 * (camera.PTZController?.PanSpeed ?? 0), markY = 45 + 7 * (camera.PTZController?.TiltSpeed ?? 0);
            var bitmap = new MemoryStream();
            var writer = new BinaryWriter(bitmap);
            writer.Write(new byte[] { (byte)'B', (byte)'M' });
            writer.Write(54 + row * height);
            writer.Write(0);
            writer.Write(54);
            writer.Write(40);
            writer.Write(width);
            writer.Write(height);
            writer.Write((short)1);
            writer.Write((short)24);
            writer.Write(new byte[24]);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    bool mark = Math.Abs(x - markX) < 4 && Math.Abs(y - markY) < 4;
                    int shade = camera.IsRecording ? 255 : 160;
                    writer.Write(mark ? new byte[] { 0, 0, 255 } : new[] { (byte)((hash & 0xFF) * shade / 255), (byte)(((hash >> 8) & 0xFF) * shade / 255), (byte)(((hash >> 16) & 0xFF) * shade / 255) });
                }
            }
            return bitmap.ToArray();
        }

        private static string DataObjectFile(string type)
        {
            return Path.Combine(DataObjectFolder, type + ".txt");
        }
    }
}
