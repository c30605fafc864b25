/*
 * Drives the inherited IsSelected flag of a button behavior from a comparison between a bound
 * object and a fixed value. Attachment and any change to Binding, Value or Comparison lead to
 * DetermineIfSelected. It asks EvaluateCondition for a nullable result and writes true only when
 * that result is true. Setting IsSelected then goes through the base class's change callback,
 * which moves the button to its selected or unselected visual state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Interactions
{
    public class ConditionalSelectableButtonBehavior : SelectableButtonBehavior
    {
        #region Properties

        #region Public Properties

        /// <summary>
        /// Left side of the comparison, and its own Equals is called. A null here makes the result
        /// null, so the button is unselected whatever Comparison says.
        /// </summary>
        public static readonly DependencyProperty BindingProperty =
            DependencyProperty.Register("Binding", typeof(object), typeof(ConditionalSelectableButtonBehavior), new PropertyMetadata(null, new PropertyChangedCallback(OnBindingPropertyChanged)));
        public object Binding
        {
            get { return GetValue(BindingProperty); }
            set { SetValue(BindingProperty, value); }
        }

        /// <summary>
        /// Defaults to Equal; a change re-evaluates the condition like the other two properties.
        /// </summary>
        public static System.Windows.DependencyProperty ComparisonProperty =
            DependencyProperty.Register("Comparison", typeof(ComparisonConditionType), typeof(ConditionalSelectableButtonBehavior), new PropertyMetadata(ComparisonConditionType.Equal, new PropertyChangedCallback(OnComparisonPropertyChanged)));
        public ComparisonConditionType Comparison
        {
            get { return (ComparisonConditionType)GetValue(ComparisonProperty); }
            set { SetValue(ComparisonProperty, value); }
        }

        /// <summary>
        /// Right side of the comparison, passed to Binding.Equals. With the default Equals the
        /// types must match: a boxed int 1 is not equal to the string "1" or to a long 1.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(ConditionalSelectableButtonBehavior), new PropertyMetadata(null, new PropertyChangedCallback(OnValuePropertyChanged)));
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        } 
        #endregion

        #endregion

        #region Event Handlers

        #region Attached & Detaching

        protected override void OnAttached()
        {
            base.OnAttached();
            // Runs after the base has hooked Loaded and applied the initial state, so the computed
            // IsSelected then reaches the button's visual state through the base callback.
            DetermineIfSelected();
        }
        #endregion

        protected virtual void OnComparisonChanged()
        {
            DetermineIfSelected();
        }

        protected virtual void OnBindingObjectValueChanged()
        {
            DetermineIfSelected();
        }

        protected virtual void OnComparisonValueChanged()
        {
            DetermineIfSelected();
        }
        #endregion

        #region Helpers

        private void DetermineIfSelected()
        {
            bool? bIsSelected = this.EvaluateCondition();

            // Null (no Binding) and false both end in false. IsSelected is a dependency property,
            // so writing the same value again raises no change callback.
            if (bIsSelected != null && bIsSelected == true)
                this.IsSelected = true;
            else
                this.IsSelected = false;
        }

        private bool? EvaluateCondition()
        {
            // Stays null when Binding is null, and also for a Comparison value outside the two
            // enum members.
            bool? bEvaluatedValue = null;

            switch (this.Comparison)
            {
                case ComparisonConditionType.Equal:
                    if (this.Binding != null)
                        bEvaluatedValue = this.Binding.Equals(this.Value);
                    break;
                case ComparisonConditionType.NotEqual:
                    // Example: Binding "A" and Value "B" give !false, which is true, so the button
                    // is selected; with Equal the same pair gives false.
                    if (this.Binding != null)
                        bEvaluatedValue = !this.Binding.Equals(this.Value);
                    break;
            }

            return bEvaluatedValue;
        }

        #region PropertyChanged Handlers

        /// <summary>
        /// Static callbacks registered in the metadata. Each casts the sender and forwards to a
        /// virtual hook, so subclasses can override the reaction without re-registering the
        /// property.
        /// </summary>
        private static void OnComparisonPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ConditionalSelectableButtonBehavior behavior = d as ConditionalSelectableButtonBehavior;
            if (behavior != null)
                behavior.OnComparisonChanged();
        }

        private static void OnBindingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ConditionalSelectableButtonBehavior behavior = d as ConditionalSelectableButtonBehavior;
            if (behavior != null)
                behavior.OnBindingObjectValueChanged();
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ConditionalSelectableButtonBehavior behavior = d as ConditionalSelectableButtonBehavior;
            if (behavior != null)
                behavior.OnComparisonValueChanged();
        }
        #endregion

        #endregion
    }
}
