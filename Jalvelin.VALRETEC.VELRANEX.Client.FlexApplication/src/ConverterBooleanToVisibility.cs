/*
 * Binding converter between bool and Visibility: only a boxed true gives Visible, and null or any
 * other value, such as the string "true", gives Collapsed. Back conversion gives true only for
 * Visibility.Visible and false for null, Collapsed or any non-Visibility value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexApplication
{
    /// <summary>Converts boolean flags into corresponding Visibility flags for either way binding.</summary>
    /// <remarks>Boolean flag is interpretted as:  true=visible, false=hidden.</remarks>
    public class ConverterBooleanToVisibility
        : IValueConverter
    {
        public ConverterBooleanToVisibility()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return Visibility.Collapsed;
            if (value is bool)
                return (bool) value 
                           ? Visibility.Visible 
                           : Visibility.Collapsed;
            
            // Reached for non-bool values, so a binding to the wrong type hides the element
            // instead of throwing.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return false;
            if (value is Visibility)
                return (Visibility)value == Visibility.Visible ? true : false;
            
            return false;
        }
    }
}
