/*
 * Code-behind for an alarm list view exported through MEF, with a new instance created for each
 * import; it loads its XAML and stops the data grid from building columns on its own.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
    /// <summary>
    /// Interaction logic for ActiveAlarmView.xaml
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ActiveAlarmView : UserControl
    {
        public const string ModelName = "ActiveAlarmViewModel";

        #region Construction

        public ActiveAlarmView()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Event Handlers

        private void ActiveAlarmDataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            e.Cancel = true;
        }

        #endregion
    }
}
