// Stand-in for the host program (the VideoXpert client) that loads the plug-in. It does the
// host's part and no more: the host services the plug-in asks for, one connected system taken
// from App.config, a list of the video the plug-in launches, the plug-in state kept in
// HostPluginState.json, and "event <camera id> <text>" typed on the console raises a camera
// event in the VxSdkNet stand-in.
using Dranetia.Phoenix.PluginHostInterfaces;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.PluginAPI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace ExampleHost
{
    public class Host : IHost, IOCCHost1, IOCCHostSerenity, IOCCHostGeneral, IOCCHostRegisterForDragDrop
    {
        private static readonly string StateFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostPluginState.json");
        private readonly ObservableCollection<string> _launched = new ObservableCollection<string>();
        private Window _window;
        private bool _closeRequested;

        [STAThread]
        public static void Main()
        {
            var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            new Host().Run(app);
        }

        private void Run(Application app)
        {
            var plugin = new Plugin(this);
            if (File.Exists(StateFile))
            {
                plugin.SetPluginState(File.ReadAllText(StateFile));
            }

            var panel = new DockPanel();
            var launched = new ListBox { ItemsSource = _launched, Height = 90 };
            DockPanel.SetDock(launched, Dock.Bottom);
            panel.Children.Add(launched);
            panel.Children.Add(plugin.CreateControl());
            _window = new Window { Title = "Example host - " + plugin.Name, Width = 1100, Height = 700, Content = panel };
            _window.Closing += (s, e) =>
            {
                File.WriteAllText(StateFile, plugin.GetPluginState());
                if (!_closeRequested)
                {
                    _closeRequested = true;
                    plugin.Shutdown();
                }
            };
            new Thread(ReadConsole) { IsBackground = true }.Start();
            app.Run(_window);
        }

        private static void ReadConsole()
        {
            Console.WriteLine("Type: event <camera id> <text> to raise a camera event.");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] f = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 3 && f[0] == "event")
                {
                    VxSdkNet.VxSystem.RaiseCameraEvent(f[1], f[2]);
                }
            }
        }

        public object GetService(Type serviceType)
        {
            return serviceType.IsInstanceOfType(this) ? this : null;
        }

        public void RequestClose()
        {
            if (!_closeRequested)
            {
                _closeRequested = true;
                _window.Dispatcher.BeginInvoke(new Action(_window.Close));
            }
        }

        public List<SystemInfo> GetConnectedSystems()
        {
            return new List<SystemInfo>
            {
                new SystemInfo { Id = "example-system", Name = "Example VX system", BaseURI = ConfigurationManager.AppSettings["VxSystemUri"], AuthToken = ConfigurationManager.AppSettings["VxSystemToken"] }
            };
        }

        public void LaunchContent(LaunchContent content)
        {
            LaunchContentList(new List<LaunchContent> { content });
        }

        public void LaunchContentList(List<LaunchContent> contents)
        {
            _window.Dispatcher.BeginInvoke(new Action(() => contents.ForEach(x => _launched.Insert(0, DateTime.Now.ToLongTimeString() + " " + x))));
        }

        public void RegisterForOnScreenNotifications(bool send)
        {
        }

        public void RegisterForThumbnailPreference(bool send)
        {
        }

        public void StoreCredentials(string credentials)
        {
        }

        public void RegisterForDragDrop(bool register)
        {
        }
    }
}
