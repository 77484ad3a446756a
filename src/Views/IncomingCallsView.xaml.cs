using System.Windows;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Views
{
    /// <summary>
    /// Lists the call requests waiting for the selected desk station, with Accept and Reject.
    /// </summary>
    public partial class IncomingCallsView : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IncomingCallsView"/> class.
        /// </summary>
        public IncomingCallsView()
        {
            InitializeComponent();
        }
    }
}
