/*
 * Attached properties that change DataGrid and grouping behavior from XAML. The two Visibility
 * properties have no change callback and only hold values. IsExpandedSource pushes its value into
 * the Expander of a GroupItem's template. GroupingIndent inserts, resizes or removes a spacer
 * column at the front of a DataGrid. DataGridFullRowSelect and IgnoreScrolling attach a static
 * mouse handler when set to true and detach it when set to false. That handler re-raises the event
 * on a cell or on the control itself.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls
{
    public class WPFProperties
    {
        /// <summary>
        /// Defaults to Collapsed. Nothing in this class reacts to changes, so only bindings or
        /// templates that read it see the value.
        /// </summary>
        public static readonly DependencyProperty ItemCountVisibilityProperty =
            DependencyProperty.RegisterAttached("ItemCountVisibility", typeof(Visibility), typeof(WPFProperties), new PropertyMetadata(Visibility.Collapsed));

        public static Visibility GetItemCountVisibility(GroupItem gi)
        {
            return (Visibility)gi.GetValue(ItemCountVisibilityProperty);
        }

        public static void SetItemCountVisibility(GroupItem gi, Visibility value)
        {
            gi.SetValue(ItemCountVisibilityProperty, value);
        }

        public static readonly DependencyProperty PropertyNameVisibilityProperty =
            DependencyProperty.RegisterAttached("PropertyNameVisibility", typeof(Visibility), typeof(WPFProperties), new PropertyMetadata(Visibility.Collapsed));

        public static Visibility GetPropertyNameVisibility(GroupItem gi)
        {
            return (Visibility)gi.GetValue(PropertyNameVisibilityProperty);
        }

        public static void SetPropertyNameVisibility(GroupItem gi, Visibility value)
        {
            gi.SetValue(PropertyNameVisibilityProperty, value);
        }

        /// <summary>
        /// Defaults to true. WPF calls the callback only when the value actually changes, so a
        /// GroupItem that never sets it keeps its Expander's own state.
        /// </summary>
        public static readonly DependencyProperty IsExpandedSourceProperty =
            DependencyProperty.RegisterAttached("IsExpandedSource", typeof(Boolean), typeof(WPFProperties), new PropertyMetadata(true, OnIsExpandedSourcePropertyChanged));

        public static Boolean GetIsExpandedSource(Control c)
        {
            return (Boolean)c.GetValue(IsExpandedSourceProperty);
        }

        public static void SetIsExpandedSource(Control c, Boolean value)
        {
            c.SetValue(IsExpandedSourceProperty, value);
        }

        private static void OnIsExpandedSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is GroupItem) //If the attached control is a GroupItem
            {
                GroupItem gi = d as GroupItem;
                // The lookup searches the GroupItem's applied template for an element named
                // Expander. If none of that type is found, the value is not forwarded.
                Expander ex = gi.Template.FindName("Expander", gi) as Expander; //Get a reference to the Expander

                if (ex != null)
                {
                    ex.IsExpanded = (Boolean)e.NewValue; //Update Expanders IsExpanded property with the AttachedProerty value.
                }
            }
        }

        /// <summary>
        /// Defaults to 0, which means no spacer column.
        /// </summary>
        public static readonly DependencyProperty GroupingIndentProperty =
            DependencyProperty.RegisterAttached("GroupingIndent", typeof(double), typeof(WPFProperties),
            new PropertyMetadata(0d, OnGroupingIndentPropertyChanged));

        public static double GetGroupingIndent(DependencyObject gi)
        {
            return (double)gi.GetValue(GroupingIndentProperty);
        }

        public static void SetGroupingIndent(DependencyObject gi, double value)
        {
            gi.SetValue(GroupingIndentProperty, value);
        }

        /// <summary>
        /// Acts only on a DataGrid that already has at least one column. Going from 0 to 22 inserts
        /// a fixed, read-only column 22 wide at index 0. Going from 22 to 44 resizes that column.
        /// Going from 44 to 0 removes it.
        /// </summary>
        private static void OnGroupingIndentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGrid dg = d as DataGrid;
            if (dg != null && dg.Columns != null && dg.Columns.Count > 0)
            {
                double oldValue = (double)e.OldValue;

                // A zero or negative new value takes the removal branch.
                if ((double)e.NewValue > 0d) 
                {
                    //If this is the first time Grouping Indent has been set on the element - insert a new column to manage the indenting effect
                    if (oldValue == 0d)
                    {
                        // The spacer has no header, and the removal branch uses that to recognise
                        // it. Its width can't be resized or reordered by the user.
                        dg.Columns.Insert(0, new DataGridTextColumn() { Width = new DataGridLength((double)e.NewValue), CanUserReorder = false, CanUserResize = false, IsReadOnly = true });
                    }
                    else //Otherwise change the width value of the column up or down based on the NewValue
                    {
                        // Any old value other than zero, including a negative one, resizes the
                        // current first column rather than inserting a new one.
                        dg.Columns[0].Width = new DataGridLength((double)e.NewValue);
                    }
                }
                else
                {
                    //Else if the previous grouping indent value was more than zero and the new value is zero and the first column was one inserted for the grouping (and not native to the apps code) - remove the column
                    if (oldValue > 0d && dg.Columns[0].Header == null)
                    {
                        dg.Columns.RemoveAt(0);
                    }
                }
            }
        }

        public static readonly DependencyProperty DataGridFullRowSelectProperty =
            DependencyProperty.RegisterAttached("DataGridFullRowSelect", typeof(Boolean), typeof(WPFProperties),
            new PropertyMetadata(false, OnDataGridFullRowSelectChanged));

        public static Boolean GetDataGridFullRowSelect(DataGrid dg)
        {
            return (Boolean)dg.GetValue(DataGridFullRowSelectProperty);
        }

        public static void SetDataGridFullRowSelect(DataGrid dg, Boolean value)
        {
            dg.SetValue(DataGridFullRowSelectProperty, value);
        }

        /// <summary>
        /// The callback runs only on a real change, so each switch to true adds the static handler
        /// once and each switch to false removes it.
        /// </summary>
        private static void OnDataGridFullRowSelectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((Boolean)e.NewValue)
            {
                (d as UIElement).MouseLeftButtonDown += dg_MouseLeftButtonDown;
            }
            else
            {
                (d as UIElement).MouseLeftButtonDown -= dg_MouseLeftButtonDown;
            }
        }

        /// <summary>
        /// Turns a left click on a row's own template into a click on that row's first
        /// non-collapsed cell. The original press is marked handled, and a new MouseLeftButtonDown
        /// is raised on the DataGridCell, so the cell receives the press as its own.
        /// </summary>
        static void dg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fe = (e.OriginalSource as FrameworkElement);
            if (fe == null)
                return;

            // Only elements that belong to the DataGridRow's template pass this test. Elements
            // with any other templated parent, or none, are left alone.
            DataGridRow row = fe.TemplatedParent as DataGridRow;
            if (row == null)
                return;

            // GetCellContent gives null when that cell has no generated content, which ends the
            // handler without handling the click.
            fe = (sender as DataGrid).Columns.Where(c => c.Visibility != System.Windows.Visibility.Collapsed).FirstOrDefault().GetCellContent(row);

            if (fe == null)
                return;

            DataGridCell cell = fe.Parent as DataGridCell;

            if (cell != null)
            {
                e.Handled = true;
                MouseButtonEventArgs evt = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton);
                evt.RoutedEvent = UIElement.MouseLeftButtonDownEvent;
                cell.RaiseEvent(evt);
            }
        }

        public static readonly DependencyProperty IgnoreScrollingProperty =
            DependencyProperty.RegisterAttached("IgnoreScrolling", typeof(Boolean), typeof(WPFProperties),
            new PropertyMetadata(false, OnIgnoreScrollingPropertyChanged));

        public static Boolean GetIgnoreScrolling(ItemsControl ic)
        {
            return (Boolean)ic.GetValue(IgnoreScrollingProperty);
        }

        public static void SetIgnoreScrolling(ItemsControl ic, Boolean value)
        {
            ic.SetValue(IgnoreScrollingProperty, value);
        }

        private static void OnIgnoreScrollingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((Boolean)e.NewValue)
            {
                (d as UIElement).PreviewMouseWheel += ItemsControl_PreviewMouseWheel;
            }
            else
            {
                (d as UIElement).PreviewMouseWheel -= ItemsControl_PreviewMouseWheel;
            }
        }

        /// <summary>
        /// Stops the wheel event on the ItemsControl and raises a fresh bubbling MouseWheel from
        /// the control itself. The delta therefore skips any inner scroller and travels on to
        /// ancestors such as an enclosing ScrollViewer.
        /// </summary>
        static void ItemsControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = UIElement.MouseWheelEvent;
            (sender as ItemsControl).RaiseEvent(eventArg);
        }
    }
}
