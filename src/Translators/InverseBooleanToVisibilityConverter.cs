using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Translators
{
    /// <summary>
    /// Shows an element while the bound flag is false, for example the Disconnect button while
    /// the call button is hidden.
    /// </summary>
    public class InverseBooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts false to Visible and true to Collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Not used: the flags are only shown.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
