/*
 * Converter that gives a TextBlock the Foreground of the control whose template hosts it. The
 * lookup takes the TextBlock's templated parent, or its visual parent when it has none. That must
 * be a ContentPresenter whose own templated parent is a Control. If that chain doesn't hold, a
 * Color passed as the converter parameter becomes a new brush, and failing that an opaque grey
 * brush is returned.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls
{
    public class ParentControlForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TextBlock)
            {
                DependencyObject parent = (value as TextBlock).TemplatedParent == null ? VisualTreeHelper.GetParent(value as TextBlock) : (value as TextBlock).TemplatedParent;
                // The exact type comparison means a subclass of ContentPresenter doesn't match and
                // falls through to the parameter or grey brush.
                if (parent != null && parent.GetType() == typeof(ContentPresenter))
                {
                    ContentPresenter presenter = parent as ContentPresenter;
                    if (presenter.TemplatedParent is Control)
                    {
                        return (presenter.TemplatedParent as Control).Foreground;
                    }
                }
            }
            if (parameter != null && parameter is Color)
            {
                return new SolidColorBrush((Color)parameter);
            }
            
            return new SolidColorBrush(Color.FromArgb(255, 194, 194, 194));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
