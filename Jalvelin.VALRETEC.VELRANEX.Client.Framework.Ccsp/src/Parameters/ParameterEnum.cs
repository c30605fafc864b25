/*
 * Models a parameter whose value is one entry of a list. The device sends label texts, the enabled
 * indices and the selected integer, and Update combines them into KeyedString items and the
 * matching selected item. BuildItemsAndNotify rebuilds the items once both arrays are known, and
 * SetEnumValueAndNotify then finds the item whose key equals IntValue and publishes it as Value
 * and DisplayValue. A UI selection is not stored locally: OnChangeValueCommand sends its key to
 * the device manager, and _intValue is written only in Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Parameters
{
    public class ParameterEnum : Parameter, IParameterEnum, IComparable<IParameterEnum>, IComparable
    {
        protected KeyedString[] _items;
        protected int[] _enumEnable;
        protected string[] _enumLabels;
        /// <summary>
        /// -1 means no integer has arrived yet; SetEnumValueAndNotify does nothing while it holds
        /// -1.
        /// </summary>
        protected int _intValue = -1;

        internal ParameterEnum() { }

        #region Properties

        public int IntValue
        {
            get { lock (Access) { return _intValue; } }
        }

        public IEnumerable<IParameterKeyedString> Items
        {
            get { lock (Access) { return _items; } }
        }

        public IEnumerable<int> EnumEnable
        {
            get { lock (Access) { return _enumEnable; } }
        }

        public IEnumerable<string> EnumLabels
        {
            get { lock (Access) { return _enumLabels; } }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Returns without action when the argument equals the current value by KeyedString
        /// equality. For ListBox or None, a KeyedString argument has its key assigned on the device
        /// and other types are ignored. For RadioButton the argument is not used: when more than
        /// one index is enabled, the key of the item at index EnumEnable.Length - 1 is assigned.
        /// </summary>
        internal override void OnChangeValueCommand(object parameter)
        {
            lock (Access)
            {
                if (parameter as KeyedString == _value as KeyedString)
                {
                    return;
                }
                else if (_preferControlType == ControlType.ListBox || _preferControlType == ControlType.None)
                {
                    var k = parameter as KeyedString;

                    if (k != null)
                    {
                        DeviceManager.Instance.Assign(_uri, k.Key);
                    }
                }
                else if (_preferControlType == ControlType.RadioButton)
                {
                    if (_enumEnable.Length > 1)
                    {
                        DeviceManager.Instance.Assign(_uri, _items[_enumEnable.Length - 1].Key);
                    }
                }
            }
        }
        #endregion

        #region IComparable

        /// <summary>
        /// Any argument that is not a ParameterEnum, null included, throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            var p = obj as ParameterEnum;

            if (p == null)
            {
                throw new ArgumentException("Invalid Type");
            }

            return this.CompareTo(p);
        }

        /// <summary>
        /// Order follows KeyedString's comparison of the two Values; when this parameter has no
        /// KeyedString value, the result is 0 whatever the other holds.
        /// </summary>
        public int CompareTo(IParameterEnum other)
        {
            var x = this.Value as KeyedString;
            if (x != null)
            {
                return x.CompareTo(other.Value as KeyedString);
            }

            return 0;
        }

        #endregion
        #region Private Methods

        internal override void Update(string uri, PropertyDictionary properties, bool bForceUpdate = false)
        {
            lock (Access)
            {
                string[] enumLabels;
                // Labels are handled before the base fields. If the stored uri is set and differs
                // from the incoming one, the method returns after rebuilding and skips the base
                // fields, the enabled indices and the value.
                if (properties.TryGetValue<string[]>(BindingDictionary.ParameterEnum.EnumLabels, out enumLabels) && enumLabels.Length > 0)
                {
                    _enumLabels = enumLabels;

                    BuildItemsAndNotify();
                    SetEnumValueAndNotify();

                    // In case of transformation, enumLabels action need to double check again and forward the notification.
                    if (!String.IsNullOrEmpty(this.Uri) && uri != this.Uri)
                    {
                        return;
                    }
                }

                base.Update(uri, properties); // isForceUpdate = false

                int[] enumEnable;
                // Empty arrays are ignored, so the last non-empty list stays in effect.
                if (properties.TryGetValue<int[]>(BindingDictionary.ParameterEnum.EnumEnable, out enumEnable) && enumEnable.Length > 0)
                {
                    _enumEnable = enumEnable;
                    BuildItemsAndNotify();
                    SetEnumValueAndNotify();
                }

                int intValue;
                if (properties.TryGetValue<int>(BindingDictionary.Parameter.Value, out intValue))
                {
                    // A forced update runs the lookup and its notifications again even when the
                    // integer is unchanged.
                    if (_intValue != intValue || bForceUpdate)
                    {
                        _intValue = intValue;
                        SetEnumValueAndNotify();
                    }
                }
            }
        }

        /// <summary>
        /// A null argument clears both fields. Otherwise both are replaced only when KeyedString's
        /// != operator reports a difference, and both then refer to the same object.
        /// </summary>
        private void SetValue(object value)
        {
            lock (Access)
            {
                if (value == null)
                {
                    _value = null;
                    _displayValue = null;
                }
                else if (_value as KeyedString != value as KeyedString)
                {
                    _value = value;
                    _displayValue = value;
                }
            }
        }

        private void BuildItemsAndNotify()
        {
            // Until both arrays have arrived, no items exist. Each enabled index picks the label
            // at that position: enabled [0, 2] with labels ["a", "b", "c"] gives items (0, "a")
            // and (2, "c"), in the order of the enabled list.
            if (_enumEnable == null || _enumLabels == null)
            {
                return;
            }

            // Clears the items and the value and raises Items, Value and DisplayValue, so bindings
            // receive the cleared state.
            Action<ParameterEnum> InvalidItems = (p) =>
                {
                    p._items = null;
                    p.SetValue(null);

                    p.NotifyPropertyChanged(BindingDictionary.ParameterEnum.Items);
                    p.NotifyPropertyChanged(BindingDictionary.Parameter.Value);
                    p.NotifyPropertyChanged(BindingDictionary.Parameter.DisplayValue);
                };

            if (_enumEnable.Length == 0 && _items != null)
            {
                InvalidItems(this);
                return;
            }

            var t = new KeyedString[_enumEnable.Length];
            try
            {
                for (int i = 0; i < _enumEnable.Length; i++)
                {
                    t[i] = new KeyedString(_enumEnable[i], _enumLabels[_enumEnable[i]]);
                }
            }
            catch (Exception e)
            {
                // An enabled index outside the label array ends up here. The error is logged, any
                // existing items and value are cleared with notifications, and the temporary array
                // is discarded.
                if (Log.CanWrite(LogDictionary.Category.Error))
                {
                    Log.Write(LogDictionary.Category.Error, String.Format("ParameterEnum:BuildItemsAndUpdate()-> Creating items: Parameter({0}), {1}", _uri, e.Message));
                }

                if (_items != null)
                {
                    InvalidItems(this);
                }

                return;
            }

            _items = t;
            NotifyPropertyChanged(BindingDictionary.ParameterEnum.Items);
        }

        private void SetEnumValueAndNotify()
        {
            if (_items == null || _intValue == -1)
            {
                return;
            }

            // When no item has IntValue as its key, FirstOrDefault gives null and SetValue clears
            // Value and DisplayValue; the three notifications are raised in both cases.
            var item = _items.FirstOrDefault(x => x.Key == _intValue);

            SetValue(item);

            NotifyPropertyChanged(BindingDictionary.ParameterEnum.IntValue);
            NotifyPropertyChanged(BindingDictionary.Parameter.Value);
            NotifyPropertyChanged(BindingDictionary.Parameter.DisplayValue);
        }
        #endregion
    }
}
