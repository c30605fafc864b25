/*
 * Gives a template column a Visibility-typed dependency property, and copies each change of it
 * onto the column's own Visibility.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
    public class DataGridTemplateColumnEx : DataGridTemplateColumn
    {
        /// <summary>
        /// Defaults to Visible, so a column whose property is never set stays shown.
        /// </summary>
        public static readonly DependencyProperty VisibilityBindingProperty =
            DependencyProperty.Register(
                "VisibilityBinding",
                typeof(Visibility),
                typeof(DataGridTemplateColumnEx),
                new PropertyMetadata(Visibility.Visible, OnVisibilityChanged));

        public Visibility VisibilityBinding
        {
            get { return (Visibility)GetValue(VisibilityBindingProperty); }
            set { SetValue(VisibilityBindingProperty, value); }
        }

        /// <summary>
        /// Forwards the new value, so setting Collapsed hides the whole column.
        /// </summary>
        private static void OnVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataGridTemplateColumnEx)d).Visibility = (Visibility)e.NewValue;
        }
    }
}
