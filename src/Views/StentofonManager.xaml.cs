/*
 * Forwards four control events of the main view to commands on the shared StentofonManagerVM from
 * ViewModelLocator, so the handlers hold no logic of their own; only the drop-down handler passes
 * an argument.
 */
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Events;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Views
{
    /// <summary>
    /// The plug-in's main screen: connection, dialer, calls and the event log.
    /// </summary>
    public partial class StentofonManager : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StentofonManager"/> class.
        /// </summary>
        public StentofonManager()
        {
            InitializeComponent();
        }

        private void DialedNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Passes null, so the command learns that the text changed but is not handed the new
            // text.
            ViewModelLocator.StentofonManagerVM.DialerTextInputCommand.Execute(null);
        }

        private void MKey_Down(object sender, MouseButtonEventArgs e)
        {
            ViewModelLocator.StentofonManagerVM.MKeyMouseDownCommand.Execute(null);
        }

        private void MKey_Up(object sender, MouseButtonEventArgs e)
        {
            ViewModelLocator.StentofonManagerVM.MKeyMouseUpCommand.Execute(null);
        }

        private void LinkedStations_DropDownOpened(object sender, EventArgs e)
        {
            // The as-cast hands the command null when the sender's DataContext is not an IEvent,
            // while the cast to FrameworkElement throws for any other kind of sender.
            ViewModelLocator.StentofonManagerVM.DropDownCommand.Execute(((FrameworkElement)sender).DataContext as IEvent);
        }
    }
}
