/*
 * Holds the state of one parameter table: its columns, rows, key names, maximum size, child-table
 * links and query progress. Most of that state is guarded by the inherited Access lock. Update
 * reads table-level properties from a PropertyDictionary. DispatchAddRow and DispatchDeleteRow
 * keep the row-id map and the observable row collection in step: they change the map under the
 * lock at once, and change the collection only inside delegates passed to BeginInvoke.
 * NotifyCellProperty sends cell updates to the parameter found by row id and column id, and Dump
 * renders the whole table as tab-separated text. Row ids queued with AddPendingDeleteRowIdList are
 * removed together by DeleteRowsFromPendingRowIdList.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Parameters
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Text;
    using System.Linq;
    
    using LogService;
    using DeviceManagement;

    /// <summary>
    /// A Parameter that also carries table structure. The collection and map getters hand out the
    /// live objects, so their lock covers only reading the reference, not later enumeration or
    /// changes made by the caller.
    /// </summary>
    public class ParameterTable : Parameter, IParameterTable
    {
        /// <summary>
        /// NotStarted is 0 and the others take 1 to 4 in declaration order; the constructor starts
        /// every table at NotStarted, and Dump prints the current value.
        /// </summary>
        public enum QueryStatus
        {
            NotStarted = 0,
            QueryingHeader,
            QueryingRowTopology,
            QueryingRow,
            Complete
        }

        // parameter table data access
        protected int _maxSize;
        /// <summary>
        /// Replaced by Update only when the incoming array is a different reference; null until
        /// then, which Dump checks for.
        /// </summary>
        protected String[] _keyNames;
        protected String _description;
        
        // parameter table columns and rows
        protected ObservableCollection<IParameterTableColumn> _columns;
        /// <summary>
        /// Observable so that bindings see row additions and removals; it is changed only inside
        /// delegates passed to BeginInvoke, while Access is held.
        /// </summary>
        protected ObservableCollection<IParameterTableRow> _rows;
        /// <summary>
        /// A lock separate from Access, exposed as RowAccess; NotifyCellProperty holds it while it
        /// reads a row's Parameters and notifies the cell.
        /// </summary>
        protected object _rowAccess = new object();

        // parameter table child tables
        protected ObservableCollection<IParameterTableChildTableInfo> _childTableInfoList;

        // parameter table NIC group
        protected List<String> _groupNameList;
        /// <summary>
        /// Created empty in the constructor; ColumnIdGroupNameMap returns this same instance, so
        /// callers can change it directly.
        /// </summary>
        protected Dictionary<string, string> _columnIdGroupNameMap;

        // uri to column instance
        protected Dictionary<int, ParameterTableColumn> _columnIdInstanceMap = new Dictionary<int, ParameterTableColumn>();

        // uri to row instance
        protected Dictionary<int, ParameterTableRow> _rowIdInstanceMap = new Dictionary<int, ParameterTableRow>();

        // enum uri to column id list map
        protected Dictionary<String, List<int>> _enumUriColumnIdListMap = new Dictionary<String, List<int>>();
        
        // parent table uri
        protected String _parentTableUri;

        // descriptive fields
        protected QueryStatus _tableQueryStatus = QueryStatus.NotStarted;
        /// <summary>
        /// Update sets this to true once a non-empty child id array arrives, and nothing here sets
        /// it back; Dump prints child table info only when it is true.
        /// </summary>
        protected bool _hasChildTables = false;
        /// <summary>
        /// Filled from the NUMOBJ property in Update.
        /// </summary>
        protected int _tableColumnCount = 0;

        // event(s)
        public event EventHandler<EventArgs> CollectionChangeBegin;
        /// <summary>
        /// Raised after a row removal, paired with CollectionChangeBegin; DispatchAddRow raises
        /// neither event.
        /// </summary>
        public event EventHandler<EventArgs> CollectionChangeEnd;
        /// <summary>
        /// Raised with null for both constructor arguments when a cell update carries KeyValues and
        /// HasBinding() is true.
        /// </summary>
        public event EventHandler<ParameterTableKeyColumnValueChangedEventArgs> KeyColumnValueChanged;
        
        /// <summary>
        /// Copied into the exception text that NotifyCellProperty builds; this class never writes
        /// it.
        /// </summary>
        public String _dbg_CompleteSentContext;
        /// <summary>
        /// Ids collected by AddPendingDeleteRowIdList and drained by
        /// DeleteRowsFromPendingRowIdList; Dump lists them while any remain.
        /// </summary>
        protected List<int> _pendingDeleteRowIdList = new List<int>();

        /// <summary>
        /// Creates every collection, so the collection getters never return null; _maxSize and
        /// _keyNames keep their defaults until Update supplies them.
        /// </summary>
        internal ParameterTable()
        {
            _columns = new ObservableCollection<IParameterTableColumn>();
            _rows    = new ObservableCollection<IParameterTableRow>();
            _childTableInfoList = new ObservableCollection<IParameterTableChildTableInfo>();
            _tableQueryStatus    = QueryStatus.NotStarted;
            _hasChildTables      = false;
            _tableColumnCount    = 0;
            _parentTableUri      = null;
            _columnIdGroupNameMap = new Dictionary<string, string>();
            _groupNameList = new List<string>();
        }

        /// <summary>
        /// Callers that read or change row cells lock on this object rather than on Access.
        /// </summary>
        public object RowAccess
        {
            get { return _rowAccess; }
        }

        public int MaxSize
        {
            get
            {
                int value = 0;
                
                // Returns 0 until Update delivers MaxTableEntries.
                lock (this.Access)
                {
                    value = _maxSize;
                }

                return value;
            }
        }

        public string[] KeyNames
        {
            get
            {
                string[] value = null;

                lock (this.Access)
                {
                    value = _keyNames;
                }

                return value;
            }
        }

        public string Description
        {
            get
            {
                string value = null;
                lock (this.Access)
                {
                    value = _description;
                }

                return value;
            }
        }

        public IEnumerable<IParameterTableColumn> Columns
        {
            get
            {
                IEnumerable<IParameterTableColumn> value = null;

                lock (this.Access)
                {
                    value = _columns;
                }

                return value;
            }
        }

        /// <summary>
        /// The caller gets the live collection; a BeginInvoke delegate adding or removing a row
        /// while the caller enumerates it is not covered by the lock taken here.
        /// </summary>
        public IEnumerable<IParameterTableRow> Rows
        {
            get
            {
                IEnumerable<IParameterTableRow> value = null;

                lock (this.Access)
                {
                    value = _rows;
                }

                return value;
            }
        }

        public IEnumerable<IParameterTableChildTableInfo> ChildTableInfoList
        {
            get
            {
                IEnumerable<IParameterTableChildTableInfo> value = null;

                lock (this.Access)
                {
                    value = _childTableInfoList;
                }

                return value;
            }
        }

        public IEnumerable<String> GroupNameList
        {
            get
            {
                IEnumerable<string> value = null;
                lock (this.Access)
                {
                    value = _groupNameList;
                }
                return value;
            }
        }

        public IDictionary<string, string> ColumnIdGroupNameMap
        {
            get
            {
                IDictionary<string, string> value = null;
                lock (this.Access)
                {
                    value = _columnIdGroupNameMap;
                }
                return value;
            }
        }

        /// <summary>
        /// Set by Update from ParentTableId; stays null when that property never arrives.
        /// </summary>
        internal string ParentTableUri {
            get {
                String value = null;
                lock (this.Access) {
                    value = _parentTableUri;
                }

                return value;
            }

            set {
                lock (this.Access) {
                    if (_parentTableUri != value) {
                        _parentTableUri = value;
                    }
                }
            }
        }

        internal QueryStatus TableQueryStatus
        {
            get
            {
                QueryStatus value;
                lock (this.Access)
                {
                    value = _tableQueryStatus;
                }

                return value;
            }

            // These internal setters assign only when the value differs and raise no property
            // notification, unlike the KeyNames and MaxTableEntries branches of Update.
            set
            {
                lock (this.Access)
                {
                    if (_tableQueryStatus != value)
                    {
                        _tableQueryStatus = value;
                    }
                }
            }
        }

        internal bool HasChildTables
        {
            get 
            {
                bool value = false;
                lock (this.Access)
                {
                    value = _hasChildTables;
                }

                return value;
            }

            set
            {
                lock (this.Access)
                {
                    if (_hasChildTables != value)
                    {
                        _hasChildTables = value;
                    }
                }
            }
        }

        internal int TableColumnCount
        {
            get 
            {
                int value = 0;

                lock (this.Access)
                {
                    value = _tableColumnCount;
                }

                return value;
            }

            set
            {
                lock (this.Access)
                {
                    if (_tableColumnCount != value)
                    {
                        _tableColumnCount = value;
                    }
                }
            }
        }

        /// <summary>
        /// Filled through AddColumnIdInstanceMap and read by GetColumn and
        /// IsSetAllEnumColumnLabels.
        /// </summary>
        internal Dictionary<int, ParameterTableColumn> ColumnIdInstanceMap
        {
            get 
            {
                Dictionary<int, ParameterTableColumn> value = null;

                lock (this.Access)
                {
                    value = _columnIdInstanceMap;
                }

                return value;
            }
        }

        internal Dictionary<int, ParameterTableRow> RowIdInstanceMap
        {
            get 
            {
                Dictionary<int, ParameterTableRow> value = null;

                lock (this.Access)
                {
                    value = _rowIdInstanceMap;
                }

                return value;
            }
        }

        /// <summary>
        /// Maps an enum uri to the ids of the columns that use it; IsSetAllEnumColumnLabels walks
        /// every list in it.
        /// </summary>
        internal Dictionary<String, List<int>> EnumUriColumnIdListMap
        {
            get 
            {
                Dictionary<String, List<int>> value = null;

                lock (this.Access)
                {
                    value = _enumUriColumnIdListMap;
                }

                return value;
            }
        }

        /// <summary>
        /// Returns the live list; DeleteRowsFromPendingRowIdList clears it under Access, so a
        /// caller enumerating it without that lock may see it change.
        /// </summary>
        internal IEnumerable<int> PendingDeleteRowIdList
        {
            get
            {
                IEnumerable<int> value = null;

                lock (this.Access)
                {
                    value = _pendingDeleteRowIdList;
                }

                return value;
            }
        }

        // interal event helper functions
        internal void RaiseEventCollectionChangeBegin()
        {
            // Handlers receive null instead of an EventArgs instance, as do those of
            // CollectionChangeEnd.
            if (CollectionChangeBegin != null)
            {
                CollectionChangeBegin(this, null);
            }
        }

        internal void RaiseEventCollectionChangeEnd()
        {
            if (CollectionChangeEnd != null)
            {
                CollectionChangeEnd(this, null);
            }
        }

        internal void RaiseEventKeyColumnValueChanged(ParameterTableKeyColumnValueChangedEventArgs e)
        {
            if (KeyColumnValueChanged != null)
            {
                KeyColumnValueChanged(this, e);
            }
        }

        // internal helpers
        internal void DispatchAddRow(int rowId, ParameterTableRow ptr)
        {
            // Set inside the lock and read after it, so BeginInvoke is called without Access held.
            bool bNeedInvokeAddRow = false;

            // only one row with the specifc id can exist in parameter table
            lock (Access)
            {
                // A duplicate id is only logged at Debug level; the existing row stays and ptr is
                // dropped, so _rows never receives two rows with one id from here.
                if (_rowIdInstanceMap.ContainsKey(rowId))
                {
                    if (Log.CanWrite(LogDictionary.Category.Debug))
                    {
                        Log.Write(LogDictionary.Category.Debug, String.Format("ParameterTable::DispatchAddRow()-> ParameterTable [{0}] contains duplicated row id = [{1}]", this._uri, rowId));
                    }
                }
                else
                {
                    _rowIdInstanceMap.Add(rowId, ptr);
                    bNeedInvokeAddRow = true;
                }
            }

            // only dispatch row when it does not exists
            if (bNeedInvokeAddRow) {
                // The map already holds rowId, but _rows gains ptr only when this delegate runs,
                // so HasRowId can return true before the row appears in Rows.
                BeginInvoke( delegate
                {   
                    lock (Access)
                    {
                        _rows.Add(ptr);
                    }
                });
            }
        }

        internal void DispatchDeleteRow(int rowId)
        {
            // Wraps Remove so that an exception from the collection, including one thrown by a
            // handler of its change notification, is logged at Debug level instead of leaving the
            // delegate.
            Action<ObservableCollection<IParameterTableRow>, IParameterTableRow> fnRemove = 
            delegate(ObservableCollection<IParameterTableRow> rowCollection, IParameterTableRow rowItem)
            {
                try
                {
                    rowCollection.Remove(rowItem);
                }
                catch (Exception ex)
                {
                    if (Log.CanWrite(LogDictionary.Category.Debug))
                    {
                        String info = String.Format("ParameterTable.DispatchDeleteRow() -> Row{0}, Error: {1}", rowItem.RowId, ex.Message);
                        Log.Write(LogDictionary.Category.Debug, info);
                    }
                }
            };

            ParameterTableRow row = null;
 
            // Taking the id out of the map first means a second call for the same id finds nothing
            // and schedules no removal.
            lock (Access)
            {
                // only one row with the specifc id can exist in parameter table
                if (_rowIdInstanceMap.TryGetValue(rowId, out row))
                {
                    _rowIdInstanceMap.Remove(rowId);
                }
            }

            if (row != null)
            {
                // The Begin and End events are raised outside Access; only the Remove itself holds
                // the lock.
                BeginInvoke(delegate
                {     
                    this.RaiseEventCollectionChangeBegin();

                    lock (Access)
                    {
                        fnRemove(_rows, row);
                    }

                    this.RaiseEventCollectionChangeEnd();
                });
            }
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        internal ParameterTableColumn GetColumn(int columnId)
        {
            ParameterTableColumn value = null;

            lock (Access)
            {
                _columnIdInstanceMap.TryGetValue(columnId, out value);
            }

            return value;
        }

		/// <summary>
		/// Cells are keyed by the column id written as a decimal string, so column 5 is looked up
		/// as "5". An unknown rowId does nothing. Any exception inside the try, such as a missing
		/// key, becomes a new Exception whose message carries the row, the column, the cell counts,
		/// the query status, the properties and a full Dump.
		/// </summary>
		internal void NotifyCellProperty(int columnId, int rowId, PropertyDictionary properties, bool bForceUpdate = false)
        {
            ParameterTableRow row = GetRow(rowId);

            if (row != null)
            {
                try
                {
                    lock (RowAccess)
                    {
                        String parameterIdString = string.Format("{0}", columnId);
                        Parameter parameter = row.Parameters[parameterIdString] as Parameter;
                        if (parameter != null)
                        {
							parameter.Notify(row.Parameters[parameterIdString].Uri, properties, bForceUpdate);

							// notify parameter table to update non-ui aspects
							int[] keyValues = null;
							// The KeyValues content itself is not passed on; it only triggers the
							// table-level event, and only while HasBinding() is true.
							if (properties.TryGetValue<int[]>(BindingDictionary.ParameterTable.KeyValues, out keyValues) && HasBinding())
							{
								BeginInvoke( delegate
								{
									RaiseEventKeyColumnValueChanged(new ParameterTableKeyColumnValueChangedEventArgs(null, null));
								});
							}
                        }
                    }
                }
                catch (Exception)
                {
                    // The caught exception is not attached as InnerException; only this text
                    // travels up.
                    string s = string.Format("Index out of range error. Table Name: {0}, Row-Column: ({1},{2}), Parameter-Count:{3}, Valid-Cell-Count:{4}, Invalid-Cell-Count:{5}, {6}, QueryStatus:{7}\n{8}\n"
                        , Name, rowId, columnId, row.Parameters.Count, row._dbg_ValidParameterCount, row._dbg_InvalidParameterCount, _dbg_CompleteSentContext, TableQueryStatus, properties.ToString());
                    s += this.Dump();

                    throw new Exception(s);
                }
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException for an id already present, so each column id can
        /// be registered only once.
        /// </summary>
        internal void AddColumnIdInstanceMap(int id, ParameterTableColumn column)
        {
            lock (Access)
            {
                _columnIdInstanceMap.Add(id, column);
            }
        }

        /// <summary>
        /// Reads the map, which DispatchAddRow updates before the row reaches Rows.
        /// </summary>
        internal bool HasRowId(int rowId)
        {
            bool value = false;

            lock (Access)
            {
                value = _rowIdInstanceMap.ContainsKey(rowId);
            }

            return value;
        }

        private ParameterTableRow GetRow(int rowId)
        {
            ParameterTableRow value = null;

            lock (Access)
            {
                _rowIdInstanceMap.TryGetValue(rowId, out value);
            }

            return value;
        }

        /// <summary>
        /// Returns false as soon as any mapped column is a ParameterTableEnumColumn whose Labels is
        /// null. Columns of other types, and ids that GetColumn cannot find, are skipped, and an
        /// empty map gives true.
        /// </summary>
        internal Boolean IsSetAllEnumColumnLabels()
        {
            lock (Access)
            {
                IParameterTableColumn ptc;

                foreach (KeyValuePair<String, List<int>> kvp in EnumUriColumnIdListMap)
                {
                    foreach (int columnId in kvp.Value)
                    {
                        // GetColumn takes Access again; the monitor lock is re-entrant, so the
                        // same thread does not block.
                        ptc = GetColumn(columnId);
                        if (ptc is ParameterTableEnumColumn && (ptc as ParameterTableEnumColumn).Labels == null)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Duplicates are kept; after the first DispatchDeleteRow removes the id from the map, the
        /// repeats find nothing to remove.
        /// </summary>
        internal void AddPendingDeleteRowIdList(int rowId)
        {
            lock (Access)
            {
                _pendingDeleteRowIdList.Add(rowId);
            }
        }

        internal void DeleteRowsFromPendingRowIdList()
        {
            lock (Access)
            {
                // Each DispatchDeleteRow re-enters Access on the same thread and only hands the
                // collection removal to BeginInvoke; the list is emptied after the loop.
                foreach (int rowId in _pendingDeleteRowIdList)
                {
                    this.DispatchDeleteRow(rowId);
                }
                _pendingDeleteRowIdList.Clear();
            }
        }

        /// <summary>
        /// Every step runs under Access, and base.Update always receives false whatever
        /// bForceUpdate holds. Each property is optional: when TryGetValue finds none, the matching
        /// field is left alone.
        /// </summary>
        internal override void Update(String uri, PropertyDictionary properties, bool bForceUpdate = false)
        {
            lock (this.Access)
            {
                base.Update(uri, properties, false);

                // Key Names
                String[] keyNames = null;
                // != compares references, so a new array holding the same names still replaces
                // _keyNames and raises the notification.
                if (properties.TryGetValue<String[]>(BindingDictionary.ParameterTable.KeyNames, out keyNames)
                    && keyNames != this._keyNames)
                {
                    this._keyNames = keyNames;
                    this.NotifyPropertyChanged(BindingDictionary.ParameterTable.KeyNames);
                }

                // Max Table Entries
                Int32 maxSize = 0;
                if (properties.TryGetValue<Int32>(BindingDictionary.ParameterTable.MaxTableEntries, out maxSize)
                    && maxSize != this._maxSize)
                {
                    this._maxSize = maxSize;
                    this.NotifyPropertyChanged(BindingDictionary.ParameterTable.MaxTableEntries);
                }

                // Parent Table Uri
                Int32 parentTableId = 0;
                if (properties.TryGetValue<Int32>(BindingDictionary.ParameterTable.ParentTableId, out parentTableId))
                {
                    // Keeps uri up to and including its last dot and appends the id: "a.b.7" with
                    // ParentTableId 3 gives "a.b.3". A uri without a dot gives LastIndexOf -1,
                    // Substring(0, 0), and a result of just "3".
                    ParentTableUri = uri.Substring(0, uri.LastIndexOf('.')+1) + parentTableId;
                }

                // Table Column Count - for child tables
                Int32 tableColumnCount = 0;
                // The property key is the name of the NUMOBJ enum member.
                if (properties.TryGetValue<Int32>(PropType.NUMOBJ.ToString(), out tableColumnCount))
                {
                    TableColumnCount = tableColumnCount;
                }

                // Child Table Infomation
                int[] childTableIds;
                // New entries are appended on each such update; the list is not cleared first.
                if (properties.TryGetValue<Int32[]>(BindingDictionary.ParameterTable.ChildTableIds, out childTableIds) && childTableIds != null && childTableIds.Length > 0)
                {
                    HasChildTables = true;
                    
                    // Cuts this.Uri at the last dot found in uri: for "a.b.7" with ids {12, 13},
                    // the entries get "a.b.12" named "Child Table 1" and "a.b.13" named "Child
                    // Table 2".
                    String parentUri = this.Uri.Substring(0, uri.LastIndexOf('.'));
                    for (int i = 0; i < childTableIds.Length; i++)
                    {
                        ParameterTableChildTableInfo ptcti = new ParameterTableChildTableInfo();
                        ptcti.SetUri(parentUri + "." + childTableIds[i]);
                        ptcti.SetName("Child Table " + (i+1));
                        _childTableInfoList.Add(ptcti);
                    }
                }
            }
        }

        /// <summary>
        /// Builds sections in order: header, columns, per-row valid and invalid counts, cell
        /// values, enable flags, key names, child tables and pending deletes. Any exception ends
        /// the output at that point, and the text built so far is returned.
        /// </summary>
        public String Dump()
        {
            StringBuilder sb = new StringBuilder();

            try
            {
            sb.AppendFormat("\nTable: {0}\n\tQueryStatus: {1}\n\tUri: {2}\n\tColumnCount: {3}\n\tRowCount: {4}",
                       Name, TableQueryStatus, Uri, _columns.Count, _rows.Count);

            sb.Append("\n\tColumns:\n\t\tName\tId\tPreferControl\tGroupName");
            // The lock is taken on the collection object itself; Access is not held during these
            // sections.
            lock (Columns)
            {
                foreach (IParameterTableColumn column in Columns)
                {
                    sb.AppendFormat("\n\t\t{0}\t{1}\t{2}\t{3}", column.Name, column.Id, column.PreferControlType, column.GroupName);
                }
            }

            sb.Append("\n\tRows:\n\t\tId\tValidCount\tInvalidCount");
            lock (Rows)
            {
                foreach (IParameterTableRow row in Rows) {
                // A cell counts as valid when its parameter is non-null. Row 4 with five cells,
                // one of them null, prints "4", "4" and "1" separated by tabs.
                sb.AppendFormat("\n\t\t{0}\t{1}\t{2}", row.RowId, 
                    row.Parameters.Count(p => (p.Value != null)),
                    row.Parameters.Count(p => (p.Value == null)));
                }
            }

            sb.Append("\n\tParameterValues:\n\t\tRowId\t");
            lock (Columns)
            {
                foreach (IParameterTableColumn column in Columns)
                {
                    sb.AppendFormat("{0}({1})", column.Name, column.Id);
                    if (column is ParameterTableEnumColumn)
                    {
                        sb.Append(" (Labels: ");
                        String[] labels = (column as ParameterTableEnumColumn).Labels;
                        if (labels != null)
                        {
                            foreach (string label in labels)
                            {
                                sb.AppendFormat("{0},", label);
                            }
                        }
                        sb.Append(")");
                    }

                    sb.Append("\t");
                }
            }

            lock (Rows)
            {
                foreach (IParameterTableRow row in Rows)
                {
                    sb.AppendFormat("\n\t\t{0}\t", row.RowId);
                    foreach (KeyValuePair<String, IParameter> kvp in row.Parameters)
                    {
                        // Null cells print "NULL"; enum cells also show IntValue and their
                        // EnumEnable entries, each followed by a comma.
                        sb.AppendFormat("{0}", kvp.Value == null ? "NULL" : kvp.Value.Value);
                        if (kvp.Value is ParameterEnum)
                        {
                            sb.AppendFormat(" (IntValue: {0})", (kvp.Value as ParameterEnum).IntValue);
                            sb.Append("(EnableList: ");
                            IEnumerable<int> enables = (kvp.Value as ParameterEnum).EnumEnable;
                            if (enables != null)
                            {
                                foreach (int enable in enables)
                                {
                                    sb.AppendFormat("{0},", enable);
                                }
                            }
                            sb.Append(")");
                        }
                        sb.Append("\t");
                    }
                }
            }

            sb.Append("\n\tParameterEnabelDisable:\n\t\tRowId\t");
            lock (Columns)
            {
                foreach (IParameterTableColumn column in Columns)
                {
                    sb.AppendFormat("{0}\t", column.Name);
                }
            }

            lock (Rows)
            {
                foreach (IParameterTableRow row in Rows) {
                    sb.AppendFormat("\n\t\t{0}\t", row.RowId);
                    foreach (KeyValuePair<String, IParameter> kvp in row.Parameters) {
                        // Prints 1 for an enabled cell and 0 otherwise, in the enumeration order
                        // of the row's Parameters.
                        sb.AppendFormat("{0}\t", kvp.Value.IsEnabled ? "1" : "0");
                    }
                }
            }

            sb.Append("\n\tKey Names: ");
            String[] dumpKeyNames = this.KeyNames;
            if (dumpKeyNames != null)
            {
                foreach (String keyName in dumpKeyNames)
                {
                    sb.AppendFormat("<{0}>", keyName);
                }
            }

            // Child table details appear only after Update has seen child ids.
            if (this.HasChildTables)
            {
                sb.Append("\n\tChild Table Information:\n\t\t");
                foreach (IParameterTableChildTableInfo pt in this.ChildTableInfoList)
                {
                    sb.AppendFormat("Name: {0}\tUri {1}\t", pt.Name, pt.Uri);
                }
            }

            // Printed only while queued deletions have not yet been drained by
            // DeleteRowsFromPendingRowIdList.
            if (this._pendingDeleteRowIdList.Count > 0)
            {
                sb.Append("\n\tPending Delete Row Id: ");
                foreach (int rowId in _pendingDeleteRowIdList)
                {
                    sb.AppendFormat("<{0}>", rowId);
                }
            }
            }catch{
            }

            return sb.ToString();
        }
    }
}
