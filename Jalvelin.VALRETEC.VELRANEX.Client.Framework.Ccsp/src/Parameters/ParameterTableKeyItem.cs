/*
 * One part of a table key: a parameter carrying an integer value, an optional name and display
 * text, and flags for the last key versus the linked keys before it. Its setters store a value
 * directly when there is no binding. Otherwise they hand the write and its property notification
 * together to Parameter.BeginInvoke. Items sort by their integer value.
 */
using System;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Parameters
{
    public class ParameterTableKeyItem : Parameter, IParameter, IParameterTableKeyItem, IComparable
    {
        protected bool _isKey;
        protected bool _isLinkedKey;

        internal ParameterTableKeyItem()
        {
            _isKey = false;
            _isLinkedKey = false;
        }

        public bool IsKey
        {
            get
            {
                lock (Access)
                {
                    return _isKey;
                }
            }
            internal set
            {
                lock (Access)
                {
                    if (_isKey != value)
                    {
                        _isKey = value;
                    }
                }
            }
        }

        public bool IsLinkedKey
        {
            get
            {
                lock (Access)
                {
                    return _isLinkedKey;
                }
            }
            internal set
            {
                lock (Access)
                {
                    if (_isLinkedKey != value)
                    {
                        _isLinkedKey = value;
                    }
                }
            }
        }

        /// <summary>
        /// Orders items by their integer Value, so 3 sorts before 7. Any other argument, null
        /// included, throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            ParameterTableKeyItem anotherItem = obj as ParameterTableKeyItem;
            if (anotherItem == null)
            {
                throw new ArgumentException("Not Type ParameterTableKeyItem");
            }
            
            // Unboxing requires Value to hold a boxed Int32, as ParameterTableKey stores it
            // through SetValue.
            return ((int)this.Value).CompareTo((int)anotherItem.Value);
        }

        internal void SetName(String name)
        {
            lock (Access)
            {
                // The != here compares strings by content. An unchanged name does nothing. A new
                // name is either written directly or, when bound, written and announced inside the
                // delegate.
                if (this._name != name)
                {
                    Action dlg = null;
                    if (HasBinding())
                    {
                        dlg = () =>
                        {
                            _name = name;

                            NotifyPropertyChanged(BindingDictionary.Parameter.Name);
                        };
                        Parameter.BeginInvoke(dlg);
                    }
                    else
                    {
                        _name = name;
                    }
                }
            }
        }


        internal void SetValue(object value)
        {
            lock (Access)
            {
                // Here the operands are object, so != compares references. A freshly boxed Int32
                // is a new object each time, so this branch runs for equal numbers too.
                if (this._value != value)
                {
                    Action dlg = null;
                    if (HasBinding())
                    {
                        dlg = () =>
                        {
                            _value = value;

                            NotifyPropertyChanged(BindingDictionary.Parameter.Value);
                        };
                        Parameter.BeginInvoke(dlg);
                    }
                    else
                    {
                        _value = value;
                    }
                }
            }
        }


        internal void SetDisplayValue(object value)
        {
            lock (Access)
            {
                // The display text built by String.Format is a new string each time, so this
                // reference check also passes on each update.
                if (this._displayValue != value)
                {
                    Action dlg = null;
                    if (HasBinding())
                    {
                        dlg = () =>
                        {
                            this._displayValue = value;

                            NotifyPropertyChanged(BindingDictionary.Parameter.DisplayValue);
                        };
                        Parameter.BeginInvoke(dlg);
                    }
                    else
                    {
                        this._displayValue = value;
                    }
                }
            }
        }
    }
}
