/*
 * Represents one table row as a map from column id string to its cell parameter. The map is keyed
 * once from the columns when the row is built, and UpdateRowValue fills the cells.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Parameters
{
    public class ParameterTableRow : IParameterTableRow
    {
        protected Int32 _rowId;
        protected Dictionary<String, IParameter> _parameters;

        public int _dbg_ValidParameterCount;
        public int _dbg_InvalidParameterCount;

        protected Object _access = new Object();

        public ParameterTableRow(Int32 rowId, ObservableCollection<IParameterTableColumn> columns)
        {
            _rowId = rowId;

            _parameters = new Dictionary<string, IParameter>();
            // Each column gets a null placeholder. A repeated column id makes Dictionary.Add
            // throw, and a null id becomes the key "".
            foreach (IParameterTableColumn column in columns)
            {
                _parameters.Add(String.Format("{0}", column.Id), null);
            }
        }

        public Object Access
        {
            get
            {
                return _access;
            }
        }
        public Int32 RowId
        {
            get
            {
                lock (Access)
                {
                    return _rowId;
                }
            }
        }
        /// <summary>
        /// The lock covers only reading the reference. Callers receive the live dictionary and use
        /// it outside the lock.
        /// </summary>
        public IDictionary<String, IParameter> Parameters
        {
            get
            {
                lock (Access)
                {
                    return _parameters;
                }
            }
        }

        internal void UpdateRowValue(Int32 columnId, IParameter value)
        {
            lock (Access)
            {
                // The integer is formatted in decimal, so 5 targets the key "5". An id with no
                // matching column adds a new entry instead of failing.
                this._parameters[String.Format("{0}", columnId)] = value;
            }
        }
    }
}
