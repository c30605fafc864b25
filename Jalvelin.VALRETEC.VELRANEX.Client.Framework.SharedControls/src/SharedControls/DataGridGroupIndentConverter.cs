using System;
using System.Windows.Data;
using System.Globalization;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls
{
    public class DataGridGroupIndentConverter : IValueConverter
    {
        /// <summary>
        /// Only a boxed int counts; other numeric types give 0. Each level indents 22 units, so
        /// level 3 gives 66.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //returns the indent value for a GroupItem in a valid int value is passed as the value to convert
            double indentValue = 0d;
            if (value != null && value.GetType() == typeof(int))
            {
                indentValue = (int)value * 22;
            }
            return indentValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
