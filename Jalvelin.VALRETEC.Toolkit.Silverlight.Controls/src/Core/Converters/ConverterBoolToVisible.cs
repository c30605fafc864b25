using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Core.Converters
{
    /// <summary>
    /// Converts true to Visible and anything else to Collapsed; back, Visible is true.
    /// </summary>
    public class ConverterBoolToVisible : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }
}
