using System;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Controls.Utilities
{
    /// <summary>
    /// Handles an event that carries a control's new value.
    /// </summary>
    public delegate void GenericEventHandler<T>(object sender, ValueChangedEventArgs<T> e);

    /// <summary>
    /// The new value of a control.
    /// </summary>
    public class ValueChangedEventArgs<T> : EventArgs
    {
        public ValueChangedEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
