/*
 * Wires the WPF shapes and label that draw one graph link so that hovering over any of them
 * highlights the whole link, and undoes that wiring on disposal. LinkControlSet stores itself in
 * each element's Tag, and its static mouse handlers read the Tag back to find the set they
 * restyle. UiCleanup disposes a batch of sets, which detaches the handlers and clears the Tags. A
 * shared static field carries the active path's Visibility binding from a mouse-enter to the next
 * mouse-leave, and Utility sizes a grid cell from its link counts.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph
{
    internal class LinkControlSet : IDisposable
    {
        /// <summary>
        /// Read by OnLink_MouseLeave as the active path's visibility before its binding is
        /// restored; it is only read in this class, so it holds Visibility's default value,
        /// Visible.
        /// </summary>
        private static Visibility _activePathVisibility;
        /// <summary>
        /// Static, so shared by every link: the binding captured on the latest mouse-enter is the
        /// one reapplied on the next mouse-leave, whichever link that leave comes from.
        /// </summary>
        private static BindingExpression _activePathVisibilityBinding;
        private bool _disposed;

        public Path BackgroundPath { get; private set; }
        public Path LinkPath { get; private set; }
        public Path ActiveLinkPath { get; private set; }
        public TextBlock LinkLabel { get; private set; }
        public IVisulaizerLinkBrushHint BrushHint { get; private set; }
        /// <summary>
        /// Only stored; unlike the other controls, it gets no handlers and no Tag.
        /// </summary>
        public ContentPresenter LabelClippingContainer { get; set; }

        /// <summary>
        /// All four controls must be non-null, since each one is subscribed and tagged here. The
        /// handlers are static methods, so the new delegates created in Dispose compare equal to
        /// these and unsubscribe them.
        /// </summary>
        public LinkControlSet(Path backgroundPath, Path linkPath, Path activeLinkPath, TextBlock linkLabel, ContentPresenter labelClippingContainer)
        {
            BackgroundPath = backgroundPath;
            LinkPath = linkPath;
            ActiveLinkPath = activeLinkPath;
            LinkLabel = linkLabel;
            LabelClippingContainer = labelClippingContainer;

            //Attached all link mouse enter and leave event handlers
            LinkPath.MouseEnter += new MouseEventHandler(OnLink_MouseEnter);
            LinkPath.MouseLeave += new MouseEventHandler(OnLink_MouseLeave);
            ActiveLinkPath.MouseEnter += new MouseEventHandler(OnLink_MouseEnter);
            ActiveLinkPath.MouseLeave += new MouseEventHandler(OnLink_MouseLeave);
            BackgroundPath.MouseEnter += new MouseEventHandler(OnLink_MouseEnter);
            BackgroundPath.MouseLeave += new MouseEventHandler(OnLink_MouseLeave);
            LinkLabel.MouseEnter += new MouseEventHandler(OnLink_MouseEnter);
            LinkLabel.MouseLeave += new MouseEventHandler(OnLink_MouseLeave);        

            // Tag is how the static handlers find this set from the event sender; Dispose clears
            // it again.
            BackgroundPath.Tag = this;
            LinkPath.Tag = this;
            ActiveLinkPath.Tag = this;
            LinkLabel.Tag = this;
        }

        /// <summary>
        /// BrushHint stays null until this is called, and the hover handlers skip the highlight
        /// call while it is null.
        /// </summary>
        public void SetLinkData(IVisulaizerLinkBrushHint brushHint)
        {
            BrushHint = brushHint;
        }

        private static void OnLink_MouseEnter(object sender, MouseEventArgs e)
        {
            var link = (sender as FrameworkElement).Tag as LinkControlSet;
            link.LinkPath.StrokeThickness = Defaults.LaneSize.HighlightWidth;
            link.ActiveLinkPath.StrokeThickness = Defaults.LaneSize.HighlightWidth;
            link.LinkLabel.FontWeight = FontWeights.Bold;
            if (link.BrushHint != null)
            {
                link.BrushHint.Highlight(true);                
            }

            //find enclosing canvas and move active path to top
            Canvas canvas = link.ActiveLinkPath.Parent as Canvas;
            canvas.Children.Remove(link.ActiveLinkPath);
            canvas.Children.Add(link.ActiveLinkPath);

            link.LinkPath.Visibility = Visibility.Hidden;
            link.LinkPath.Visibility = Visibility.Visible;

            // Assigning a local Visibility below replaces any binding on that property, so the
            // binding expression is kept first for OnLink_MouseLeave to reapply.
            _activePathVisibilityBinding = link.ActiveLinkPath.GetBindingExpression(UIElement.VisibilityProperty);
            // The Hidden-then-Visible pair leaves the path visible whatever its bound value was.
            link.ActiveLinkPath.Visibility = Visibility.Hidden;
            link.ActiveLinkPath.Visibility = Visibility.Visible;
        }

        private static void OnLink_MouseLeave(object sender, MouseEventArgs e)
        {
            var link = (sender as FrameworkElement).Tag as LinkControlSet;
            link.LinkPath.StrokeThickness = Defaults.LaneSize.Width;
            link.ActiveLinkPath.StrokeThickness = Defaults.LaneSize.Width;
            link.LinkLabel.FontWeight = FontWeights.Normal;

            if (link.BrushHint != null)
            {
                link.BrushHint.Highlight(false);
            }

            link.LinkPath.Visibility = Visibility.Hidden;
            link.LinkPath.Visibility = Visibility.Visible;

            link.ActiveLinkPath.Visibility = Visibility.Hidden;
            // Sets the shared static value first; then the captured binding, if there is one,
            // takes over again through its ParentBinding.
            link.ActiveLinkPath.Visibility = _activePathVisibility;

            if (_activePathVisibilityBinding != null)
            {
                link.ActiveLinkPath.SetBinding(UIElement.VisibilityProperty, _activePathVisibilityBinding.ParentBinding);
            }
        }
        
        /// <summary>
        /// A second call returns at once because of _disposed. Detaches the same eight
        /// subscriptions the constructor made and clears the Tags, so the controls hold no
        /// reference back to this set.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            
            //detatch link mouse event handlers
            LinkPath.MouseEnter -= new MouseEventHandler(OnLink_MouseEnter);
            LinkPath.MouseLeave -= new MouseEventHandler(OnLink_MouseLeave);
            ActiveLinkPath.MouseEnter -= new MouseEventHandler(OnLink_MouseEnter);
            ActiveLinkPath.MouseLeave -= new MouseEventHandler(OnLink_MouseLeave);
            BackgroundPath.MouseEnter -= new MouseEventHandler(OnLink_MouseEnter);
            BackgroundPath.MouseLeave -= new MouseEventHandler(OnLink_MouseLeave);
            LinkLabel.MouseEnter -= new MouseEventHandler(OnLink_MouseEnter);
            LinkLabel.MouseLeave -= new MouseEventHandler(OnLink_MouseLeave);

            BackgroundPath.Tag = null;
            LinkPath.Tag = null;
            ActiveLinkPath.Tag = null;
            LinkLabel.Tag = null;

            BrushHint = null;
        }
    }

    //clean up every linkControlSet after the UI has been refreshed
    internal class UiCleanup : IDisposable
    {

        private IEnumerable<LinkControlSet> _linkControlSetList;
        private bool _disposed;

        //get the linkControlSetList for the further cleaning up
        public UiCleanup(IEnumerable<LinkControlSet> linkControlSetList)
        {
            _linkControlSetList = linkControlSetList;
        }

        /// <summary>
        /// Disposes each set in the list; a null list is allowed, and a second call does nothing.
        /// The enumerable is only walked at this point, not when it is passed to the constructor.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            if (_linkControlSetList != null)
            {
                foreach (LinkControlSet linkControlSet in _linkControlSetList)
                {
                    linkControlSet.Dispose();
                }
            }
        }
    }

    internal static class Utility
    {
        /// <summary>
        /// Returns the largest of Defaults.CellSize.MinimumLinks, the input link count and the
        /// output link count; for example, 3 inputs and 5 outputs with a smaller minimum give 5.
        /// Both arrays must be non-null.
        /// </summary>
        public static int CalculateMaxLinks(GridCell cell)
        {
            int count = Defaults.CellSize.MinimumLinks;

            if (cell.InputLinkArray.Length > count)
            {
                count = cell.InputLinkArray.Length;
            }

            if (cell.OutputLinkArray.Length > count)
            {
                count = cell.OutputLinkArray.Length;
            }

            return count;
        }       
    }
}
