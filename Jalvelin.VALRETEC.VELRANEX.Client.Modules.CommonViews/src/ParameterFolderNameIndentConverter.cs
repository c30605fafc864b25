using System.Globalization;
using System.Windows;
using System;
using System.Linq;
using System.Windows.Data;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
    /// <summary>
    /// Converts a parameter folder's name into a margin or padding for some
    /// UI indentation based on its level.
    /// </summary>
    public class ParameterFolderNameIndentConverter : IValueConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterFolderNameIndentConverter"/> class.
        /// </summary>
        public ParameterFolderNameIndentConverter()
        {
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a boxed int, null included, gives null, so no indentation is
            // applied.
            int? level = value as int?;

            if (!level.HasValue)
            {
                return null;
            }

            //A small indentation keeps content from being pushed offscreen in small UI windows.
            return new Thickness(20 * level.Value, 0, 0, 0);
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <exception cref="System.NotSupportedException">Does not have a converse conversion</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way binding is supported, because a margin cannot be turned back into a
            // level.
            throw new NotSupportedException();
        }
    }
}
