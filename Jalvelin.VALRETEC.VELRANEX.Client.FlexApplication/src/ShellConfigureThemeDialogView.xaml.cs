/*
 * Code-behind for the theme dialog opened by MainPageModel's command; Cancel sets DialogResult to
 * false, which closes this ChildWindow.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexApplication
{
    public partial class ShellConfigureThemeDialogView : ChildWindow
    {
        public ShellConfigureThemeDialogView()
        {
            InitializeComponent();
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
