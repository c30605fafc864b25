/*
 * Composes a template slider and a numeric spinner over one integer value. The control's own
 * dependency properties are the single source: OnApplyTemplate binds the spinner's range,
 * decimals, feedback and both commands to them, so the spinner executes the same commands. The
 * slider is only listened to: a move made by the user is rounded to an integer and executed on
 * ValueChangedCommand, while moves that match FeedbackValue or happen without mouse capture or
 * keyboard focus are dropped. A part missing from the template is left unwired.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Jalvelin.VALRETEC.Toolkit.Silverlight.Controls.Utilities;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Controls
{
    /// <summary>
    /// A slider with a numeric spinner beside it (SpinnerWidth wide) for an integer with
    /// DecimalPlaces implied decimals. Both show FeedbackValue. Moving the slider, or typing in
    /// the spinner, sends the new integer to ValueChangedCommand; the spin buttons send a
    /// VelranexAdjustDirection to AdjustChangedCommand.
    /// </summary>
    [TemplatePart(Name = ElementUiSlider, Type = typeof(Slider))]
    [TemplatePart(Name = ElementUiSpinner, Type = typeof(VelranexNumericSpinner))]
    [ImplementsControlEvents]
    public class VelranexFeedbackSlider : Control
    {
        /// <summary>
        /// Names of the template parts looked up in OnApplyTemplate; a template that uses other
        /// names leaves the parts null and unwired.
        /// </summary>
        private const string ElementUiSlider = "Slider";
        private const string ElementUiSpinner = "Spinner";

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(VelranexFeedbackSlider), new PropertyMetadata(0));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(VelranexFeedbackSlider), new PropertyMetadata(0));

        public static readonly DependencyProperty DecimalPlacesProperty =
            DependencyProperty.Register("DecimalPlaces", typeof(int), typeof(VelranexFeedbackSlider), new PropertyMetadata(0));

        public static readonly DependencyProperty FeedbackValueProperty =
            DependencyProperty.Register("FeedbackValue", typeof(int), typeof(VelranexFeedbackSlider), new PropertyMetadata(0));

        /// <summary>
        /// Defaults to NaN, which Silverlight layout treats as an automatic width.
        /// </summary>
        public static readonly DependencyProperty SpinnerWidthProperty =
            DependencyProperty.Register("SpinnerWidth", typeof(double), typeof(VelranexFeedbackSlider), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty ValueChangedCommandProperty =
            DependencyProperty.Register("ValueChangedCommand", typeof(ICommand), typeof(VelranexFeedbackSlider), new PropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty AdjustChangedCommandProperty =
            DependencyProperty.Register("AdjustChangedCommand", typeof(ICommand), typeof(VelranexFeedbackSlider), new PropertyMetadata(default(ICommand)));

        /// <summary>
        /// Set in OnApplyTemplate and null if the template lacks the part; OnSliderValueChanged
        /// reads Slider's focus and capture state.
        /// </summary>
        protected Slider Slider;
        protected VelranexNumericSpinner Spinner;

        public VelranexFeedbackSlider()
        {
            // Picks the default style keyed by this type; its template is expected to hold the
            // Slider and Spinner parts.
            this.DefaultStyleKey = typeof(VelranexFeedbackSlider);
        }

        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        [ControlEventsAction]
        public int DecimalPlaces
        {
            get { return (int)GetValue(DecimalPlacesProperty); }
            set { SetValue(DecimalPlacesProperty, value); }
        }

        [ControlEventsAction]
        public int FeedbackValue
        {
            get { return (int)GetValue(FeedbackValueProperty); }
            set { SetValue(FeedbackValueProperty, value); }
        }

        public double SpinnerWidth
        {
            get { return (double)GetValue(SpinnerWidthProperty); }
            set { SetValue(SpinnerWidthProperty, value); }
        }

        public ICommand ValueChangedCommand
        {
            get { return GetValue(ValueChangedCommandProperty) as ICommand; }
            set { SetValue(ValueChangedCommandProperty, value); }
        }

        public ICommand AdjustChangedCommand
        {
            get { return GetValue(AdjustChangedCommandProperty) as ICommand; }
            set { SetValue(AdjustChangedCommandProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each part is optional: its wiring is skipped when the template has no element of
            // that name or the element has another type.
            Slider = GetTemplateChild(ElementUiSlider) as Slider;
            if (Slider != null)
            {
                Slider.ValueChanged += OnSliderValueChanged;
            }

            Spinner = GetTemplateChild(ElementUiSpinner) as VelranexNumericSpinner;
            if (Spinner != null)
            {
                // Bound by property, not by name: the spinner's integer Minimum and Maximum hide
                // the base spinner's.
                Bind(Spinner, VelranexNumericSpinner.MinimumProperty, MinimumProperty);
                Bind(Spinner, VelranexNumericSpinner.MaximumProperty, MaximumProperty);
                Bind(Spinner, VelranexNumericSpinner.DecimalPlacesProperty, DecimalPlacesProperty);
                Bind(Spinner, VelranexNumericSpinner.FeedbackValueProperty, FeedbackValueProperty);
                Bind(Spinner, VelranexNumericSpinner.ValueChangedCommandProperty, ValueChangedCommandProperty);
                Bind(Spinner, VelranexNumericSpinner.AdjustChangedCommandProperty, AdjustChangedCommandProperty);
            }
        }

        private void Bind(DependencyObject target, DependencyProperty targetProperty, DependencyProperty sourceProperty)
        {
            // Uses the default binding mode, one-way in Silverlight, so the spinner follows this
            // control's values and never writes them back; a spinner edit reaches the outside only
            // through the commands.
            BindingOperations.SetBinding(target, targetProperty, new Binding { Source = this, Path = new PropertyPath(sourceProperty) });
        }

        private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only the user's moves are sent: a change from FeedbackValue, or from a new range
            // while the user is not on the slider, is not.
            int value = (int)Math.Round(e.NewValue);
            // Math.Round rounds halves to even: 12.5 becomes 12 and 13.5 becomes 14. Capture or
            // focus anywhere inside the slider counts, so dragging the thumb or using the arrow
            // keys both pass.
            if (value == FeedbackValue || !(Slider.IsMouseCaptureWithin || Slider.IsKeyboardFocusWithin))
            {
                return;
            }
            // The integer goes to the command boxed as an int; CanExecute is asked with the same
            // value, and nothing happens when no command is bound.
            if (ValueChangedCommand != null && ValueChangedCommand.CanExecute(value))
            {
                ValueChangedCommand.Execute(value);
            }
        }
    }
}
