namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexShell
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for FlexShellView.xaml
    /// </summary>
    public partial class FlexShellView : UserControl
    {
        public FlexShellView()
        {
            // Rethrowing with "throw exp" resets the stack trace, so failures inside
            // InitializeComponent appear to start here.
            try
            {
                this.InitializeComponent();
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
    }
}
