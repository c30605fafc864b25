/*
 * Turns a table row's key properties into a list of key items plus one display string. Update
 * reads the KeyValues array and the optional KeyNames array. On the first update it builds a
 * ParameterTableKeyItemList. On later updates it reuses that list and rewrites each item in place.
 * The private setters store Value and DisplayValue. When a binding exists, they defer the write
 * and its notification through Parameter.BeginInvoke.
 */
using System;
using System.Linq;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;


namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Parameters
{
    public class ParameterTableKey : Parameter, IParameter, IParameterTableKey
    {
        internal ParameterTableKey()
        {
        }

        internal override void Update(String uri, PropertyDictionary properties, bool bForceUpdate = false)
        {
            lock (Access)
            {
                // The base update runs even when the key values turn out to be absent. Only the
                // key-specific part is skipped.
                base.Update(uri, properties);
                Int32[] keyValues = null;
                properties.TryGetValue<Int32[]>(BindingDictionary.ParameterTable.KeyValues, out keyValues);
                if( keyValues == null)
                {
                    return;
                }

                String[] keyNames = null;
                properties.TryGetValue<String[]>(BindingDictionary.ParameterTable.KeyNames, out keyNames);


                ParameterTableKeyItemList keyItemList = null;
                bool isExist = false;
                // A null Value means no list has been built yet. A new list is created, and its
                // items get their IsKey and IsLinkedKey roles here, once.
                if (Value == null)
                {
                    keyItemList = new ParameterTableKeyItemList();
                    isExist = false;
                }
                else
                {
                    keyItemList = Value as ParameterTableKeyItemList;
                    isExist = true;

                    // An existing list is only rewritten when the counts agree. For example, a
                    // list of 3 items receiving 2 values is logged and left untouched. A shorter
                    // KeyNames array is tolerated only when it is null.
                    if (keyValues.Count() != keyItemList.Count() || (keyNames != null && keyNames.Count() != keyItemList.Count()))
                    {
                        Log.Write(LogDictionary.Category.DebugMessage, "UpdateParameterTableKeyProperties() -> key update not match");
                        return;
                    }
                }

                String value = null;
                for (int i = 0, len = keyValues.Length; i < len; i++)
                {

                    ParameterTableKeyItem item = null;
                    if (isExist)
                    {
                        item = keyItemList.ElementAt(i) as ParameterTableKeyItem;
                    }
                    else
                    {
                        item = new ParameterTableKeyItem();
                        // Every item but the last is a linked key, and the last is the key. For
                        // values [3, 7], item 0 gets IsLinkedKey and item 1 gets IsKey. An empty
                        // array builds an empty list.
                        if (len > i + 1)
                        {
                            item.IsLinkedKey = true;
                        }
                        else if (len == i + 1)
                        {
                            item.IsKey = true;
                        }
                        keyItemList.Add(item);
                    }

                    item.SetValue(keyValues[i]);

                    String displayValue = null;

                    if (keyNames != null && i < keyNames.Length)
                    {
                        item.SetName(keyNames[i]);
                        // Names [Slot, Port] with values [3, 7] give "Slot 3 " and "Port 7 ", each
                        // with a trailing space. Without a name the text is just "3 ".
                        displayValue = String.Format("{0} {1} ", keyNames[i], keyValues[i]);
                    }
                    else
                    {
                        displayValue = String.Format("{0} ", keyValues[i]);
                    }

                    item.SetDisplayValue(displayValue);

                    // The key item's text becomes this parameter's display value. With no IsKey
                    // item (an empty array), the display value is set to null.
                    if (item.IsKey)
                    {
                        value = displayValue;
                    }
                }

                // On a later update, keyItemList is the same object as Value, so the reference
                // check in SetValue stops and no Value notification is raised. The changes are
                // reported by the items themselves.
                this.SetValue(keyItemList);
                this.SetDisplayValue(value);
            }
        }

        private void SetValue(Object value)
        {
            lock (Access)
            {
                // When bound, _value changes only when the delegate runs, so reads made before
                // then still return the old value.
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


        private void SetDisplayValue(Object value)
        {
            lock (Access)
            {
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
