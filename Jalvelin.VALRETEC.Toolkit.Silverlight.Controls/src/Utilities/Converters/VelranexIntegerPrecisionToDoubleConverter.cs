using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Controls.Utilities.Converters
{
    /// <summary>
    /// Converts an integer with Precision implied decimal places to the number it stands for:
    /// 150 with Precision 2 is 1.5, and back.
    /// </summary>
    public class VelranexIntegerPrecisionToDoubleConverter : IValueConverter
    {
        public int Precision { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            return System.Convert.ToDouble(value, culture) / Math.Pow(10, Precision);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            return (int)Math.Round(System.Convert.ToDouble(value, culture) * Math.Pow(10, Precision));
        }
    }
}
