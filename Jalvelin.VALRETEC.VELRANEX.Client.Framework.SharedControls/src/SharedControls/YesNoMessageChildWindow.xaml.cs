/*
 * A yes/no child window and a static helper that creates, fills and shows it. A callback given to
 * the constructor runs with true or false before DialogResult is set. The EventHandler overload
 * passes no callback and instead subscribes to Closed after Show. Its caller learns only that the
 * window closed, and must read the result from the window itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls
{
    public partial class YesNoMessageChildWindow : ChildWindowWithCloseFix
    {
        /// <summary>
        /// Null when no callback was given, so each button checks it before calling.
        /// </summary>
        private Action<bool> _callbackDelegate;
        public YesNoMessageChildWindow(Action<bool> callback = null)
        {
            InitializeComponent();

            _callbackDelegate = callback;

            ChildWindowExtensions.LoadDialogStyle(this);
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            if (_callbackDelegate != null)
                _callbackDelegate(true);
            this.DialogResult = true;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            if (_callbackDelegate != null)
                _callbackDelegate(false);
            this.DialogResult = false;
        }
    }

    public static class YesNoMessageBox
    {
        public static void Show(Action<bool> callback, string message, String title = "")
        {
            YesNoMessageChildWindow window = new YesNoMessageChildWindow(callback);
            window.Message.Text = message;
            window.Title = title;
            window.Show();
        }

        public static void Show(EventHandler closeCallback, string message, String title = "")
        {
            YesNoMessageChildWindow window = new YesNoMessageChildWindow(null);
            window.Message.Text = message;
            window.Title = title;

            window.Show();
            // The handler receives the window as sender, so its DialogResult can be read there to
            // tell which button was pressed.
            window.Closed += closeCallback;
        }
    }
}
