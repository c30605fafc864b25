using System.Windows;
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    /// <summary>
    /// Progress of a preset export or import; Close is enabled once it has finished or failed.
    /// </summary>
    public partial class ImportExportPresetDialogView : ChildWindow
    {
        public ImportExportPresetDialogView()
        {
            InitializeComponent();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
