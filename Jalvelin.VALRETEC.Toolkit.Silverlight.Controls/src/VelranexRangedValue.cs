using System;
using System.ComponentModel;

namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Controls
{
    #region VelranexRangedValue<T>

    /// <summary>
    /// An object with a Maximum and Minimum and current value.
    /// </summary>
    public class VelranexRangedValue<T> : INotifyPropertyChanged
    {
        #region Private Fields

        private T m_Maximum;
        private T m_Minimum;
        private T m_Value;

        #endregion Private Fields


        #region Public Properties

        /// <summary>
        /// Gets or sets the maximum value of the range.
        /// </summary>
        /// <value>The maximum value of the range.</value>
        public T Maximum
        {
            get { return m_Maximum; }
            set
            {
                // Setting an equal value raises no notification. Equals is called on the stored
                // field, so with a reference type T the field must not be null.
                if (!m_Maximum.Equals(value))
                {
                    m_Maximum = value;
                    NotifyPropertyChanged("Maximum");
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum value of the range.
        /// </summary>
        /// <value>The minimum value of the range.</value>
        public T Minimum
        {
            get { return m_Minimum; }
            set
            {
                if (!m_Minimum.Equals(value))
                {
                    m_Minimum = value;
                    NotifyPropertyChanged("Minimum");
                }
            }
        }

        /// <summary>
        /// Gets or sets the current position in the range.
        /// </summary>
        /// <value>The current position in the range.</value>
        public T Value
        {
            get { return m_Value; }
            set
            {
                if (!m_Value.Equals(value))
                {
                    m_Value = value;
                    NotifyPropertyChanged("Value");
                }
            }
        }


        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VelranexRangedValue&lt;T&gt;"/> class.
        /// </summary>
        public VelranexRangedValue()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="VelranexRangedValue&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="max">The maximum value of the range.</param>
        /// <param name="min">The minimum value of the range.</param>
        public VelranexRangedValue(T max, T min)
        {
            // Value keeps default(T), for example 0 when T is int.
            m_Maximum = max;
            m_Minimum = min;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VelranexRangedValue&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="max">The maximum value of the range.</param>
        /// <param name="min">The minimum value of the range.</param>
        /// <param name="value">The current position in the range.</param>
        public VelranexRangedValue(T max, T min, T value)
        {
            m_Maximum = max;
            m_Minimum = min;
            m_Value = value;
        }

        #endregion Constructors

        #region PropertyChanged

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion PropertyChanged

        #region NotifyPropertyChanged()

        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion NotifyPropertyChanged()

        #region ValidateValueRange()

        /// <summary>
        /// Limits the given value to the range between Minimum and Maximum.
        /// </summary>
        /// <param name="val">The value to limit.</param>
        /// <returns>The value, or the bound it exceeded.</returns>
        /// <exception cref="System.NullReferenceException"></exception>
        protected T ValidateValueRange(T val)
        {
            // The setters never clamp. Subclasses call this to bound a value, and it does not
            // check that Minimum is at most Maximum.
            var v = val as IComparable<T>;

            // A T that does not implement IComparable<T> makes every call throw, whatever the
            // value.
            if (v == null)
            {
                // Not supported
                throw new NullReferenceException("Type is not Comparable");
            }

            // With Minimum 0 and Maximum 10, -3 returns 0, 12 returns 10 and 5 returns 5. Minimum
            // is checked first, so if Minimum exceeds Maximum, a value below Minimum returns
            // Minimum.
            if (v.CompareTo(Minimum) < 0) { return Minimum; }
            if (v.CompareTo(Maximum) > 0) { return Maximum; }

            return val;
        }
        #endregion ValidateValueRange()
    }

    #endregion VelranexRangedValue<T>
}
