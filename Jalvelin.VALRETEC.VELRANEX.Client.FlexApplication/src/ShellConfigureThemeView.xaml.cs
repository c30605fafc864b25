/*
 * Keeps the dialog's visual state in step with the view model. Once a
 * ShellConfigureThemeDialogViewModel becomes the DataContext, the view applies its current State
 * and reapplies it on each State change notification.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexApplication
{
    public partial class ShellConfigureThemeView : UserControl
    {
        public ShellConfigureThemeView()
        {
            // Required to initialize variables
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        // The view model's State shows as the visual state of the same meaning.
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = e.NewValue as ShellConfigureThemeDialogViewModel;
            if (viewModel != null)
            {
                // A handler is added for each view model that becomes the DataContext, and it
                // ignores notifications for other properties.
                viewModel.PropertyChanged += (s, args) => { if (args.PropertyName == "State") GoToState(viewModel.State); };
                GoToState(viewModel.State);
            }
        }

        private void GoToState(ShellConfigureThemeDialogViewStates state)
        {
            // Confirmed and IsolatedStorageError have their own states; every other value,
            // including Initialized, shows the selection state.
            string name = state == ShellConfigureThemeDialogViewStates.Confirmed ? "SetThemeCompletedState"
                : state == ShellConfigureThemeDialogViewStates.IsolatedStorageError ? "ApplicationStorageDisabled" : "SelectThemeState";
            // Passing false switches the state without running transitions.
            VisualStateManager.GoToElementState(LayoutRoot, name, false);
        }
    }
}
