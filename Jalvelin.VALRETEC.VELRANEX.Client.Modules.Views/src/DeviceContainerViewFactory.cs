/*
 * Builds a DeviceContainerView and gives the context to the view model declared in the view's
 * resources, so that view model starts following the context's selected device.
 */
using System.Windows.Controls;

using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    public static class DeviceContainerViewFactory
    {
        public static UserControl Create(IMonitoredSelectedDeviceContext context)
        {
            DeviceContainerView view = new DeviceContainerView();
            DeviceContainerViewModel vm = view.Resources["DeviceContainerViewModel"] as DeviceContainerViewModel;

            if (vm != null)
            {
                vm.Context = context;
            }

            return view;
        }
    }
}
