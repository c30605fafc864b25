/*
 * Defines a message dialog with OK and Cancel buttons, based on ChildWindowWithCloseFix, and two
 * static helpers that create it. Each helper sets its Message text and Title, then shows it.
 * MessageBoxWithCallback also attaches the caller's handler to Closed.
 */
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls
{
    public partial class MessageChildWindow : ChildWindowWithCloseFix
    {
        #region Constructors

        public MessageChildWindow()
        {
            InitializeComponent();
            this.LoadDialogStyle();
        }

        #endregion

        #region Event Handlers

        private void OKButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // OK sets true and Cancel sets false, so a Closed handler can tell which button was
            // used.
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        #endregion
    }

    public static class FlexMessageBox
    {
        public static void Show(string message, string title = "")
        {
            var messageChildWindow = new MessageChildWindow();
            messageChildWindow.Message.Text = message;
            messageChildWindow.Title = title;
            messageChildWindow.Show();
        }
    }

    public static class MessageBoxWithCallback
    {
        public static void Show(System.EventHandler onClosedMsgBoxCallback, string message, string title = "")
        {
            var messageChildWindow = new MessageChildWindow();
            // The handler is attached before Show, so it is in place when the dialog closes.
            messageChildWindow.Closed += onClosedMsgBoxCallback.Invoke;
            messageChildWindow.Message.Text = message;
            messageChildWindow.Title = title;
            messageChildWindow.Show();
        }
    }
}
