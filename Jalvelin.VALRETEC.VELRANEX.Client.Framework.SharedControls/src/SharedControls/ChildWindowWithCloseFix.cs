using System.Windows;
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls
{
    /// <summary>
    /// The dialogs' base: a ChildWindow that gives the application's focus back once it is closed.
    /// </summary>
    public class ChildWindowWithCloseFix : ChildWindow
    {
        public ChildWindowWithCloseFix()
        {
            Closed += (sender, e) =>
            {
                if (Application.Current != null && Application.Current.MainWindow != null)
                {
                    Application.Current.MainWindow.Activate();
                }
            };
        }
    }

    public static class ChildWindowExtensions
    {
        /// <summary>
        /// Applies the application's dialog style (the resource keyed by ChildWindow's type), if any.
        /// </summary>
        public static void LoadDialogStyle(this ChildWindow window)
        {
            Style style = Application.Current != null ? Application.Current.TryFindResource(typeof(ChildWindow)) as Style : null;
            if (style != null)
            {
                window.Style = style;
            }
        }
    }
}
