/*
 * Hands a multi-binding's current values on as one new object array, a shallow copy that does not
 * share the binding's own array; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    /// <summary>
    /// Convert multiple values into a copied array.
    /// </summary>
    public class SaveButtonConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
