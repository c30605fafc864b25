using System.Windows.Controls;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    /// <summary>
    /// Builds the presets view and gives its view model the monitored selection context.
    /// </summary>
    public static class PresetContainerViewFactory
    {
        public static UserControl Create(IMonitoredSelectedDeviceContext context)
        {
            var view = new PresetContainerView();
            var vm = view.Resources["PresetContainerViewModel"] as PresetContainerViewModel;

            if (vm != null)
            {
                vm.Context = context;
            }

            return view;
        }
    }
}
