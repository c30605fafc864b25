/*
 * Shows a busy-indicator dialog and lets other code close it later, with the helper tracking one
 * dialog at a time. Show closes any dialog it still holds, then builds a new one with the given
 * message and title. It attaches the optional callback to the new dialog's Closed event and shows
 * it without blocking. Close shuts the current dialog and clears the field. Both take the same
 * lock, so they never interleave.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Xceed.Wpf.Toolkit;
using System.Windows.Resources;


namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls
{
    public partial class BusyIndicatorDialogView : ChildWindowWithCloseFix
    {
        public BusyIndicatorDialogView()
        {
            InitializeComponent();
            this.LoadDialogStyle();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }

    public static class BusyIndicatorDialog
    {
        private static BusyIndicatorDialogView view = null;
        private static object _closeLock = new object();

        public static void Show(EventHandler callback, string message, string title)
        {
            lock (_closeLock)
            {
                if (view != null)
                {
                    // Calling Close while holding the lock is allowed because Monitor locks are
                    // reentrant on the same thread.
                    BusyIndicatorDialog.Close();
                    view = null;
                }

                view = new BusyIndicatorDialogView();
                view.Indicator.BusyContent = message;
                view.Title = title;

                if (null != callback)
                {
                    view.Closed += callback;
                }

                // Show and do not block the thread
                view.Show();
            }
        }

        public static void Close()
        {
            lock (_closeLock)
            {
                if (view != null)
                {
                    view.Close();
                }

                // Cleared even when no dialog was open, so Show always starts from a freshly built
                // view.
                view = null;
            }
        }
    }
}
