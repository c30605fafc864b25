/*
 * Formats a bound number for display with a fixed count of decimals and parses edited text back to
 * a double, falling back to 0.0 when the text is not a number.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Controls.Utilities.Converters
{
    /// <summary>
    /// Formats a number with DecimalPlaces decimals (1.5 with 2 gives "1.50"), and parses it back.
    /// </summary>
    public class VelranexDoubleToStringConverter : IValueConverter
    {
        public VelranexDoubleToStringConverter(int decimalPlaces)
        {
            DecimalPlaces = decimalPlaces;
        }

        public int DecimalPlaces { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }
            // The culture is used both to read the value and to format it; DecimalPlaces 3 builds
            // the format "F3", so 2 shows as "2.000".
            return System.Convert.ToDouble(value, culture).ToString("F" + DecimalPlaces, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double result;
            if (double.TryParse(value as string, NumberStyles.Float, culture, out result))
            {
                return result;
            }
            return 0.0;
        }
    }
}
