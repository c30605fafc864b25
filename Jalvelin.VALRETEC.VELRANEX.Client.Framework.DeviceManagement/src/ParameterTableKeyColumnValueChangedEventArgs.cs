/*
 * Carries the old and new values of a table's key columns, each as a sequence of objects, for
 * IParameterTable.KeyColumnValueChanged. Both values are set once in the constructor and are
 * stored as given, including null.
 */
using System;
using System.Collections.Generic;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public class ParameterTableKeyColumnValueChangedEventArgs : EventArgs
    {
        public ParameterTableKeyColumnValueChangedEventArgs(IEnumerable<object> oldValue, IEnumerable<object> newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public IEnumerable<object> OldValue { get; private set; }
        public IEnumerable<object> NewValue { get; private set; }
    }
}
