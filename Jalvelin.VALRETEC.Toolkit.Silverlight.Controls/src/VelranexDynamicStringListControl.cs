/*
 * Adds a refresh hook to the edit-list control: each time the drop-down opens, a bound command is
 * asked to supply fresh list items.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Controls
{
    /// <summary>
    /// VelranexEditListControl with a drop-down button. Each time the list drops down,
    /// QueryValueListCommand runs so the list (ItemsSource) is fetched anew.
    /// </summary>
    [TemplatePart(Name = ElementUiDropDownToggle, Type = typeof(ToggleButton))]
    public class VelranexDynamicStringListControl : VelranexEditListControl
    {
        private const string ElementUiDropDownToggle = "DropDownToggle";

        public static readonly DependencyProperty QueryValueListCommandProperty =
            DependencyProperty.Register("QueryValueListCommand", typeof(ICommand), typeof(VelranexDynamicStringListControl), new PropertyMetadata(default(ICommand)));

        public VelranexDynamicStringListControl()
        {
            // Makes the control pick up the default style keyed by this type instead of the base
            // edit-list style.
            this.DefaultStyleKey = typeof(VelranexDynamicStringListControl);
        }

        public ICommand QueryValueListCommand
        {
            get { return GetValue(QueryValueListCommandProperty) as ICommand; }
            set { SetValue(QueryValueListCommandProperty, value); }
        }

        protected override void OnDropDownOpened(RoutedPropertyChangedEventArgs<bool> e)
        {
            // The base handling runs first; the command then gets a null parameter, and is skipped
            // when unset or when CanExecute(null) is false, leaving the current ItemsSource shown.
            base.OnDropDownOpened(e);
            if (QueryValueListCommand != null && QueryValueListCommand.CanExecute(null))
            {
                QueryValueListCommand.Execute(null);
            }
        }
    }
}
