/*
 * Models a bounded integer parameter. Update keeps the minimum, maximum, decimal places, units and
 * raw value in step with the device, raising a notification for each changed field, and then
 * RangeChanged once if either bound moved. The display value is the raw integer divided by ten to
 * the power of Decimal. ChangeValueCommand is executable only while the value lies inside the
 * inclusive range, and SetValue and CheckIfExecutable recompute this after every value or range
 * change. UI requests go to the device manager either as an absolute value or, through
 * AdjustValueCommand, as a step of one.
 */
using System;
using System.Windows.Input;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Parameters
{
    public class ParameterRange : Parameter, IParameterRange
    {
        protected int _minimum;
        protected int _maximum;
        protected int _decimal;
        protected string _units;
        protected ICommand _adjustValueCommand;

        internal ParameterRange()
        {
            _adjustValueCommand = new DelegateCommand<object>(this.OnAdjustValueCommand);
        }

        #region Public Properties

        public int Minimum
        {
            get { lock (Access) { return _minimum; } }
        }

        public int Maximum
        {
            get { lock (Access) { return _maximum; } }
        }

        public int Decimal
        {
            get { lock (Access) { return _decimal; } }
        }

        public string Units
        {
            get { lock (Access) { return _units; } }
        }

        public ICommand AdjustValueCommand
        {
            get { lock (Access) { return _adjustValueCommand; } }
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// A null argument is ignored; any other must be a boxed int or the cast throws. 0 assigns
        /// a step of +1 and 1 a step of -1, both with the third Assign argument true; other numbers
        /// do nothing.
        /// </summary>
        internal void OnAdjustValueCommand(object parameter)
        {
            if (parameter == null)
            {
                return;
            }

            int adjustment = (int)parameter;

            switch (adjustment)
            {
                case (0): // Increment
                    {
                        DeviceManager.Instance.Assign(_uri, 1, true);
                        break;
                    }
                case (1): // Decrement
                    {
                        DeviceManager.Instance.Assign(_uri, -1, true);
                        break;
                    }
            }
        }

        /// <summary>
        /// Sends the argument only when it differs from the current value, with both read through
        /// as int?. An argument that is not an int reads as null, so it is sent unless the current
        /// value is also null.
        /// </summary>
        internal override void OnChangeValueCommand(object parameter)
        {
            lock (Access)
            {
                if (parameter == null)
                {
                    return;
                }
                else if (parameter as int? != _value as int?)
                {
                    DeviceManager.Instance.Assign(_uri, parameter);
                }
            }
        }

        internal override void Update(string uri, PropertyDictionary properties, bool bForceUpdate = false)
        {
            lock (Access)
            {
                // Runs first, so the common fields are current before the range and the value are
                // processed.
                base.Update(uri, properties);

                bool bRaiseRangeChanged = false;

                // Maximum
                int maximum;
                if (properties.TryGetValue<int>(BindingDictionary.ParameterRange.Maximum, out maximum))
                {
                    if (maximum != _maximum)
                    {
                        bRaiseRangeChanged = true;
                    }
                }
                else
                {
                    // A missing bound falls back to the stored one, so the check below always
                    // compares a complete pair.
                    maximum = this._maximum;
                }

                // Minimum
                int minimum;
                if (properties.TryGetValue<int>(BindingDictionary.ParameterRange.Minimum, out minimum))
                {
                    if (minimum != _minimum)
                    {
                        bRaiseRangeChanged = true;
                    }
                }
                else
                {
                    minimum = this._minimum;
                }

                // Check Min-Max Range
                if (bRaiseRangeChanged == true)
                {
                    // Example: min 5 with max -1 sets max to Int32.MaxValue, giving 5..2147483647;
                    // min 10 with max 3 logs a warning and swaps them to 3..10.
                    if (minimum > maximum)
                    {
                        if (maximum < 0)
                        {
                            maximum = Int32.MaxValue;
                        }
                        else
                        {
                            Log.Write(LogDictionary.Category.Warning, String.Format("Invalid min-max range, swapping min-max values. Uri({0}), Min({1}), Max({2}), Value({3})", uri, minimum, maximum, _value));

                            int tmp = minimum;
                            minimum = maximum;
                            maximum = tmp;
                        }
                    }

                    // Compares the old minimum with the new maximum before the fields are
                    // overwritten, to choose the notification order. Going from 50..100 to 0..10,
                    // the old minimum 50 exceeds 10, so Minimum is raised first, and a target that
                    // applies each change in turn passes through 0..100 rather than 50..10. Going
                    // from 0..10 to 50..100 raises Maximum first and also passes through 0..100.
                    bool minIsBiggerThanMax = (_minimum > maximum);

                    this._maximum = maximum;
                    this._minimum = minimum;

                    // Executability is checked against the new bounds even when no value arrives
                    // in this update.
                    CheckIfExecutable();
                    if (minIsBiggerThanMax == true)
                    {
                        NotifyPropertyChanged(BindingDictionary.ParameterRange.Minimum);
                        NotifyPropertyChanged(BindingDictionary.ParameterRange.Maximum);
                    }
                    else
                    {
                        NotifyPropertyChanged(BindingDictionary.ParameterRange.Maximum);
                        NotifyPropertyChanged(BindingDictionary.ParameterRange.Minimum);
                    }
                }

                // Decimal
                int decimalValue;
                if (properties.TryGetValue<int>(BindingDictionary.ParameterRange.Decimal, out decimalValue))
                {
                    if (decimalValue != _decimal)
                    {
                        _decimal = decimalValue;
                        NotifyPropertyChanged(BindingDictionary.ParameterRange.Decimal);
                        // The scaling changed, so the display value is announced again. The cached
                        // display value is recalculated from the current raw value first.
                        _displayValue = ((double)Convert.ToInt64(_value) / Math.Pow(10, _decimal));
                        NotifyPropertyChanged(BindingDictionary.Parameter.DisplayValue);
                    }
                }

                // Value
                int value;
                // A forced update calls SetValue even for an unchanged integer and repeats its
                // notifications. Otherwise a null current value always counts as different.
                if (properties.TryGetValue<int>(BindingDictionary.Parameter.Value, out value))
                {
                    if (bForceUpdate)
                    {
                        SetValue(value);
                    }
                    else if ((int ?)value != _value as int ?)
                    {
                        SetValue(value);
                    }
                }

                // Units
                string units;
                if (properties.TryGetValue(BindingDictionary.ParameterRange.Units, out units) && units != _units)
                {
                    _units = units;
                    NotifyPropertyChanged(BindingDictionary.ParameterRange.Units);
                }

                // Raised last, after the value and units, so a handler sees the whole update
                // applied.
                if (bRaiseRangeChanged)
                {
                    NotifyPropertyChanged(BindingDictionary.ParameterRange.RangeChanged);
                }
            }
        }
        #endregion Internal / Protected

        #region Private Methods

        /// <summary>
        /// Example: raw 1234 with Decimal 2 displays 12.34, and with Decimal 0 it displays 1234.0.
        /// A null value displays as 0, because Convert.ToInt64 turns null into 0.
        /// </summary>
        private void SetValue(int? value)
        {
            lock (Access)
            {
                this._value = value;

                if (_decimal != 0)
                {
                    _displayValue = ((double)Convert.ToInt64(_value) / Math.Pow(10, _decimal));
                }
                else
                {
                    _displayValue = (double)Convert.ToInt64(value);
                }

                // A null or out-of-range value disables the command at once; CheckIfExecutable
                // checks the same inclusive bounds again after the notifications.
                if ((value == null) ||
                    (value < _minimum) ||
                    (value > _maximum))
                {
                    _changeValueCommand.IsExecutable = false;
                }

                NotifyPropertyChanged(BindingDictionary.Parameter.Value);
                NotifyPropertyChanged(BindingDictionary.Parameter.DisplayValue);

                this.CheckIfExecutable();
            }
        }

        private void CheckIfExecutable()
        {
            lock (Access)
            {
                var t = _value as int?;

                // Both ends are inclusive: with range 0..100, the values 0 and 100 enable the
                // command, while 101 or null disable it.
                if (t != null && t >= _minimum && t <= _maximum)
                {
                    _changeValueCommand.IsExecutable = true;
                }
                else
                {
                    _changeValueCommand.IsExecutable = false;
                }
            }
        }
        #endregion
    }
}
