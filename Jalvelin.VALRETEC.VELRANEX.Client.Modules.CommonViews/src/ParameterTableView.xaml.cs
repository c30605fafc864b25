/*
 * Code-behind for the parameter table view. The constructor takes the view model from LayoutGrid's
 * DataContext and gives it the values grid. Selection changes in the group box and the grid run
 * the view model's commands, and Dispose cleans up the view model and the parameters container.
 * FilterInfo is the position-and-value pair used to pick a row by its key items.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
    public partial class ParameterTableView : UserControl, IDisposable
    {
        ParameterTableViewModel _viewModel;
        public ParameterTableView()
        {
            this.InitializeComponent();
            // The cast throws if the XAML sets a DataContext of another type.
            _viewModel = (ParameterTableViewModel)this.LayoutGrid.DataContext;
            _viewModel.ValuesGrid = this.ValuesGrid;
        }

        bool _disposed = false;
        /// <summary>
        /// IDisposable implementation for cleaning-up event handlers.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;

            if (_viewModel != null)
                _viewModel.Dispose();

            if (this.ParametersContainer != null)
                ((IDisposable)this.ParametersContainer).Dispose();
        }

        private void ParameterGroupComboBx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _viewModel.GroupSelectionChangedCommand.Execute(null);
        }

        private void ValuesGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _viewModel.GridSelectionChangedCommand.Execute(null);
        }
    }

    /// <summary>
    /// index is a position in a row's key item list, and value is the text that item must match.
    /// </summary>
    public class FilterInfo
    {
        public int index { get; set; }
        public string value { get; set; }
    }
}
