/*
 * Creates a table view and passes the context to the view model found under the
 * "ParameterTableViewModel" resource key; without one, the view is returned with no context set.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
    public static class ParameterTableViewFactory
    {
        public static System.Windows.Controls.UserControl Create(IParameterTableViewContext context)
        {
            ParameterTableView view = new ParameterTableView();

            ParameterTableViewModel viewModel = view.Resources["ParameterTableViewModel"] as ParameterTableViewModel;
            if (viewModel != null)
            {
                viewModel.Context = context;
            }
            return view;
        }
    }
}
