/*
 * Binds the alarm settings of one or more devices to the UI: each control keeps a property name,
 * its current URI and a map of URIs that form its group. Update is called with a URI and a
 * PropertyDictionary; it moves the control to that URI within the map, reads the value (and, for
 * enums, the enable and label arrays) and raises change notifications. The enum and numeric Value
 * setters do not store the new value; they send it through DeviceManager.Instance.Assign to every
 * URI in the map, so the shown value changes only when a later Update brings it back. The boolean
 * setter only stores and notifies.
 */
using System;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using System.Collections.Generic;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls
{
    public abstract class AlarmControl : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Keys are the device URIs that receive writes; every entry is added with false, and the
        /// flag is not read in this file.
        /// </summary>
        protected Dictionary<string, bool> _groupControlMap = new Dictionary<string, bool>();
        protected string _propertyName;
        protected string _uri;

        public Dictionary<string, bool> GroupControlMap
        {
            get { return _groupControlMap; }
        }

        public string PropertyName
        {
            get { return _propertyName; }
        }

        /// <summary>
        /// With keepItsOwnUri, the map shrinks to the current URI alone, which must be non-null
        /// because Dictionary.Add rejects a null key. Otherwise the map is emptied and _uri is
        /// forgotten, so the next Update adds its URI again.
        /// </summary>
        public void ClearGroupControlList(bool keepItsOwnUri = true)
        {
            _groupControlMap.Clear();
            if (keepItsOwnUri)
            {
                _groupControlMap.Add(_uri, false);
            }
            else
            {
                _uri = null;
            }
        }

        /// <summary>
        /// Null URIs and URIs already present are ignored.
        /// </summary>
        public void AddGroupControlList(string uri)
        {
            if (uri == null)
                return;
            if (_groupControlMap.ContainsKey(uri) == false)
            {
                _groupControlMap.Add(uri, false);
            }
        }

        /// <summary>
        /// Swaps oldUri for newUri, as Update does when the control moves to another URI, and
        /// leaves the other group members in place. oldUri may be null, as on the first Update, but
        /// newUri must not be, because ContainsKey throws on a null key.
        /// </summary>
        public void AddGroupControlList(string oldUri, string newUri)
        {
            if (oldUri != null && _groupControlMap.ContainsKey(oldUri))
            {
                _groupControlMap.Remove(oldUri);
            }

            if (_groupControlMap.ContainsKey(newUri) == false)
            {
                _groupControlMap.Add(newUri, false);
            }
        }

        /// <summary>
        /// Called with the control's URI and the latest properties; a null dictionary only updates
        /// the URI.
        /// </summary>
        public abstract void Update(string uri, PropertyDictionary properties);
    }
   
    public class AlarmControlEnum : AlarmControl
    {
        public enum ValueChangeHint
        {
            EnabledIndex,
            EnabledLabel
        }

        /// <summary>
        /// Pairs a label with its enable value; ToString returns the label, which is what a list
        /// bound to Items shows by default.
        /// </summary>
        private class KeyedString 
        {
            public int Key;
            public string Str;

            public KeyedString(int key, string str)
            {
                Key = key;
                Str = str;
            }

            public override string ToString()
            {
                return Str;
            }
        }

        private KeyedString _value;
        private KeyedString[] _items = null;
        private int[] _enable = null;
        private string[] _labels = null;
        private ValueChangeHint _valueChangeHint;

        public Object Value
        {
            get { return _value; }
            set
            {
                // Writes happen only once the control has a URI and a property name, and only for
                // a non-null KeyedString whose key differs from the current selection. _value
                // itself stays as it is until Update reads the new value back.
                if ((_uri != null) && (_propertyName != null) && (value != null) && ((_value == null || (value as KeyedString).Key != _value.Key)))

                {
                    foreach (KeyValuePair<string, bool> kvp in _groupControlMap)
                    {
                        // Example with enable [2,5] and labels "0","10","20","30","40","50": the
                        // items are (2,"20") and (5,"50"). Picking the second sends 5 under
                        // EnabledIndex and Int32.Parse(_labels[5]) = 50 under EnabledLabel; the
                        // parse throws if that label is not numeric.
                        switch (_valueChangeHint)
                        {
                            case ValueChangeHint.EnabledIndex:
                                DeviceManager.Instance.Assign(kvp.Key, (value as KeyedString).Key, false, _propertyName);
                                break;
                            case ValueChangeHint.EnabledLabel:
                                DeviceManager.Instance.Assign(kvp.Key, Int32.Parse(_labels[(value as KeyedString).Key]), false, _propertyName);
                                break;
                        }
                    }
                }
            }
        }

        public System.Collections.IEnumerable Items
        {
            get { return _items; }
        }

        public AlarmControlEnum(string propertyName, ValueChangeHint hint)
        {
            _propertyName = propertyName;
            _valueChangeHint = hint;
        }

        public override void Update(string uri, PropertyDictionary properties)
        {
            if (_uri != uri)
            {
                AddGroupControlList(_uri, uri);
                _uri = uri;
            }

            if (properties == null)
                return;

            // Items are rebuilt when this call brought a non-empty enable or label array and both
            // arrays are known, from this call or an earlier one, so the two arrays may arrive in
            // separate updates.
            Boolean isItemsAvailable = false;
            int[] enable;
            if ((properties.TryGetValue<int[]>(BindingDictionary.AlarmControlEnum.EnumEnable, out enable)) && (enable.Length != 0))
            {
                _enable = enable;
                isItemsAvailable = true;
            }

            string[] labels;
            if ((properties.TryGetValue<string[]>(BindingDictionary.AlarmControlEnum.EnumLabels, out labels)) && (labels.Length != 0))
            {
                _labels = labels;
                isItemsAvailable = true;
            }

            if (isItemsAvailable && _enable != null && _labels != null)
            {
                try
                {
                    _items = new KeyedString[_enable.Length];
                    for (int i = 0; i < _enable.Length; i++)
                    {
                        // Each item's key is the enable entry and its text is the label at that
                        // position; an enable entry outside the labels array throws.
                        _items[i] = new KeyedString(_enable[i], _labels[_enable[i]]);
                    }
                }
                catch (IndexOutOfRangeException e)
                {
                    // On a bad index, the list collapses to one item that shows the exception text
                    // with key 0, and that item becomes the selection.
                    _items = new KeyedString[1];
                    _items[0] = new KeyedString(0, e.ToString());
                    _value = _items[0];
                    NotifyPropertyChanged(BindingDictionary.AlarmControl.Value);
                }
                // Raised on both paths, after the items are replaced.
                NotifyPropertyChanged(BindingDictionary.AlarmControlEnum.Items);
            }

            int val;
            // Matching needs items, so a value that arrives before them is dropped rather than
            // kept for later.
            if ((properties.TryGetValue<int>(BindingDictionary.AlarmControl.Value, out val)) && (_enable != null && _items != null))
            {
                Boolean breakOut = false;
                // The first match is selected; with no match, _value keeps its previous item. With
                // the example items, 50 matches (5,"50") under EnabledLabel but nothing under
                // EnabledIndex, where 5 would match instead.
                for (int i = 0; i < _enable.Length && i < _items.Length; ++i)
                {
                    switch (_valueChangeHint)
                    {
                        case ValueChangeHint.EnabledIndex:
                            if (_enable[i] == val)
                            {
                                breakOut = true;
                                _value = _items[i];
                                NotifyPropertyChanged(BindingDictionary.AlarmControl.Value);
                            }
                            break;
                        case ValueChangeHint.EnabledLabel:
                            // the value is compared with the label text converted to an integer
                            int labelValue;
                            if (Int32.TryParse(_items[i].Str, out labelValue) && val == labelValue)
                            {
                                breakOut = true;
                                _value = _items[i];
                                NotifyPropertyChanged(BindingDictionary.AlarmControl.Value);
                            }
                            break;
                    }
                    if (breakOut)
                    {
                        break;
                    }
                }
            }
        }
    }

    public class AlarmControlBoolean : AlarmControl
    {
        private bool _value;

        /// <summary>
        /// Unlike the other controls, setting Value writes nothing to the device; it stores the
        /// value and notifies, and only on an actual change.
        /// </summary>
        public bool Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    NotifyPropertyChanged(BindingDictionary.AlarmControl.Value);
                }
            }
        }

        public AlarmControlBoolean(string propertyName)
        {
            _propertyName = propertyName;
        }

        public override void Update(string uri, PropertyDictionary properties)
        {
            if (_uri != uri)
            {
                AddGroupControlList(_uri, uri);
                _uri = uri;
            }
         
            if (properties == null)
                return;

            bool val;
            // Notifies even when the received value equals the current one.
            if (properties.TryGetValue<bool>(BindingDictionary.AlarmControl.Value, out val))
            {
                _value = val;
                NotifyPropertyChanged(BindingDictionary.AlarmControl.Value);
            }
        }
    }

    public class AlarmControlNumeric : AlarmControl
    {
        private int _precision;
        private double _value;
        
        public int Precision
        {
            get { return _precision; }
        }

        public double Value
        {
            get { return _value; }
            set
            {
                // _value is only changed by Update, so a value equal to the last one read back is
                // not sent.
                if (_value != value)
                {
                    // Each group URI gets the same write. Math.Round defaults to banker's
                    // rounding, so a midpoint goes to the even integer: 0.125 at precision 2 is
                    // 12.5 and is sent as 12.
                    foreach (KeyValuePair<string, bool> kvp in GroupControlMap)
                    {
                        // The device holds a scaled integer; e.g. 1.25 with precision 2 is sent as
                        // 125, and the product is rounded to the nearest integer.
                        DeviceManager.Instance.Assign(kvp.Key, (int)Math.Round(value * (Math.Pow(10, Precision))), false, PropertyName);
                    }
                }
            }
        }

        public AlarmControlNumeric(string propertyName, int precision)
        {
            _propertyName = propertyName;
            _precision = precision;
        }

        public override void Update(string uri, PropertyDictionary properties)
        {
            if (_uri != uri)
            {
                AddGroupControlList(_uri, uri);
                _uri = uri;
            }

            if (properties == null)
                return;

            double val;
            if (properties.TryGetValue<double>(BindingDictionary.AlarmControl.Value, out val))
            {
                _value = val;
                NotifyPropertyChanged(BindingDictionary.AlarmControl.Value);
            }
        }
    }
}
