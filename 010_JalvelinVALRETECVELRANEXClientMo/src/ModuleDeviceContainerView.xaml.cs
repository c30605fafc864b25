using System;
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    public partial class ModuleDeviceContainerView : UserControl, IDisposable
    {
        public ModuleDeviceContainerView()
        {
            InitializeComponent();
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
