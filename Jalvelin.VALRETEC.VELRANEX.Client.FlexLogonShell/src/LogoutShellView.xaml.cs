/*
 * WPF user control code-behind; the constructor only loads the control's XAML-defined content
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexLogonShell
{
    public partial class LogoutShellView : UserControl
    {
        public LogoutShellView()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
