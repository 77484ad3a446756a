using Dranetia.VideoXpertStentofonIntegration.StentofonManager.ViewModel;
using System.ComponentModel;
using System.Windows;
using VxSdkNet;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Views
{
    /// <summary>
    /// AlphaCom connection, camera-station links, PTZ control and the SoftClient location.
    /// </summary>
    public partial class ConfigureWindow : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigureWindow"/> class.
        /// </summary>
        public ConfigureWindow()
        {
            InitializeComponent();
            // A reopened window shows the camera already selected, so no setter resumes the snapshots.
            if (ViewModelLocator.LinkVM.SelectedDataSource?.State == DataSource.States.Online)
            {
                ViewModelLocator.LinkVM.PauseThumbnailThread = false;
            }
        }

        /// <summary>
        /// Stops the snapshot timer while the window is closed.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            ViewModelLocator.LinkVM.PauseThumbnailThread = true;
            base.OnClosing(e);
        }
    }
}
