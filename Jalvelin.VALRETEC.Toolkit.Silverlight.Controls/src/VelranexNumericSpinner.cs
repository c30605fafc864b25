/*
 * Puts an integer face on the double-based spinner base. The integer Minimum, Maximum and
 * FeedbackValue are scaled by DecimalPlaces through IntegerDoubleConverter and written into the
 * base's double range and Value by ShowScaledValues, which reruns whenever any of them or
 * DecimalPlaces changes. While it writes, m_bFireValueChanged is false, so only later changes of
 * Value, from typing or stepping, are converted back to an integer and executed on
 * ValueChangedCommand.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Jalvelin.VALRETEC.Toolkit.Silverlight.Controls.Utilities;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Controls
{
    /// <summary>
    /// Numeric spinner for an integer with DecimalPlaces implied decimals: Minimum, Maximum and
    /// FeedbackValue are integers, shown scaled (150 with DecimalPlaces 2 shows 1.50). A value the
    /// user types or steps to goes to ValueChangedCommand as an integer; FeedbackValue only shows.
    /// </summary>
    [ImplementsControlEvents]
    public class VelranexNumericSpinner : VelranexNumericSpinnerBase
    {
        /// <summary>
        /// Hides the base's Minimum with an integer property on this type; the base's own Minimum
        /// still holds the scaled double the spinner works with.
        /// </summary>
        public static readonly new DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(VelranexNumericSpinner),
               new PropertyMetadata(0, OnScaledPropertyChanged));

        public static readonly new DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(VelranexNumericSpinner),
               new PropertyMetadata(0, OnScaledPropertyChanged));

        /// <summary>
        /// The value to show; setting it moves the shown Value without executing
        /// ValueChangedCommand.
        /// </summary>
        public static readonly DependencyProperty FeedbackValueProperty =
            DependencyProperty.Register("FeedbackValue", typeof(int), typeof(VelranexNumericSpinner),
               new PropertyMetadata(0, OnScaledPropertyChanged));

        public static readonly DependencyProperty ValueChangedCommandProperty =
            DependencyProperty.Register("ValueChangedCommand", typeof(ICommand), typeof(VelranexNumericSpinner), new PropertyMetadata(default(ICommand)));

        /// <summary>
        /// False while values from the parameter are being shown, so they are not sent back.
        /// </summary>
        private bool m_bFireValueChanged = true;

        public new int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public new int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        [ControlEventsAction]
        public int FeedbackValue
        {
            get { return (int)GetValue(FeedbackValueProperty); }
            set { SetValue(FeedbackValueProperty, value); }
        }

        public ICommand ValueChangedCommand
        {
            get { return GetValue(ValueChangedCommandProperty) as ICommand; }
            set { SetValue(ValueChangedCommandProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The base has already set the converter's Precision to the new DecimalPlaces.
            base.OnPropertyChanged(e);
            // A new DecimalPlaces changes how every integer maps to the shown double, e.g. 150
            // shows as 15.0 with 1 and 1.50 with 2, so all are rewritten.
            if (e.Property == DecimalPlacesProperty)
            {
                ShowScaledValues();
            }
        }

        protected override void OnValueChanged(double? oldValue, double? newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            // Returns when the change came from ShowScaledValues, when the value was cleared to
            // null, or when no command is bound.
            if (!m_bFireValueChanged || !newValue.HasValue || ValueChangedCommand == null)
            {
                return;
            }
            // Scales the shown double back to the integer; the class's own example is 1.50 with
            // DecimalPlaces 2 going back as 150.
            object value = IntegerDoubleConverter.ConvertBack(newValue.Value, typeof(int), null, CultureInfo.CurrentCulture);
            if (ValueChangedCommand.CanExecute(value))
            {
                ValueChangedCommand.Execute(value);
            }
        }

        private void ShowScaledValues()
        {
            m_bFireValueChanged = false;
            // Writes the base's double properties, not this type's hiding integers; the range goes
            // in before Value.
            base.Minimum = Scale(Minimum);
            base.Maximum = Scale(Maximum);
            Value = Scale(FeedbackValue);
            m_bFireValueChanged = true;
        }

        private double Scale(int value)
        {
            return (double)IntegerDoubleConverter.Convert(value, typeof(double), null, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Any change to Minimum, Maximum or FeedbackValue rescales all three, not only the one
        /// that changed.
        /// </summary>
        private static void OnScaledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VelranexNumericSpinner)d).ShowScaledValues();
        }
    }
}
