using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    /// <summary>
    /// This class holds the view factory for the parameter control related views.
    /// </summary>
    public class FrameDeviceConfigurationContainerViewFactory
    {
        /// <summary>
        /// Create the view for device parameter control.
        /// </summary>
        /// <param name="context">Contains the information about the device.</param>
        public static UserControl Create(IDeviceContext context)
        {
            FrameDeviceConfigurationContainerView view = new FrameDeviceConfigurationContainerView();

            // The view model is taken from the view's resources by key. If that key is missing or
            // holds another type, the view is returned without a context.
            FrameDeviceConfigurationContianerViewModel viewModel = view.Resources["FrameDeviceConfigurationContianerViewModel"] as FrameDeviceConfigurationContianerViewModel;
            if (viewModel != null)
            {
                viewModel.Context = context;
            }

            return view;
        }
    }
}
