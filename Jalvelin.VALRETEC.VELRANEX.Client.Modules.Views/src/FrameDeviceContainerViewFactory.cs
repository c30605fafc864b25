/*
 * Creates a FrameDeviceContainerView and gives the context to the view model declared in its
 * resources; setting that context is what loads the device into the view model.
 */
using System.Windows.Controls;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    public static class FrameDeviceContainerViewFactory
    {
        public static UserControl Create(IFrameDeviceContext context)
        {
            var v = new FrameDeviceContainerView();

            // The view model comes from the view's resource dictionary under this key. If the cast
            // fails, the view is still returned, but without a context.
            var vm = v.Resources["FrameDeviceContainerViewModel"] as FrameDeviceContainerViewModel;

            if (vm != null)
            {
                vm.Context = context;
            }

            return v;
        }
    }
}
