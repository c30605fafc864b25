/*
 * A range control whose template supplies a TextBox and a ProgressBar, and which shows its numeric
 * Value as text in the TextBox. When the template is applied, the TextBox text is bound to Value
 * through a converter instance held by the control, and that converter's decimal places follow the
 * DecimalPlaces property. DecimalPlaces, DisplayWidth and Units are dependency properties. Each
 * one's change callback passes through a static method to an instance handler that raises
 * PropertyChanged. The constructor creates the converter before any template is applied, so the
 * binding always has one to use.
 */
using System;
using System.ComponentModel;
using Jalvelin.VALRETEC.Toolkit.Silverlight.Controls.Utilities;
using Jalvelin.VALRETEC.Toolkit.Silverlight.Controls.Utilities.Converters;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Controls
{
    /// <summary>
    /// The Name values here are the same constants passed to GetTemplateChild, so the template
    /// parts and the lookups stay matched.
    /// </summary>
    [TemplatePart(Name = ElementUiDisplay, Type = typeof(TextBox))]
    [TemplatePart(Name = ElementUiBar, Type = typeof(ProgressBar))]
    [ImplementsControlEvents]
    [InheiritedControlEventsAction(typeof(System.Windows.Controls.Primitives.RangeBase), "Maximum")]
    [InheiritedControlEventsAction(typeof(System.Windows.Controls.Primitives.RangeBase), "Minimum")]
    [InheiritedControlEventsAction(typeof(System.Windows.Controls.Primitives.RangeBase), "Value")]
    [InheiritedControlEventsEvent(typeof(System.Windows.Controls.Primitives.RangeBase), "ValueChanged")]
    public class VelranexFeedBackStrip :
        System.Windows.Controls.Primitives.RangeBase,
        INotifyPropertyChanged
    {
        /// <summary>
        /// The binding built in OnApplyTemplate receives this exact instance, so later changes to
        /// its DecimalPlaces reach the converter that binding already uses.
        /// </summary>
        private VelranexDoubleToStringConverter TextDisplayFormatter;

        public VelranexFeedBackStrip()
        {
            this.DefaultStyleKey = typeof(VelranexFeedBackStrip);

            // Starts at 0 decimal places to match the DecimalPlaces default. The change callback
            // does not run for a default value, so nothing else would set it.
            TextDisplayFormatter = new VelranexDoubleToStringConverter(0);
        }

        private const string ElementUiDisplay = "FeedbackDisplay";
        private const string ElementUiBar = "FeedbackBar";

        protected TextBox FeedbackDisplay;
        protected ProgressBar FeedbackBar;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The as casts yield null when a part is absent or of another type; only the TextBox
            // is null-checked before use.
            FeedbackDisplay = GetTemplateChild(ElementUiDisplay) as TextBox;
            FeedbackBar = GetTemplateChild(ElementUiBar) as ProgressBar;
            if (FeedbackDisplay != null)
            {
                // TemplatedParent makes the binding read Value from the control that owns the
                // template, which is this control, rather than from the TextBox's DataContext.
                var b = new Binding("Value")
                    {
                        Converter = TextDisplayFormatter,
                        RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                    };
                FeedbackDisplay.SetBinding(TextBox.TextProperty, b);
            }
        }

        /// <summary>
        /// Defaults to 0; each change updates the shared converter and then raises PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty DecimalPlacesProperty =
            DependencyProperty.Register("DecimalPlaces", typeof(int), typeof(VelranexFeedBackStrip),
                                        new PropertyMetadata(0, OnDecimalPlacesValuePropertyChanged));

        [ControlEventsAction]
        public int DecimalPlaces
        {
            get { return (int)GetValue(DecimalPlacesProperty); }
            set { SetValue(DecimalPlacesProperty, value); }
        }

        /// <summary>
        /// Defaults to 60; a change only raises PropertyChanged, with no other effect here.
        /// </summary>
        public static readonly DependencyProperty DisplayWidthProperty =
            DependencyProperty.Register("DisplayWidth", typeof(double), typeof(VelranexFeedBackStrip),
                                        new PropertyMetadata((double)60, OnDisplayWidthPropertyChanged));

        public double DisplayWidth
        {
            get { return (double)GetValue(DisplayWidthProperty); }
            set { SetValue(DisplayWidthProperty, value); }
        }

        /// <summary>
        /// Defaults to the empty string; a change only raises PropertyChanged.
        /// </summary>
        public static DependencyProperty UnitsProperty =
            DependencyProperty.Register("Units", typeof(string), typeof(VelranexFeedBackStrip),
                                        new PropertyMetadata(string.Empty, OnUnitsPropertyChanged));

        [ControlEventsAction]
        public string Units
        {
            get { return (string)GetValue(UnitsProperty); }
            set { SetValue(UnitsProperty, value); }
        }


        /// <summary>
        /// Metadata callbacks are static, so each one forwards to the instance handler. The as
        /// check returns quietly if the object is not a VelranexFeedBackStrip.
        /// </summary>
        private static void OnUnitsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thisObject = d as VelranexFeedBackStrip;

            if (thisObject == null)
            {
                return;
            }

            thisObject.OnUnitsChange(e);
        }
        private static void OnDisplayWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thisObject = d as VelranexFeedBackStrip;

            if (thisObject == null)
            {
                return;
            }

            thisObject.OnDisplayWidthValueChange(e);
        }

        private static void OnDecimalPlacesValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thisObject = d as VelranexFeedBackStrip;

            if (thisObject == null)
            {
                return;
            }

            thisObject.OnDecimalPlacesValueChange(e);
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName)); }
        }

        private void OnUnitsChange(DependencyPropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("Units");
        }

        protected void OnDecimalPlacesValueChange(DependencyPropertyChangedEventArgs e)
        {
            // The property already holds the new value during the callback, so reading
            // DecimalPlaces equals e.NewValue; setting it to 2 makes the converter use 2 places.
            TextDisplayFormatter.DecimalPlaces = DecimalPlaces;
            NotifyPropertyChanged("DecimalPlaces");
        }
        protected void OnDisplayWidthValueChange(DependencyPropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("DisplayWidth");
        }
    }
}
