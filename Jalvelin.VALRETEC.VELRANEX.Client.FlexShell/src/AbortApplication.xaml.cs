/*
 * Defines the application state values and the child window that shows the abort message. Its OK
 * and Cancel buttons close it with a true or false dialog result.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexShell
{
    public enum AppState {Ok = 0, Abort = 1};

    public partial class AbortApplication : ChildWindow
    {
        public AbortApplication()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is static and shared by all windows; AbortApp sets it to Abort and IsAborted reads
        /// it.
        /// </summary>
        public static AppState State { get; set; }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
