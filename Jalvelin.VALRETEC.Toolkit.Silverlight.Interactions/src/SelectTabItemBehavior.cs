/*
 * Selects or deselects the TabItem it is attached to by comparing TargetValue with ConditionValue.
 * Attachment and changes to TargetValue, ConditionValue or Comparison all call
 * DetermineIfSelected, which writes the comparison result straight to the tab's IsSelected. Unlike
 * the button variant, it leaves IsSelected untouched when the tab or TargetValue is missing,
 * rather than forcing false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Interactions
{
    public class SelectTabItemBehavior : Behavior<TabItem>
    {
        #region Properties

        #region Public Properties

        /// <summary>
        /// Left side of the comparison, and its own Equals is used. By default, TargetValue and
        /// ConditionValue must be of the same type to match.
        /// </summary>
        public static readonly DependencyProperty TargetValueProperty =
            DependencyProperty.Register("TargetValue", typeof(object), typeof(SelectTabItemBehavior), new PropertyMetadata(null, new PropertyChangedCallback(OnTargetValuePropertyChanged)));

        public object TargetValue
        {
            get { return GetValue(TargetValueProperty); }
            set { SetValue(TargetValueProperty, value); }
        }

        /// <summary>
        /// Right side of the comparison, handed to TargetValue.Equals as the argument, so it may be
        /// null.
        /// </summary>
        public static readonly DependencyProperty ConditionValueProperty =
            DependencyProperty.Register("ConditionValue", typeof(object), typeof(SelectTabItemBehavior), new PropertyMetadata(null, new PropertyChangedCallback(OnContiionValuePropertyChanged)));

        public object ConditionValue
        {
            get { return GetValue(ConditionValueProperty); }
            set { SetValue(ConditionValueProperty, value); }
        }

        /// <summary>
        /// Defaults to Equal, which selects the tab when both values match.
        /// </summary>
        public static DependencyProperty ComparisonProperty =
            DependencyProperty.Register("Comparison", typeof(ComparisonConditionType), typeof(SelectTabItemBehavior), new PropertyMetadata(ComparisonConditionType.Equal, new PropertyChangedCallback(OnComparisonPropertyChanged)));
        public ComparisonConditionType Comparison
        {
            get { return (ComparisonConditionType)GetValue(ComparisonProperty); }
            set { SetValue(ComparisonProperty, value); }
        }
        #endregion

        #endregion

        #region EventHandlers
        #region Attached & Detaching

        protected override void OnAttached()
        {
            base.OnAttached();
            DetermineIfSelected();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
        }
        #endregion

        protected virtual void OnTargetValueChanged()
        {
            DetermineIfSelected();
        }

        protected virtual void OnConditionValueChanged()
        {
            DetermineIfSelected();
        }

        protected virtual void OnComparisonChanged()
        {
            DetermineIfSelected();
        }
        #endregion

        #region Helpers
        private void DetermineIfSelected()
        {
            TabItem item = this.AssociatedObject;

            // Property callbacks can run before attachment, while AssociatedObject is still null.
            // OnAttached repeats the evaluation once the tab is known.
            if (item == null || this.TargetValue == null)
                return;

            bool? eval = null;

            switch (this.Comparison)
            { 
                case ComparisonConditionType.Equal:
                    // Example: TargetValue "Orders" and ConditionValue "Orders" give true, so the
                    // tab is selected; with NotEqual the same pair sets IsSelected to false.
                    eval = this.TargetValue.Equals(ConditionValue);
                    break;
                case ComparisonConditionType.NotEqual:
                    eval = this.TargetValue.Equals(ConditionValue) == false;
                    break;
            }
            // A Comparison outside the enum leaves eval null, which deselects the tab.
            item.IsSelected = eval != null && eval == true;
        }
        #region PropertyChanged Handlers

        /// <summary>
        /// Each static callback casts the sender and forwards to a virtual hook that subclasses may
        /// override.
        /// </summary>
        private static void OnTargetValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SelectTabItemBehavior behavior = d as SelectTabItemBehavior;
            if (behavior != null)
                behavior.OnTargetValueChanged();
        }

        private static void OnContiionValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SelectTabItemBehavior behavior = d as SelectTabItemBehavior;
            if (behavior != null)
                behavior.OnConditionValueChanged();
        }

        private static void OnComparisonPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SelectTabItemBehavior behavior = d as SelectTabItemBehavior;
            if (behavior != null)
                behavior.OnComparisonChanged();
        }
        #endregion

        #endregion
    }
}
