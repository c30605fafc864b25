namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
    using System.Windows.Controls;

    /// <summary>
    /// This class can be extended to add multiple view selection strategies if necessary.  For now, we just have one view to produce.
    /// </summary>
    public static class ParameterTableRowGroupViewFactory
    {
        /// <summary>
        /// Create the class View for the given context.
        /// </summary>
        /// <param name="context">The class context.</param>
        /// <returns>The User Control for this class of element</returns>
        public static UserControl Create(IParameterTableViewContext context)
        {
            // Our preferred control
            ParameterTableRowGroupView view = new ParameterTableRowGroupView();

            // if we can cast the prefered control's view model and it's context...  then set the context
            ParameterTableRowGroupViewModel viewModel = view.Resources["ParameterTableRowGroupViewModel"] as ParameterTableRowGroupViewModel;
            // The view model is looked up by resource key; if the key is absent or the resource
            // has another type, the view is returned without a context.
            if (viewModel != null)
            {
                viewModel.Context = context;
            }

            // The view is always returned, even when no context could be set.
            return view;
        }

    }
}
