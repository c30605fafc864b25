/*
 * WPF control code-behind that takes its view model from XAML resources and, on disposal, releases
 * it and the ParametersContainer element if that element is disposable.
 */
using System;
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
    /// <summary>
    /// Interaction logic for ParameterTableRowGroupView.xaml
    /// </summary>
    public partial class ParameterTableRowGroupView : UserControl, IDisposable
    {
        ParameterTableRowGroupViewModel _viewModel;
        private bool _disposed = false;
        public ParameterTableRowGroupView()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which loads the XAML resources; the cast throws if
            // the entry holds another type.
            _viewModel = (ParameterTableRowGroupViewModel)Resources["ParameterTableRowGroupViewModel"];
        }

        public void Dispose()
        {
            if (_disposed) return;
            // Set before cleanup so repeated Dispose calls return at once.
            _disposed = true;

            IDisposable viewModel = _viewModel;
            if (viewModel != null)
            {
                viewModel.Dispose();
            }

            if (ParametersContainer != null)
            {
                IDisposable container = ParametersContainer as IDisposable;
                if (container != null) container.Dispose();
            }
        }
    }
}
