/*
 * Creates a FrameDeviceGeneralView and passes the device context to the
 * FrameDeviceGeneralViewModel found in the view's resources, then returns the view.
 */
using System.Windows.Controls;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    public static class FrameDeviceGeneralViewFactory
    {
        public static UserControl Create(IDeviceContext context)
        {
            var v = new FrameDeviceGeneralView();

            // If the resource is missing or has another type, no context is set and the view is
            // returned unchanged.
            var vm = v.Resources["FrameDeviceGeneralViewModel"] as FrameDeviceGeneralViewModel;

            if (vm != null)
            {
                vm.Context = context;
            }

            return v;
        }
    }
}
