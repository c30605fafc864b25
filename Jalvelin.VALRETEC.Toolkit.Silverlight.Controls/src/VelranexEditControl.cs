/*
 * Extends TextBox so that typed text is committed to the Value property when Enter is released.
 * The constructor binds Text two-way to Value, so setting Value also updates the displayed text.
 * Each Value change raises PropertyChanged at once and ValueChanged later through the dispatcher.
 * Changes that come from FeedbackValue write Value with m_bFireValueChanged cleared, so that path
 * raises no ValueChanged. A cancel button taken from the template copies Value back into Text and
 * raises Click, and its style follows CancelButtonStyle through a binding.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Jalvelin.VALRETEC.Toolkit.Silverlight.Controls.Utilities;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Controls
{
    [ImplementsControlEvents]
    [TemplatePart(Name = ElementUiContentCancelEdit, Type = typeof(ButtonBase))]
    public class VelranexEditControl : TextBox, INotifyPropertyChanged
    {
        #region Dependency Properties

        /// <summary>
        /// Value holds the committed text; its change callback raises PropertyChanged and the
        /// ValueChanged event.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
               DependencyProperty.Register("Value", typeof(string), typeof(VelranexEditControl),
               new PropertyMetadata(string.Empty, OnValuePropertyChanged));

        /// <summary>
        /// Writing this property copies it into Value without raising ValueChanged; see
        /// OnFeedbackValueChange.
        /// </summary>
        public static readonly DependencyProperty FeedbackValueProperty =
               DependencyProperty.Register("FeedbackValue", typeof(string), typeof(VelranexEditControl),
               new PropertyMetadata(string.Empty, OnFeedbackValuePropertyChanged));

        public static readonly DependencyProperty CancelButtonStyleProperty =
               DependencyProperty.Register("CancelButtonStyle", typeof(Style), typeof(VelranexEditControl),
               new PropertyMetadata(null, CancelButtonContentStylePropertyChanged));

        /// <summary>
        /// Forwards to the instance method so that the instance can raise its own PropertyChanged.
        /// </summary>
        private static void CancelButtonContentStylePropertyChanged(DependencyObject d, 
            DependencyPropertyChangedEventArgs e)
        {
            VelranexEditControl txt = d as VelranexEditControl;
            if (d == null)
                return;

            txt.OnCancelButtonStyleChange(e);
           
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VelranexEditControl txt = d as VelranexEditControl;
            if (d == null)
                return;

            txt.OnValueChange(e);
        }

        private static void OnFeedbackValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VelranexEditControl txt = d as VelranexEditControl;
            if (d == null)
                return;

            txt.OnFeedbackValueChange(e);
        }

        #endregion Dependency Properties

        #region INotifyPropertyChanged Handling
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion INotifyPropertyChanged Handling

        #region Element name constants

        private const string ElementUiContentCancelEdit = "ContentCancelEdit";

        #endregion Element name constants

        #region Event Handlers

        /// <summary>
        /// Drops the uncommitted edit by copying Value back into Text; a null Value clears the box.
        /// </summary>
        protected virtual void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            if (Value != null)
                Text = Value;
            else
                Text = string.Empty;

            // Click is raised with this control as the sender, not the button.
            NotifyClickEvent(this, e);
        }

        protected void OnValueChange(DependencyPropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("Value");

            // PropertyChanged above is raised whatever the flag says; the flag only holds back
            // ValueChanged.
            if (null != ValueChanged)
            {
                if(m_bFireValueChanged)
                {
                    // The handler and the new value are captured now, so the queued call reports
                    // this change's value even if Value changes again before it runs.
                    GenericEventHandler<string> handler = ValueChanged;
                    string newValue = (string)e.NewValue;
                    // BeginInvoke queues the call, so handlers run after the code that set Value
                    // has returned.
                    this.Dispatcher.BeginInvoke(new Action(()=>handler(this, 
                        new ValueChangedEventArgs<string>(newValue))));
                }
            }
        }

        protected void OnFeedbackValueChange(DependencyPropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("FeedbackValue");
            // OnValueChange reads the flag synchronously while Value is being set, before anything
            // is queued, so clearing it just around this assignment is enough. If FeedbackValue
            // equals the current Value, the change callback does not run.
            m_bFireValueChanged = false;
            Value = FeedbackValue;
            m_bFireValueChanged = true;
        }

        protected void OnCancelButtonStyleChange(DependencyPropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("CancelButtonStyle");
        }
        
        #endregion Event Handlers

        #region Overrides

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Enter commits the current Text to Value, which in turn raises ValueChanged.
            if (e.Key == Key.Enter)
            {
                if (Text != null)
                    Value = Text;
            }

            // The base handler runs after the commit.
            base.OnKeyUp(e);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The part is optional: if the template has no ButtonBase with this name, no style,
            // binding or click handler is set up.
            ButtonBase btn = GetTemplateChild(ElementUiContentCancelEdit) as ButtonBase;

            if (null != btn)
            {
                // The resource style is only a fallback; a style set before the template is
                // applied is kept.
                if (CancelButtonStyle == null)
                    this.CancelButtonStyle = VelranexUiControlResources.Resources["VelranexCloseCancelButton"] as Style;

                // A one-way binding to this control keeps the button's style in step with later
                // CancelButtonStyle changes.
                Binding binding = new Binding("CancelButtonStyle")
                {
                    Source = this,
                    Mode = BindingMode.OneWay
                };

                btn.SetBinding(StyleProperty, binding);

                // Each template application attaches the handler to that template's button.
                btn.Click += (sender, e) => OnCancelButtonClick(sender, e);
            }
        }
        
        #endregion Overrides

        #region Events

        [ControlEventsEvent]
        public event GenericEventHandler<string> ValueChanged;

        [ControlEventsEvent]
        public event RoutedEventHandler Click;

        #endregion Events

        [ControlEventsAction]
        public string FeedbackValue
        {
            get { return (string)GetValue(FeedbackValueProperty); }
            set { SetValue(FeedbackValueProperty, value); }
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Style CancelButtonStyle
        {
            get { return (Style)GetValue(CancelButtonStyleProperty); }
            set { SetValue(CancelButtonStyleProperty, value); }
        }

        /// <summary>
        /// True except while OnFeedbackValueChange writes Value; OnValueChange checks it.
        /// </summary>
        protected bool m_bFireValueChanged;

        public VelranexEditControl()
        {
            // Uses the TextBox default style key, so the cancel part exists only when an applied
            // template supplies it.
            this.DefaultStyleKey = typeof(TextBox);
            m_bFireValueChanged = true;

            // Binding Text to the control's own Value means that setting Value, including through
            // FeedbackValue, updates the visible text.
            Binding valueBinding = new Binding("Value") { Source = this, Mode = BindingMode.TwoWay };
            this.SetBinding(TextProperty, valueBinding);
        }

        protected void NotifyClickEvent(object sender, RoutedEventArgs e)
        {
            if (null != Click)
            {
                Click(sender, e);
            }
        }
    }
}
