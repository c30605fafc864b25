/*
 * Extends a table column with the label strings of its enumeration values.
 */
using System;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Parameters
{
    public class ParameterTableEnumColumn : ParameterTableColumn, IParameterTableColumn, IParameterTableEnumColumn
    {
        private String[] _labels;

        public ParameterTableEnumColumn()
        {
        }

        public String[] Labels
        {
            get
            {
                lock (Access)
                {
                    return _labels;
                }
            }
        }

        /// <summary>
        /// The array is stored by reference, so the lock guards only the swap of the reference, not
        /// later changes to its elements.
        /// </summary>
        internal void SetLabels(String[] labels)
        {
            lock (Access)
            {
                _labels = labels;
            }
        }
    }
}
