using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
    /// <summary>
    /// The ParameterControlView factory class.
    /// </summary>
    public static class ParameterControlViewFactory
    {
        /// <summary>
        /// Creates a user control containing a ParameterControlView.
        /// </summary>
        /// <param name="context">The context parameters to use.</param>
        /// <param name="isFullAccessNoFavoritesModeEnabled">if set to <c>true</c> [flag to enable full access mode and turn off add to favorites button].</param>
        /// <param name="parameterPanelItemStyle">The name of a custom style.</param>
        /// <returns>
        /// A <see cref="System.Windows.Controls.UserControl"/> containing a ParameterControlView.
        /// </returns>
        public static UserControl Create(IParameterControlViewContext context, bool isFullAccessNoFavoritesModeEnabled = false, string parameterPanelItemStyle = "")
        {
            var view = new ParameterControlView();
            // The view model is the instance declared in the view's resources under this key. If
            // it is missing, the view is returned unconfigured.
            var viewModel = view.Resources["ParameterControlViewModel"] as ParameterControlViewModel;

            if (viewModel != null)
            {
                if (!string.IsNullOrEmpty(parameterPanelItemStyle))
                {
                    // An empty style name keeps the default style that the view model's
                    // constructor picked up.
                    viewModel.SetParameterPanelItemStyle(parameterPanelItemStyle);
                }

                viewModel.IsFullAccessNoFavoritesModeEnabled = isFullAccessNoFavoritesModeEnabled;
                // The context has to be assigned last, because assigning it triggers loading,
                // which reads the full-access flag and the style.
                viewModel.Context = context;
            }           

            return view;
        }
    }
}
