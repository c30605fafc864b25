// Stand-in for Xceed.Wpf.Toolkit.DoubleUpDown: only the members that the project calls, written
// from its callers. A text box shows Value in FormatString; the two buttons call OnIncrement and
// OnDecrement; typed text is taken on Enter or when the box loses focus. Value stays within
// Minimum and Maximum where they are set.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    [TemplatePart(Name = PartTextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = PartIncreaseButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PartDecreaseButton, Type = typeof(ButtonBase))]
    public class DoubleUpDown : Control
    {
        private const string PartTextBox = "PART_TextBox";
        private const string PartIncreaseButton = "PART_IncreaseButton";
        private const string PartDecreaseButton = "PART_DecreaseButton";

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double?), typeof(DoubleUpDown), new PropertyMetadata(null, OnValuePropertyChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double?), typeof(DoubleUpDown), new PropertyMetadata(null));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double?), typeof(DoubleUpDown), new PropertyMetadata(null));

        public static readonly DependencyProperty IncrementProperty =
            DependencyProperty.Register("Increment", typeof(double?), typeof(DoubleUpDown), new PropertyMetadata((double?)1d));

        public static readonly DependencyProperty FormatStringProperty =
            DependencyProperty.Register("FormatString", typeof(string), typeof(DoubleUpDown), new PropertyMetadata(string.Empty, OnFormatStringPropertyChanged));

        private TextBox _textBox;

        static DoubleUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DoubleUpDown), new FrameworkPropertyMetadata(typeof(DoubleUpDown)));
        }

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double? Minimum
        {
            get { return (double?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double? Maximum
        {
            get { return (double?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Read-only here, unlike Xceed, where Increment can be set; it stays at the registered
        /// default step of 1.
        /// </summary>
        public double? Increment
        {
            get { return (double?)GetValue(IncrementProperty); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        /// <summary>
        /// Only the two buttons step the value here; Xceed's control also steps it with the Up and
        /// Down keys and the mouse wheel.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _textBox = GetTemplateChild(PartTextBox) as TextBox;
            if (_textBox != null)
            {
                _textBox.LostFocus += (sender, e) => CommitText();
                _textBox.KeyUp += (sender, e) => { if (e.Key == Key.Enter) CommitText(); };
            }
            ButtonBase increase = GetTemplateChild(PartIncreaseButton) as ButtonBase;
            if (increase != null)
            {
                increase.Click += (sender, e) => OnIncrement();
            }
            ButtonBase decrease = GetTemplateChild(PartDecreaseButton) as ButtonBase;
            if (decrease != null)
            {
                decrease.Click += (sender, e) => OnDecrement();
            }
            UpdateText();
        }

        protected virtual void OnIncrement()
        {
            Value = (Value ?? 0) + (Increment ?? 1);
        }

        protected virtual void OnDecrement()
        {
            Value = (Value ?? 0) - (Increment ?? 1);
        }

        /// <summary>
        /// Empty here, unlike Xceed, where it raises the ValueChanged event; overrides still get
        /// the old and new values.
        /// </summary>
        protected virtual void OnValueChanged(double? oldValue, double? newValue)
        {
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            DoubleUpDown upDown = (DoubleUpDown)d;
            double? value = (double?)baseValue;
            if (value.HasValue && upDown.Minimum.HasValue && value < upDown.Minimum) return upDown.Minimum;
            if (value.HasValue && upDown.Maximum.HasValue && value > upDown.Maximum) return upDown.Maximum;
            return value;
        }

        private void CommitText()
        {
            double typed;
            if (double.TryParse(_textBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out typed))
            {
                Value = typed;
            }
            // Text that is not a number, or a number clipped to the range, is shown again as Value.
            UpdateText();
        }

        private void UpdateText()
        {
            if (_textBox != null)
            {
                _textBox.Text = Value.HasValue ? Value.Value.ToString(FormatString, CultureInfo.CurrentCulture) : string.Empty;
            }
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DoubleUpDown upDown = (DoubleUpDown)d;
            upDown.UpdateText();
            upDown.OnValueChanged((double?)e.OldValue, (double?)e.NewValue);
        }

        private static void OnFormatStringPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DoubleUpDown)d).UpdateText();
        }
    }
}
