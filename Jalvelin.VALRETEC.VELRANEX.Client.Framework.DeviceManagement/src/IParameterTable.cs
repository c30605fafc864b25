using System.Collections.Generic;
using System.ComponentModel;
using System;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// A table parameter: columns, rows, child tables and a grouping of columns.
    /// </summary>
    public interface IParameterTable : IParameter
    {
        int MaxSize { get; }
        string[] KeyNames { get; }
        string Description { get; }
        /// <summary>
        /// The caption of the button that opens the table; null when the CCSP model gives none.
        /// </summary>
        string FunctionName { get { return null; } }

        // all child table parameters/parameter tables
        IEnumerable<IParameterTableColumn> Columns { get; }
        IEnumerable<IParameterTableRow> Rows { get; }
        IEnumerable<IParameterTableChildTableInfo> ChildTableInfoList { get; }        
        IEnumerable<string> GroupNameList { get; }
        IDictionary<string, string> ColumnIdGroupNameMap { get; }        

        /// <summary>
        /// CollectionChangeBegin and CollectionChangeEnd mark the start and end of a batch of row
        /// changes.
        /// </summary>
        event EventHandler<EventArgs> CollectionChangeBegin;
        event EventHandler<EventArgs> CollectionChangeEnd;
        /// <summary>
        /// Raised with the old and new key values of a row.
        /// </summary>
        event EventHandler<ParameterTableKeyColumnValueChangedEventArgs> KeyColumnValueChanged;

        string Dump();
    }

    public interface IParameterTableChildTableInfo : INotifyPropertyChanged
    {
        string Uri { get; }
        string Name { get; }
        /// <summary>
        /// The column group the child table belongs to; null (every group) when the CCSP model gives none.
        /// </summary>
        string Group { get { return null; } }
    }
}
