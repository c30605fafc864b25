/*
 * Scrolls a target ScrollViewer back to its top-left corner, both when the action is attached and
 * every time its trigger invokes it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Interactions
{
    public class ScrollViewerResetPositionAction : TargetedTriggerAction<System.Windows.Controls.ScrollViewer>
    {
        protected override void OnTargetChanged(System.Windows.Controls.ScrollViewer oldTarget, System.Windows.Controls.ScrollViewer newTarget)
        {
            base.OnTargetChanged(oldTarget, newTarget);
        }

        protected override void Invoke(object parameter)
        {
            this.ResetScrollBarPosition();
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            this.ResetScrollBarPosition();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
        }

        private void ResetScrollBarPosition()
        {
            // Without a resolved Target nothing happens, so attaching before the target exists
            // resets nothing. Offsets of 0 are the left and top edges.
            if (this.Target != null)
            {
                this.Target.ScrollToHorizontalOffset(0);
                this.Target.ScrollToVerticalOffset(0);
            }
        }
    }
}
