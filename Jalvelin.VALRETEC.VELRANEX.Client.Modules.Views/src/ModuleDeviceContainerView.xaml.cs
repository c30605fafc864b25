using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    public partial class ModuleDeviceContainerView : UserControl, IDisposable
    {
        public ModuleDeviceContainerView()
        {
            InitializeComponent();
            // The states stand on the content grid, so they are set there (GoToState on this
            // control would look in its template and find none).
            var viewModel = (ModuleDeviceContainerViewModel)Resources["ModuleDeviceContainerViewModel"];
            viewModel.PropertyChanged += (s, e) => { if (e.PropertyName == "State") VisualStateManager.GoToElementState(ModuleDeviceConfigurationContainer, viewModel.State.ToString(), true); };
        }

        public void Dispose()
        {
            // Disposes the grid's data context, not the control's own; nothing happens when it is
            // null or not disposable.
            var disposableBo = ModuleDeviceConfigurationContainer.DataContext as IDisposable;
            disposableBo?.Dispose();
        }
    }
}
