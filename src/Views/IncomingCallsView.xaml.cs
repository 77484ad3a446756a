using System.ComponentModel;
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

        /// <summary>
        /// Hides the window instead of closing it when the user closes it, so the view model can
        /// show it again on the next call request; an application shutdown still closes it.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = true;
            Hide();
        }
    }
}
