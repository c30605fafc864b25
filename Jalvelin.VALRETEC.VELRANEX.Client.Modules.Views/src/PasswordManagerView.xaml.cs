/*
 * Code-behind for a WPF user control that builds its XAML content and can dispose its layout
 * root's data context.
 */
using System;
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    public partial class PasswordManagerView : UserControl
    {
        public PasswordManagerView()
        {
            InitializeComponent();
        }

        public void Dispose()
        {
            // A null or non-disposable data context yields null here, so the Dispose call below is
            // skipped.
            var disposableBo = LayoutRoot.DataContext as IDisposable;
            disposableBo?.Dispose();
        }
    }
}
