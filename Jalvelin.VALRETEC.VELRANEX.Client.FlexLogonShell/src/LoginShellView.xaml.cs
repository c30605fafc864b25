using System.Windows;
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexLogonShell
{
    public partial class LoginShellView : UserControl
    {
        public LoginShellView()
        {
            InitializeComponent();
        }

        // A PasswordBox's password can't be bound; it is handed to the view model as typed.
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((LoginShellViewModel)DataContext).Password = PasswordBox.Password;
        }
    }
}
