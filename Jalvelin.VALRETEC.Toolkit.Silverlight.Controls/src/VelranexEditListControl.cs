/*
 * Keeps an AutoCompleteBox's Text and a string Value in step and reports edits through
 * ValueChanged. Text flows into Value when focus leaves or Enter is released. FeedbackValue is the
 * path for values set from outside: it updates Value while m_bFireValueChanged is cleared, so no
 * ValueChanged is queued. PropertyChanged is raised for both properties on every change.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Jalvelin.VALRETEC.Toolkit.Silverlight.Controls.Utilities;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Controls
{
    /// <summary>
    /// AutoCompleteBox whose Text is two-way bound to Value, like VelranexEditControl: Enter or
    /// focus loss publishes Text as Value and queues ValueChanged, and FeedbackValue sets Value
    /// without raising ValueChanged.
    /// </summary>
    [ImplementsControlEvents]
    public class VelranexEditListControl : AutoCompleteBox, INotifyPropertyChanged
    {
        public static readonly DependencyProperty ValueProperty =
               DependencyProperty.Register("Value", typeof(string), typeof(VelranexEditListControl),
               new PropertyMetadata(string.Empty, OnValuePropertyChanged));

        public static readonly DependencyProperty FeedbackValueProperty =
               DependencyProperty.Register("FeedbackValue", typeof(string), typeof(VelranexEditListControl),
               new PropertyMetadata(string.Empty, OnFeedbackValuePropertyChanged));

        /// <summary>
        /// True except while OnFeedbackValueChange runs; OnValueChange reads it at the moment of
        /// the change, not when the queued event runs.
        /// </summary>
        protected bool m_bFireValueChanged;

        public VelranexEditListControl()
        {
            m_bFireValueChanged = true;

            // Binding Text to the control's own Value with a LostFocus trigger means typing does
            // not change Value key by key.
            Binding valueBinding = new Binding("Value") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            this.SetBinding(TextProperty, valueBinding);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [ControlEventsEvent]
        public event GenericEventHandler<string> ValueChanged;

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

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter publishes Text at once instead of waiting for focus loss; setting the same
                // text again changes nothing, so no event is raised.
                if (Text != null)
                    Value = Text;
            }

            base.OnKeyUp(e);
        }

        protected void OnValueChange(DependencyPropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("Value");

            if (null != ValueChanged && m_bFireValueChanged)
            {
                // The event is queued on the dispatcher and reads Value when it runs, so two quick
                // changes both report the latest Value.
                this.Dispatcher.BeginInvoke(new Action(() => ValueChanged(this,
                    new ValueChangedEventArgs<string>(this.Value))));
            }
        }

        protected void OnFeedbackValueChange(DependencyPropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("FeedbackValue");
            m_bFireValueChanged = false;
            // If FeedbackValue equals the current Value no change callback runs at all; either way
            // the flag is set back to true afterwards.
            Value = FeedbackValue;
            m_bFireValueChanged = true;
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Callbacks for a DependencyObject that is not this control are ignored.
            VelranexEditListControl list = d as VelranexEditListControl;
            if (list == null)
                return;

            list.OnValueChange(e);
        }

        private static void OnFeedbackValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VelranexEditListControl list = d as VelranexEditListControl;
            if (list == null)
                return;

            list.OnFeedbackValueChange(e);
        }
    }
}
