/*
 * Fires its attached actions only for one chosen key, listening on either the KeyDown or the KeyUp
 * event of the source element. The base trigger subscribes to the event named by GetEventName.
 * OnEvent then filters the arriving arguments so that only a matching key reaches base.OnEvent.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Interactions
{
    public class KeyTrigger : EventTriggerBase<System.Windows.UIElement>
    {
        #region Properties

        #region Public Properties

        public const System.Windows.Input.Key periodKey = System.Windows.Input.Key.OemPeriod;
        /// <summary>
        /// Defaults to OemPeriod, the same key as periodKey.
        /// </summary>
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.Register("Key", typeof(Key), typeof(KeyTrigger), new PropertyMetadata(Key.OemPeriod));

        public static readonly System.Windows.DependencyProperty FiredOnProperty =
            System.Windows.DependencyProperty.Register("FiredOn", typeof(KeyTriggerFiredOn), typeof(KeyTrigger), new PropertyMetadata(KeyTriggerFiredOn.KeyDown));
        public KeyTriggerFiredOn FiredOn
        {
            get { return (KeyTriggerFiredOn)GetValue(FiredOnProperty); }
            set { SetValue(FiredOnProperty, value); }
        }

        public Key Key
        {
            get { return (Key)GetValue(KeyProperty); }
            set { SetValue(KeyProperty, value); }
        } 
        #endregion

        #endregion

        #region EventHandlers

        protected override void OnEvent(EventArgs eventArgs)
        {
            KeyEventArgs keyArgs = eventArgs as KeyEventArgs;
            // Events whose arguments aren't KeyEventArgs, or that carry another key, are dropped
            // without invoking any action.
            if (keyArgs != null && keyArgs.Key == this.Key)
            {
                base.OnEvent(eventArgs);
            }
        }      
  
        protected override string GetEventName()
        {
            switch(FiredOn)
            {
                case KeyTriggerFiredOn.KeyDown:
                    return "KeyDown";
                case KeyTriggerFiredOn.KeyUp:
                    return "KeyUp";
            }
            // Reached only for a FiredOn value outside the two enum members, which then behaves as
            // KeyDown.
            return "KeyDown"; // default
        }
        #endregion
    }
}
