/*
 * Discovers device parameters over a CcspClient and reports them through the callbacks given at
 * construction. Execute registers a QueryContext per parameter uri and sends a query.
 * ResponseHandler builds a range, string or enum parameter from the reply; for a table it swaps in
 * a TableQueryContext and drives a chain of column, row-topology and per-cell queries through the
 * other response handlers. Every send records its transaction id against a uri in _txnIdUriMap,
 * and every handler checks that the reply names that uri before acting. Enum parameters and enum
 * columns wait in _enumQueryContextMap until the enum's items arrive or are found cached in the
 * Model. Finished parameters are added to the Model, dropped from _queryContextMap and passed to
 * the completion callback, mostly after the map locks are released.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.AppModel;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Devices;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Enums;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Parameters;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

using Log = Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService.Log;
using LogDictionary = Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService.LogDictionary;
using System.Text;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp
{
    /// <summary>
    /// Keeps one pending-query record per uri and advances it as replies arrive. Each map is locked
    /// on itself. Methods that hold both _queryContextMap and _enumQueryContextMap take
    /// _queryContextMap first, so keep that order when adding code that needs both.
    /// </summary>
    internal class CcspParameterDiscoveryHelper
    {
        private CcspClient _ccspClient;
        /// <summary>
        /// Completion callback. It receives a finished parameter, or null when HandleDeviceInactive
        /// abandons a query.
        /// </summary>
        private OnParameterQueryComplete _OnParameterQueryCompleted;
        private OnError _OnParameterQueryError;
        /// <summary>
        /// The Model holds devices, cached enums and finished parameters. Discovery reads devices
        /// and enums from it and adds its results to it.
        /// </summary>
        private Model _dataModel;
        /// <summary>
        /// Maps each transaction id to the uri it was sent for. NewTransactionId fills it, and
        /// entries are removed one by one as each reply is matched or a send fails.
        /// </summary>
        private Dictionary<int, string> _txnIdUriMap = new Dictionary<int, string>();
        /// <summary>
        /// Maps a parameter or table uri to its in-progress context. A key present here marks a
        /// discovery as running, which is how Execute rejects duplicates. Contexts leave the map
        /// when their parameter completes or their device goes inactive.
        /// </summary>
        private Dictionary<string, QueryContext> _queryContextMap = new Dictionary<string, QueryContext>();
        /// <summary>
        /// Maps an enum uri (device uri + ".2." + enum id) to the contexts waiting for that enum's
        /// items. Each list is created together with its first entry, so a stored list is never
        /// empty.
        /// </summary>
        private Dictionary<string, List<QueryContext>> _enumQueryContextMap = new Dictionary<string, List<QueryContext>>();

        /// <summary>
        /// Stores the collaborators. Either callback may be null; NotifyParameter, NotifyError and
        /// HandleDeviceInactive check for that before calling.
        /// </summary>
        public CcspParameterDiscoveryHelper(Model dataModel, CcspClient ccspClient, OnParameterQueryComplete callback, OnError error)
        {
            _ccspClient = ccspClient;
            _OnParameterQueryCompleted = callback;
            _OnParameterQueryError = error;
            _dataModel = dataModel;

        }
        /// <summary>
        /// Comparison used by List.Sort on the column order list. Null entries sort first, and the
        /// rest ascend by ZNumber. Columns without a Z hint carry -1, so hints Z03 and Z01 plus one
        /// unhinted column sort as unhinted, 1, 3.
        /// </summary>
        private static int CompareParameterTableColumnZNumber(ParameterTableColumnZNumber x, ParameterTableColumnZNumber y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                if (y == null)
                {
                    return 1;
                }
                else
                {
                    return x.ZNumber.CompareTo(y.ZNumber);
                }
            }
        }
        /// <summary>
        /// Abandons all pending work for a device. Enum waits are matched by substring on the
        /// device uri plus ".2.", the form every enum uri built here takes. Query contexts are
        /// matched by exact device uri.
        /// </summary>
        public void HandleDeviceInactive(string deviceUri)
        {
            lock (_queryContextMap)
            {
                lock (_enumQueryContextMap)
                {
                    List<string> queryContextKeys = new List<string>();
                    List<string> enumQueryContextKeys = new List<string>();
                    foreach (var item in _enumQueryContextMap)
                    {
                        if (item.Key.Contains(deviceUri + ".2."))
                        {
                            enumQueryContextKeys.Add(item.Key);
                        }
                    }

                    // Keys are gathered first and removed afterwards because a Dictionary cannot
                    // be modified while it is being enumerated.
                    foreach (var item in enumQueryContextKeys)
                    {
                        _enumQueryContextMap.Remove(item);
                    }

                    foreach (var item in _queryContextMap)
                    {
                        if (item.Value.ModelDevice.Uri == deviceUri)
                        {
                            queryContextKeys.Add(item.Key);
                        }
                    }

                    // Each abandoned uri is removed and reported to the completion callback with a
                    // null parameter, while both locks are still held.
                    if (_OnParameterQueryCompleted != null)
                    {
                        foreach (var key in queryContextKeys)
                        {
                            _queryContextMap.Remove(key);
                            _OnParameterQueryCompleted(key, null);
                        }
                    }
                    
                }
            }
        }
        /// <summary>
        /// Writes a debug snapshot of both maps, and of every table under discovery, to the log.
        /// Text is gathered under the locks and written only after they are released.
        /// </summary>
        public void Dump()
        {
            StringBuilder sb = new StringBuilder();
            List<string> tableDumps = new List<string>();
            sb.Append("Dumping CcspParameterDiscoveryHelper");
            lock (_queryContextMap)
            {
                lock (_enumQueryContextMap)
                {
                    sb.AppendFormat("\n\tQuery context map: {0}", _queryContextMap.Count);
                    foreach (var query in _queryContextMap)
                    {
                        QueryContext qc = query.Value;
                        if (qc.Parameter == null)
                        {
                            sb.AppendFormat("\n\t\tParameter-Uri: {0}", query.Key);
                        }
                        else
                        {
                            sb.AppendFormat("\n\t\t\tParameter-Uri: {0} Type: {1}", query.Key, qc.Parameter.GetType().ToString());
                        }
                        TableQueryContext tqc = qc as TableQueryContext;
                        if (tqc != null)
                        {
                            // TableQueryMap and TableRowQueryMap are enumerated here without their
                            // own locks, which other methods take when changing them. The empty
                            // catch lets the dump carry on if enumeration throws.
                            try
                            {
                                if (tqc.TableQueryMap.Count > 0)
                                {
                                    sb.AppendFormat("\n\t\t\t\tTable query map: {0}", tqc.TableQueryMap.Count);
                                    foreach (var i in tqc.TableQueryMap)
                                    {
                                        sb.AppendFormat("\n\t\t\t\t\tUri: {0} Value: {1}", i.Key, i.Value);
                                    }
                                }
                            }
                            catch
                            {
                            }

                            try
                            {
                                if (tqc.TableRowQueryMap.Count > 0)
                                {
                                    sb.AppendFormat("\n\t\t\t\tTable row query map: {0}", tqc.TableRowQueryMap.Count);
                                    foreach (var i in tqc.TableRowQueryMap)
                                    {
                                        sb.AppendFormat("\n\t\t\t\t\tRowId: {0}", i.Key);
                                    }
                                }
                            }
                            catch 
                            { 
                            }
                            
                        }
                    }
                    sb.AppendFormat("\n\tEnumeration query map: {0}", _enumQueryContextMap.Count);
                    foreach (var item in _enumQueryContextMap)
                    {
                        sb.AppendFormat("\n\t\tEnum-Uri: {0}", item.Key);
                        List<QueryContext> qcList = item.Value;
                        if (qcList != null)
                        {
                            foreach (var qc in qcList)
                            {
                                if (qc.Parameter != null)
                                {
                                    sb.AppendFormat("\n\t\t\tParameter-Uri: {0}", qc.Parameter.Uri);
                                }
                            }
                        }
                    }
                }
                // This still runs under the _queryContextMap lock but no longer under the enum
                // lock. Each table produces its own dump string, which is logged as a separate
                // entry.
                foreach (var item in _queryContextMap)
                {
                    ParameterTable pt = item.Value.Parameter as ParameterTable;
                    if (pt != null)
                    {
                        tableDumps.Add(pt.Dump());
                    }
                }
            }


            Log.Write(LogDictionary.Category.DBG, sb.ToString());
            foreach (var str in tableDumps)
            {
                Log.Write(LogDictionary.Category.DBG, str);
            }
        }

        /// <summary>
        /// Obtains a fresh id from the client and records which uri it was issued for. The response
        /// handlers accept a reply only if the uri it names equals this recorded one.
        /// Dictionary.Add throws if the client hands out an id that is still recorded.
        /// </summary>
        private int NewTransactionId(string uri)
        {
            int result = _ccspClient.NewTransactionId();
            lock (_txnIdUriMap)
            {
                _txnIdUriMap.Add(result, uri);
            }
            return result;
        }

        /// <summary>
        /// Undoes both bookkeeping steps for a query whose send failed, so a later Execute of the
        /// same uri is not refused as a duplicate.
        /// </summary>
        private void RemoveFromQueryContextTxnIdMap(string uri, int txnId)
        {
            RemoveFromQueryContextMap(uri);
            RemoveFromTxnIdUriMap(txnId);
        }

        private void RemoveFromQueryContextMap(string uri)
        {
            lock (_queryContextMap)
            {
                _queryContextMap.Remove(uri);
            }
        }

        private void RemoveFromTxnIdUriMap(int txnId)
        {
            lock (_txnIdUriMap)
            {
                _txnIdUriMap.Remove(txnId);
            }
        }

        /// <summary>
        /// Reads under the same lock that guards writes. On a miss, uri is null, and the handlers
        /// pass that null on to NotifyError.
        /// </summary>
        private bool TryGetTxnIdUri(int txnId, out string uri)
        {
            lock (_txnIdUriMap)
            {
                return _txnIdUriMap.TryGetValue(txnId, out uri);
            }
        }
        #region Parameter Read Routines

        /// <summary>
        /// Values of the OBJTYPE property that the handlers act on. ResponseHandler handles Range,
        /// Enum, String and Table, TableColumnResponseHandler the column kinds, and
        /// TableRowCellsResponseHandler the cell kinds. Any other value reaches a default branch.
        /// </summary>
        private static class ParameterObjectType
        {
            public const int Range = 5;
            public const int Enum = 6;
            public const int String = 7;
            public const int Table = 10;
            public const int TableColumnRange = 11;
            public const int TableColumnEnum = 12;
            public const int TableColumnString = 13;
            public const int TableCellRange = 14;
            public const int TableCellEnum = 15;
            public const int TableCellString = 16;
            public const int TableColumnKeyedString = 19;
            public const int TableCellKeyedString = 20;
        }

        /// <summary>
        /// Holds a built column together with its id and Z order until every column reply has
        /// arrived and the list can be sorted.
        /// </summary>
        private class ParameterTableColumnZNumber
        {
            public int ZNumber { get; set; }

            public int ColumnId { get; set; }

            public ParameterTableColumn Column { get; set; }
        }

        /// <summary>
        /// Per-uri discovery state. It holds the device the query belongs to, used to form enum
        /// uris and look up folder names, and the Parameter once one has been created.
        /// </summary>
        private class QueryContext
        {
            public QueryContext(Device device)
            {
                ModelDevice = device;
            }
            public Parameter Parameter { get; set; }
            public Device ModelDevice { get; set; }
        }

        /// <summary>
        /// Context used for tables. Its TableQueryMap holds the uris of both column queries
        /// (table.col) and cell queries (table.col.row) still awaiting a reply; when the map
        /// drains, the current phase is finished.
        /// </summary>
        private class TableQueryContext : QueryContext
        {
            public TableQueryContext(Device device)
                : base(device)
            {
            }
            //string is Uri, bool is whether the query is sent
            public Dictionary<string, bool> TableQueryMap = new Dictionary<string, bool>();
            //int is the row id
            public Dictionary<int, ParameterTableRow> TableRowQueryMap = new Dictionary<int, ParameterTableRow>();
            /// <summary>
            /// Columns collected from column replies in arrival order, kept here until they are
            /// sorted by Z number.
            /// </summary>
            public List<ParameterTableColumnZNumber> TableColumnOrderList = new List<ParameterTableColumnZNumber>();
        }

        #region Step 1: Kick-off the discovery and distribute the task between state and transaction ids
        /// <summary>
        /// Starts discovery of one parameter. It rejects empty uris, uris already being discovered
        /// and devices the Model does not hold, then registers a context and sends a Query whose
        /// reply goes to ResponseHandler. True means only that the query was sent; the result
        /// arrives later through the callbacks.
        /// </summary>
        public bool Execute(string parameterUri, string deviceUri)
        {
            if (string.IsNullOrEmpty(parameterUri))
            {
                if (Log.CanWrite(LogDictionary.Category.DBG))
                {
                    Log.Write(LogDictionary.Category.DBG, string.Format("CcspParameterDiscoveryHelper:Execute()-> Bad arguments Uri = [{0}]", parameterUri));
                }
                return false;
            }

            // The duplicate check and the insertion happen under one lock, so two concurrent calls
            // for the same uri cannot both register.
            lock (_queryContextMap)
            {
                if (_queryContextMap.ContainsKey(parameterUri))
                {
                    if (Log.CanWrite(LogDictionary.Category.DBG))
                    {
                        Log.Write(LogDictionary.Category.DBG, string.Format("CcspParameterDiscoveryHelper:Execute()-> Duplicate execute on Uri = [{0}]", parameterUri));
                    }
                    return false;
                }
                else
                {
                    Device device = _dataModel.Retrieve<Device>(deviceUri);
                    if (device == null)
                    {
                        return false;
                    }
                    else
                    {
                        QueryContext qc = new QueryContext(device);
                        _queryContextMap.Add(parameterUri, qc);
                    }
                }
            }

            // The uri is split on ':' into the parts passed to the client; every send in this
            // class splits its uri the same way.
            int txnId = NewTransactionId(parameterUri);
            if (!_ccspClient.Send(txnId, parameterUri.Split(':'), CmdType.Query, PropType.NULL, null, ResponseHandler))
            {
                RemoveFromQueryContextTxnIdMap(parameterUri, txnId);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Second stage for a table, reached from ResponseHandler once the table's context holds a
        /// ParameterTable. It marks the header phase, optionally asks for child table names, and
        /// queries each column by index. A failed child-name send returns false at once; a failed
        /// column send makes the result false while the other columns still go out.
        /// </summary>
        public bool ExecuteParameterTable(string parameterTableUri, string deviceUri)
        {
            if (string.IsNullOrEmpty(parameterTableUri))
            {
                if (Log.CanWrite(LogDictionary.Category.DBG))
                {
                    Log.Write(LogDictionary.Category.DBG, string.Format("CcspParameterDiscoveryHelper:Execute()-> Bad arguments Uri = [{0}]", parameterTableUri));
                }
                return false;
            }

            QueryContext qc = null;
            lock (_queryContextMap)
            {
                if (_queryContextMap.TryGetValue(parameterTableUri, out qc))
                {
                    if (qc == null || !(qc.Parameter is ParameterTable))
                    {
                        if (Log.CanWrite(LogDictionary.Category.DBG))
                        {
                            Log.Write(LogDictionary.Category.DBG, string.Format("CcspParameterDiscoveryHelper:ExecuteParameterTable()-> Invalid query context for Uri = [{0}]", parameterTableUri));
                        }
                        return false;
                    }
                }
                else
                {
                    if (Log.CanWrite(LogDictionary.Category.DBG))
                    {
                        Log.Write(LogDictionary.Category.DBG, string.Format("CcspParameterDiscoveryHelper:ExecuteParameterTable()-> Invalid parameter table = [{0}]", parameterTableUri));
                    }
                    return false;
                }
            }

            // The check above guarantees a ParameterTable, and this class gives a table parameter
            // only to TableQueryContext instances, so both casts succeed.
            TableQueryContext tqc = qc as TableQueryContext;
            ParameterTable pt = tqc.Parameter as ParameterTable;
            // While the status is QueryingHeader, ExecuteParameterTableRow refuses rows.
            // TableColumnResponseHandler moves the status to QueryingRowTopology once all columns
            // are in.
            pt.TableQueryStatus = ParameterTable.QueryStatus.QueryingHeader;

            int txnId = NewTransactionId(parameterTableUri);
            // Child table names are fetched with an Invoke rather than a Query. The reply only
            // renames existing child table entries and takes no part in the TableQueryMap count.
            if (pt.HasChildTables)
            {
                if (!_ccspClient.Send(txnId, 
                    parameterTableUri.Split(':'), 
                    CmdType.Invoke,
                    PropType.TABLE_GET_CHILD_NAME,
                    null,
                    TableChildTableNamesResponseHandler))
                {
                    RemoveFromQueryContextTxnIdMap(parameterTableUri, txnId);
                    return false;
                }
            }

            bool result = true;

            if (pt.TableColumnCount > 0)
            {
                for (int i = 0; i < pt.TableColumnCount; i++)
                {
                    // Columns are addressed by index, so a table T with TableColumnCount 3 gets
                    // queries for T.0, T.1 and T.2. Each uri enters TableQueryMap before its send,
                    // so the reply handler can count down to zero.
                    string colUri = string.Format("{0}.{1}", parameterTableUri, i);
                    lock (tqc.TableQueryMap)
                    {
                        tqc.TableQueryMap.Add(colUri, false);
                    }
                    txnId = NewTransactionId(colUri);
                    if (!_ccspClient.Send(txnId, colUri.Split(':'), CmdType.Query, PropType.NULL, null, TableColumnResponseHandler))
                    {
                        RemoveFromTxnIdUriMap(txnId);
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Queries every cell of one row. The table must already have a context, unless ptFromCache
        /// supplies a cached table; then a new TableQueryContext is built around it. The row is
        /// refused while the header is still being read and when the same row is already pending.
        /// Otherwise a ParameterTableRow is registered, and one query per registered column goes to
        /// TableRowCellsResponseHandler.
        /// </summary>
        public bool ExecuteParameterTableRow(string parameterTableUri, int rowId, ParameterTable ptFromCache = null)
        {
            QueryContext qc = null;
            lock (_queryContextMap)
            {
                if (_queryContextMap.TryGetValue(parameterTableUri, out qc))
                {
                    if (qc == null || !(qc.Parameter is ParameterTable))
                    {
                        return false;
                    }
                }
                else
                {
                    if (ptFromCache != null)
                    {
                        //We should look up the device and call qc.ModelDevice to fix the error in Send
                        string deviceUri = parameterTableUri.Substring(0, parameterTableUri.LastIndexOf('.', parameterTableUri.LastIndexOf('.') - 1));
                        // A table uri is its device uri followed by two more dot-separated
                        // segments, so dropping the last two segments gives the device: for D.4.9
                        // the device is D.
                        Device d = _dataModel.Retrieve<Device>(deviceUri);
                        if (d == null)
                        {
                            return false;
                        }
                        qc = new TableQueryContext(d);
                        _queryContextMap.Add(parameterTableUri, qc);
                        // Parameter is set inside the same lock that added the context, so other
                        // threads never see the new context without its table.
                        qc.Parameter = ptFromCache;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            TableQueryContext tqc = qc as TableQueryContext;
            ParameterTable pt = tqc.Parameter as ParameterTable;
            // This relies on the QueryStatus ordering: a table whose header is still being read
            // refuses a new row query. From QueryingRowTopology on (QueryingRow, Complete) it is
            // accepted.
            if (pt.TableQueryStatus < ParameterTable.QueryStatus.QueryingRowTopology)
            {
                return false;
            }
            // A new row query returns the table to QueryingRow even if it was Complete.
            // TableRowCellsResponseHandler marks it Complete again once no cell reply is
            // outstanding.
            pt.TableQueryStatus = ParameterTable.QueryStatus.QueryingRow;

            lock (tqc.TableRowQueryMap)
            {
                if (tqc.TableRowQueryMap.ContainsKey(rowId))
                {
                    if (Log.CanWrite(LogDictionary.Category.DBG))
                    {
                        Log.Write(LogDictionary.Category.DBG, string.Format("CcspParameterDiscoveryHelper:ExecuteParameterTableRow()-> ParameterTable [{0}] Row Query [{1}] exists",
                            parameterTableUri, rowId));
                    }
                    // A repeated request for a row still in progress sets the status to Complete
                    // and returns false; the row that is already pending keeps running.
                    pt.TableQueryStatus = ParameterTable.QueryStatus.Complete;
                    return false;
                }

                ObservableCollection<IParameterTableColumn> colCopy = pt.Columns as ObservableCollection<IParameterTableColumn>;
                // The row is registered before its cell queries go out, so replies that arrive
                // quickly find it in TableRowQueryMap.
                tqc.TableRowQueryMap.Add(rowId, new ParameterTableRow(rowId, colCopy));
            
                foreach (KeyValuePair<int, ParameterTableColumn> item in (qc.Parameter as ParameterTable).ColumnIdInstanceMap)
                {
                    // A cell uri appends the column id and then the row id: column 3 of row 12 in
                    // table T is T.3.12. TableRowCellsResponseHandler and
                    // UpdateParameterTableRowCellProperties parse this form back.
                    string colUri = parameterTableUri + "." + item.Key + "." + rowId;
                    lock (tqc.TableQueryMap)
                    {
                        // A cell uri that is already pending is not queried a second time.
                        if (!tqc.TableQueryMap.ContainsKey(colUri))
                        {
                            tqc.TableQueryMap.Add(colUri, false);
                            int txnId = NewTransactionId(colUri);
                            if (!_ccspClient.Send(txnId, colUri.Split(':'), CmdType.Query, PropType.NULL, null, TableRowCellsResponseHandler))
                            {
                                RemoveFromTxnIdUriMap(txnId);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Forwards a property change for one table cell to its Parameter, but only while the
        /// cell's row is still being discovered. Rows already dispatched have left
        /// TableRowQueryMap, and finished tables have no context, so changes for them are dropped
        /// here without logging.
        /// </summary>
        public void UpdateParameterTableRowCellProperties(string uri, PropertyDictionary properties, bool bForceUpdate)
        {
            // For uri T.3.12, rowId is 12, colId is the string "3", and the table uri is T.
            // int.Parse throws FormatException if the last segment is not a number.
            string[] items = uri.Split('.');
            int rowId = int.Parse(items[items.Length - 1]);
            string colId = items[items.Length - 2];

            string ptUri = uri.Substring(0, uri.LastIndexOf('.', uri.LastIndexOf('.') - 1));
            QueryContext qc = null;
            TableQueryContext tqc = null;
            lock (_queryContextMap)
            {
                _queryContextMap.TryGetValue(ptUri, out qc);
                tqc = qc as TableQueryContext;
                if (tqc == null)
                {
                    return;
                }
            }

            ParameterTableRow row = null;
            lock (tqc.TableRowQueryMap)
            {
                if (tqc.TableRowQueryMap.TryGetValue(rowId, out row) && row != null)
                {
                    // Row parameters are looked up by the column id string exactly as parsed from
                    // the uri.
                    if (row.Parameters.ContainsKey(colId))
                    {
                        // An entry that is not a Parameter gets no update; the notification is
                        // only logged.
                        var param = row.Parameters[colId] as Parameter;
                        if (param != null)
                        {
                            param.Notify(uri, properties, bForceUpdate);
                        }
                        else
                        {
                            if (Log.CanWrite(LogDictionary.Category.DBG))
                            {
                                Log.Write(LogDictionary.Category.DBG, string.Format("CcspParameterDiscoveryHelper:Update()-> Receive property update notification while the parameter in the cell is not being queried yet. Uri = [{0}], Properties = [{1}]",
                                    uri, properties.ToString()));
                            }
                        }
                    }
                    else
                    {
                        if (Log.CanWrite(LogDictionary.Category.DBG))
                        {
                            Log.Write(LogDictionary.Category.DBG, string.Format("CcspParameterDiscoveryHelper:Update()-> Fail to find the cell. Uri = [{0}], Properties = [{1}]",
                                uri, properties.ToString()));
                        }
                    }
                }
            }
        }
        #endregion
        #region Step 2: mix the result of property query and discovery
        /// <summary>
        /// Reports a failure for a uri through the error callback, tagged RequestType.Parameter.
        /// The uri is null when a reply's transaction id was unknown.
        /// </summary>
        private void NotifyError(string uri, Exception err)
        {
            if (_OnParameterQueryError != null)
            {
                _OnParameterQueryError(uri, RequestType.Parameter, null, err);
            }
        }

        private void NotifyParameter(string uri, IParameter parameter)
        {
            if (_OnParameterQueryCompleted != null)
            {
                _OnParameterQueryCompleted(uri, parameter);
            }
        }
        #region Parameter Response handlers 
        /// <summary>
        /// Handles the reply to the query sent by Execute. It checks the transaction, reads OBJTYPE
        /// and builds a parameter of that kind. Range and string parameters, and enums whose items
        /// are already cached, finish here: they are added to the Model, their context is removed
        /// and the callback fires. Uncached enums wait for EnumResponseHandler, and tables are
        /// handed to ExecuteParameterTable.
        /// </summary>
        private void ResponseHandler(string uri, PropertyDictionary properties, int transactionId)
        {
            string queryUri = null;
            // The map is read under its lock, as every write to it. A response whose
            // transaction id is unknown reports a null uri.
            if (!TryGetTxnIdUri(transactionId, out queryUri) || queryUri != uri)
            {
                NotifyError(queryUri, new CcspError(ErrorMessage.QueryUriMismatch));
                return;
            }
            // The transaction is removed as soon as it is matched, so a second reply with the same
            // id is reported as a mismatch.
            RemoveFromTxnIdUriMap(transactionId);

            // Without OBJTYPE no parameter kind can be chosen, so the reply is reported as an
            // error.
            int objType;
            if (!properties.TryGetValue(PropType.OBJTYPE.ToString(), out objType))
            {
                NotifyError(uri, new CcspError(ErrorMessage.QueryNoObjectType));
                return;
            }

            bool bNotifyInside = false;  // Set if the parameter update is done here and don't need to be passed to app
            Parameter parameter = null;  // The parameter update to be processed 
            switch (objType)
            {
                case ParameterObjectType.Range:

                    parameter = new ParameterRange();
                    bNotifyInside = true;

                    break;

                case ParameterObjectType.Enum:

                    parameter = new ParameterEnum();
                    int enumId = -1;
                    // If the the enum type and don't have the object id, just don't return the enum
                    if (!properties.TryGetValue(PropType.ENUMREF.ToString(), out enumId))
                    {
                        // Here bNotifyInside stays false, so further down the ParameterEnum is
                        // only stored on its context and no callback fires.
                        break;
                    }

                    // The context map is locked first and the enum map inside it, the order used
                    // by every method that holds both.
                    lock (_queryContextMap)
                    {
                        QueryContext qcTemp = null;
                        _queryContextMap.TryGetValue(uri, out qcTemp);
                        if (qcTemp == null)
                        {
                            return;
                        }
                        // The enum lives in the Model under the device uri, ".2." and the enum id:
                        // on device D, enum id 5 is D.2.5.
                        string enumUri = qcTemp.ModelDevice.Uri + ".2." + enumId;
                        EnumItems enums = _dataModel.Retrieve<EnumItems>(enumUri);
                        // On a cache miss, the context joins the list of waiters for this enum and
                        // a query is sent. Parameters that use the same uncached enum share one
                        // list, and EnumResponseHandler completes each of them.
                        if (enums == null) //the enum is not cached
                        {
                            lock (_enumQueryContextMap)
                            {
                                List<QueryContext> qcList = null;
                                _enumQueryContextMap.TryGetValue(enumUri, out qcList);
                                if (qcList == null)
                                {
                                    qcList = new List<QueryContext>();
                                    _enumQueryContextMap.Add(enumUri, qcList);
                                }
                                // The context's Parameter is assigned further down, after this
                                // lock is released; EnumResponseHandler later reads it from this
                                // same context object.
                                qcList.Add(_queryContextMap[uri]); // put the enum into query as dependency
                            }

                            int txnId = NewTransactionId(enumUri);
                            if (!_ccspClient.Send(txnId, enumUri.Split(':'), CmdType.Query, PropType.NULL, null, EnumResponseHandler))
                            {
                                RemoveFromTxnIdUriMap(txnId);
                            }
                        }
                        else // Retrieve from the cache
                        {
                            // EnumItems is used as a PropertyDictionary here. The cached items are
                            // fed to the new ParameterEnum like reply properties, so the parameter
                            // can finish in this call.
                            PropertyDictionary pd = enums;
                            parameter.Notify(uri, pd);
                            bNotifyInside = true;
                        }
                    }

                    break;

                case ParameterObjectType.String:

                    parameter = new ParameterString();
                    bNotifyInside = true;

                    break;

                // A table cannot finish from one reply. Its plain context is replaced by a
                // TableQueryContext for the same uri and device, the reply is applied to a new
                // ParameterTable, and ExecuteParameterTable continues the discovery. The GUI hint
                // handling below does not run for tables.
                case ParameterObjectType.Table:

                    {
                        parameter = new ParameterTable();
                        QueryContext plainContext = null;
                        QueryContext tableContext = null;
                        lock (_queryContextMap)
                        {
                            _queryContextMap.TryGetValue(uri, out plainContext);
                            tableContext = new TableQueryContext(plainContext.ModelDevice);
                            _queryContextMap.Remove(uri);
                            _queryContextMap.Add(uri, tableContext);
                        }
                        // ExecuteParameterTable reads HasChildTables and TableColumnCount from
                        // this parameter, so the reply properties are applied to it first.
                        parameter.Notify(uri, properties);

                        // The context gets its Parameter before ExecuteParameterTable runs,
                        // because that method rejects contexts whose Parameter is not a
                        // ParameterTable.
                        tableContext.Parameter = parameter;

                        //Assume it's a pure table for now, but later, we'll change the Parameter inside

                        ExecuteParameterTable(uri, plainContext.ModelDevice.Uri);
                        return;
                    }

                default:
                    NotifyError(uri, new CcspError(ErrorMessage.QueryWrongObjectType));
                    return;
            }

            // 
            // By here, I haven't finished handle the parameter properties so far
            // 
            string guiHint = GetGuiHintString(properties);

            // The 'C' hint item selects the control: for a hint of "/3;CEB;Z02", ctrlStr is "CEB"
            // and control is EditBox.
            string ctrlStr = GetSpecificGuiHintItem(guiHint, 'C');

            var control = GetPreferControlType(ctrlStr);
            // Add "PreferControlType" property in the property dictionary
            properties.Add(BindingDictionary.Parameter.PreferControlType, control);

            // Only hyperlink controls get WebLinkInfo. GetWebLinkInfo can return null or an empty
            // string, and that value is stored as is.
            if (control == ControlType.HyperlinkButton)
            {
                var mode = GetWebLinkInfo(ctrlStr, uri);
                // Add "WebLinkInfo" property in the property dictionary
                properties.Add(BindingDictionary.ParameterString.WebLinkInfo, mode);
            }

            // The parameter is notified with the enriched properties, so PreferControlType and
            // WebLinkInfo reach it together with the rest of the reply.
            parameter.Notify(uri, properties);
            
            QueryContext qc = null;
            lock (_queryContextMap)
            {
                _queryContextMap.TryGetValue(uri, out qc);
            }
            // The context is missing if HandleDeviceInactive removed it while the reply was in
            // flight; the error callback is used instead.
            if (qc == null)
            {
                NotifyError(uri, new CcspError(ErrorMessage.NullQueryContext));
                return;
            }
            // When the work is not finished here, as for an enum still waiting on its items, the
            // parameter is kept on the context for EnumResponseHandler to complete.
            if (!bNotifyInside)
            {
                qc.Parameter = parameter;
            }
            else
            {
                // An ArgumentException is treated as the uri already being in the Model: it is
                // logged, and the new parameter is still reported.
                try
                {
                    _dataModel.Add(uri, parameter);
                }
                catch (ArgumentException)
                {
                    if (Log.CanWrite(LogDictionary.Category.DBG))
                    {
                        Log.Write(LogDictionary.Category.DBG, string.Format("CcspParameterDiscoveryHelper:ResponseHandler()-> IParameter Uri [{0}] exists",
                            uri));
                    }
                }
                RemoveFromQueryContextMap(uri);
                NotifyParameter(uri, parameter);
            }
        }

        /// <summary>
        /// Handles the reply to an enum query sent by ResponseHandler or
        /// TableColumnResponseHandler. It caches the enum in the Model if it is not already there,
        /// completes each waiting plain parameter with the enum properties, and drops the enum's
        /// waiting list. Table contexts in the list are skipped; their columns take labels from the
        /// cached enum when the row topology arrives.
        /// </summary>
        private void EnumResponseHandler(string enumUri, PropertyDictionary properties, int transactionId)
        {
            // A null reply is dropped without touching the transaction map or the waiting list.
            if (properties == null)
            {
                return;
            }

            string queryUri = null;
            if (!TryGetTxnIdUri(transactionId, out queryUri) || queryUri != enumUri)
            {
                NotifyError(queryUri, new CcspError(ErrorMessage.QueryUriMismatch));
                return;
            }
            RemoveFromTxnIdUriMap(transactionId);

            List<QueryContext> notifyQuery = null; // For the collection of parameters to notify

            lock (_queryContextMap)
            {
                lock (_enumQueryContextMap)
                {
                    List<QueryContext> qcList = null;
                    _enumQueryContextMap.TryGetValue(enumUri, out qcList);
                    if (qcList == null)
                    {
                        NotifyError(enumUri, new CcspError(ErrorMessage.NullQueryContext));
                        return;
                    }

                    // Lists are always created with a first entry, so First finds one; only a null
                    // entry has to be checked.
                    QueryContext parent = qcList.First();
                    if (parent == null)
                    {
                        NotifyError(enumUri, new CcspError(ErrorMessage.NullQueryContext));
                        return;
                    }

                    // If another reply has already cached this enum, that copy stays. The waiters
                    // are still notified with this reply's properties.
                    EnumItems enums = _dataModel.Retrieve<EnumItems>(enumUri);
                    
                    if (enums != null)
                    {
                        if (Log.CanWrite(LogDictionary.Category.DBG))
                        {
                            Log.Write(LogDictionary.Category.DBG, string.Format("EnumResponseHandler: Enum is already cached in the device {0}", enumUri));
                        }
                    }
                    else
                    {
                        enums = new EnumItems(properties);
                        _dataModel.Add(enumUri, enums);
                    }

                    foreach (QueryContext qc in qcList) //Notify all parameters that rely on this enum
                    {
                        if (qc.Parameter is ParameterTable) // Table is the only object requires multiple queries
                        {
                            continue;
                        }
                        // The enum reply fills in the items of a ParameterEnum whose other
                        // properties came from its own reply. The parameter is then added to the
                        // Model and its context removed, as for parameters finished in
                        // ResponseHandler.
                        qc.Parameter.Notify(enumUri, properties);
                        try
                        {
                            _dataModel.Add(qc.Parameter.Uri, qc.Parameter);
                        }
                        catch (ArgumentException)
                        {
                            if (Log.CanWrite(LogDictionary.Category.DBG))
                            {
                                Log.Write(LogDictionary.Category.DBG, string.Format("CcspParameterDiscoveryHelper:ResponseHandler()-> Parameter Uri [{0}] exists",
                                    qc.Parameter.Uri));
                            }
                        }
                        _queryContextMap.Remove(qc.Parameter.Uri);
                        if (notifyQuery == null)
                        {
                            notifyQuery = new List<QueryContext>();
                        }
                        notifyQuery.Add(qc);
                    }
                    // The enum's waiting list is removed even if it held table contexts.
                    _enumQueryContextMap.Remove(enumUri);
                }
            }

            // Callbacks are raised only after both locks have been released.
            if (notifyQuery != null)
            {
                foreach (QueryContext qc in notifyQuery)
                {
                    NotifyParameter(qc.Parameter.Uri, qc.Parameter);
                }   
            }
        }

        #endregion
        /// <summary>
        /// Applies child table names from the TABLE_GET_CHILD_NAME reply. Each name arrives as
        /// UTF-8 bytes and is set, by position, on the matching entry of ChildTableInfoList. If the
        /// reply lacks the property or its count differs from the list, nothing changes and no
        /// error is reported.
        /// </summary>
        private void TableChildTableNamesResponseHandler(string uri, PropertyDictionary properties, int transactionId)
        {
            string queryUri = null;
            if (!TryGetTxnIdUri(transactionId, out queryUri) || queryUri != uri)
            {
                NotifyError(queryUri, new CcspError(ErrorMessage.QueryUriMismatch));
                return;
            }
            RemoveFromTxnIdUriMap(transactionId);

            QueryContext qc = null;
            lock (_queryContextMap)
            {
                _queryContextMap.TryGetValue(uri, out qc);
                if (qc == null)
                {
                    NotifyError(uri, new CcspError(ErrorMessage.NullQueryContext));
                    return;
                }
            }

            ParameterTable pt = qc.Parameter as ParameterTable;
            if (pt == null)
            {
                NotifyError(uri, new CcspError(ErrorMessage.NullParameterTable));
                return;
            }

            var observableParameterTableChildTableInfoList = (pt.ChildTableInfoList as ObservableCollection<IParameterTableChildTableInfo>);
            byte[][] childTableInfoList;
           
            if (properties.TryGetValue(PropType.TABLE_GET_CHILD_NAME.ToString(), out childTableInfoList))
            {
                if (childTableInfoList != null && childTableInfoList.Length == observableParameterTableChildTableInfoList.Count)
                {
                    for (int i = 0; i < childTableInfoList.Length; i++)
                    {
                        (observableParameterTableChildTableInfoList[i] as ParameterTableChildTableInfo).SetName(System.Text.Encoding.UTF8.GetString(childTableInfoList[i], 0, childTableInfoList[i].Length));
                    }
                }
            }
    
        }

        /// <summary>
        /// Handles one column reply during the table header phase. It builds a column of the
        /// reported kind, taking name, group, control type and Z order from the reply, and stages
        /// it; enum columns also register the enum they need. When the last pending column arrives,
        /// columns are sorted by Z, added to the table, group names are rebuilt and the row
        /// topology is requested.
        /// </summary>
        private void TableColumnResponseHandler(string uri, PropertyDictionary properties, int transactionId)
        {
            string queryUri = null;
            if (!TryGetTxnIdUri(transactionId, out queryUri) || queryUri != uri)
            {
                NotifyError(queryUri, new CcspError(ErrorMessage.QueryUriMismatch));
                return;
            }
            RemoveFromTxnIdUriMap(transactionId);

            int objType;
            if (!properties.TryGetValue(PropType.OBJTYPE.ToString(), out objType))
            {
                NotifyError(uri, new CcspError(ErrorMessage.QueryNoObjectType));
                return;
            }

            // Column uris are the table uri plus an index, so T.3 gives column id 3 and table uri
            // T.
            int last = uri.LastIndexOf('.') + 1;
            int columnId = int.Parse(uri.Substring(last, uri.Length - last));
            string tableUri = uri.Substring(0, uri.LastIndexOf('.'));

            QueryContext qc = null;
            TableQueryContext tqc = null;
            lock (_queryContextMap)
            {
                _queryContextMap.TryGetValue(tableUri, out qc);
                tqc = qc as TableQueryContext;
                if (tqc == null)
                {
                    NotifyError(uri, new CcspError(ErrorMessage.NullQueryContext));
                    return;
                }
            }

            // Control type and web link come from the same 'C' hint item as in ResponseHandler.
            string guiHint = GetGuiHintString(properties);
            string ctrlStr = GetSpecificGuiHintItem(guiHint, 'C');
            var control = GetPreferControlType(ctrlStr);
            string mode = null;
            if (control == ControlType.HyperlinkButton)
            {
                mode = GetWebLinkInfo(ctrlStr, uri);
            }

            string zStr = GetSpecificGuiHintItem(guiHint, 'Z');
            // The Z item holds a hex number after the letter, so "Z1A" gives 26. A column with no
            // Z item gets -1.
            int zValue = zStr != null ? Convert.ToInt32(zStr.TrimStart('Z'), 16) : -1;

            string groupName = GetTableColumnGroupName(guiHint, tqc);

            // Move all the columns that corresponding to the table
            ParameterTable pt = tqc.Parameter as ParameterTable;
            switch (objType)
            {
                // The key column takes the last entry of the table's KeyNames as its name, and no
                // control type is set on it.
                case ParameterObjectType.TableColumnKeyedString:
                    {
                        ParameterTableKeyColumn column = new ParameterTableKeyColumn();
                        column.SetName(pt.KeyNames[pt.KeyNames.Count() - 1]);
                        column.SetGroupName(groupName);
                        tqc.TableColumnOrderList.Add(new ParameterTableColumnZNumber() { ZNumber = zValue, ColumnId = columnId, Column = column });
                    }
                    break;

                case ParameterObjectType.TableColumnRange:
                    {
                        string name;
                        // A range or string column reply without a Name adds no column, but its
                        // uri is still removed from TableQueryMap below, so the count still
                        // reaches zero.
                        if (!properties.TryGetValue(BindingDictionary.Parameter.Name, out name))
                        { break; }
                        ParameterTableColumn column = new ParameterTableColumn();
                        column.SetName(name);
                        column.SetGroupName(groupName);
                        column.SetPreferredControlType(control);
                        tqc.TableColumnOrderList.Add(new ParameterTableColumnZNumber() { ZNumber = zValue, ColumnId = columnId, Column = column });
                        //No item is needed for range
                    }
                    break;

                case ParameterObjectType.TableColumnString:
                    {
                        string name;
                        if (!properties.TryGetValue(BindingDictionary.Parameter.Name, out name))
                        { break; }
                        ParameterTableStringColumn column = new ParameterTableStringColumn();
                        column.SetName(name);
                        column.SetGroupName(groupName);
                        column.SetPreferredControlType(control);
                        column.SetWebLinkInfo(mode);
                        tqc.TableColumnOrderList.Add(new ParameterTableColumnZNumber() { ZNumber = zValue, ColumnId = columnId, Column = column });
                    }
                    break;

                case ParameterObjectType.TableColumnEnum:
                    {
                        ParameterTableEnumColumn column = null;
                        string name;
                        // An enum column is created only when the reply names it, but its enum
                        // dependency below is registered either way.
                        if (properties.TryGetValue(BindingDictionary.Parameter.Name, out name))
                        {
                            column = new ParameterTableEnumColumn();
                            column.SetName(name);
                            column.SetGroupName(groupName);
                            column.SetPreferredControlType(control);
                            tqc.TableColumnOrderList.Add(new ParameterTableColumnZNumber() { ZNumber = zValue, ColumnId = columnId, Column = column });
                        }
                        int enumId = -1;
                        // If the the enum type and don't have the object id, just don't return the enum
                        if (!properties.TryGetValue(PropType.ENUMREF.ToString(), out enumId))
                        {
                            break;
                        }

                        // The enum uri is built from the column uri by dropping three trailing
                        // segments and appending 2 and the enum id. Column D.4.9.3 with enum id 5
                        // gives D.2.5, the same uri ResponseHandler builds from the device.
                        string enumUri = uri.Substring(0, uri.LastIndexOf('.', uri.LastIndexOf('.', uri.LastIndexOf('.') - 1) - 1) + 1);
                        enumUri += ("2." + enumId);
                        bool sentQuery = false; // If the enum has already been cached, we don't need to send query for it
                            
                        // When the enum is cached, labels go onto the column right away. Otherwise
                        // the table context joins the enum's waiters, and a query is sent after
                        // the column bookkeeping below.
                        EnumItems enums = _dataModel.Retrieve<EnumItems>(enumUri);
                        if (enums == null)
                        {
							lock (_enumQueryContextMap)
							{
								List<QueryContext> qcList = null;
								_enumQueryContextMap.TryGetValue(enumUri, out qcList);
								if (qcList == null)
								{
									qcList = new List<QueryContext>();
									_enumQueryContextMap.Add(enumUri, qcList);
								}
								// The table context is listed so that the enum reply caches the
								// items; EnumResponseHandler skips table contexts when notifying.
								qcList.Add(tqc); // put the enum into query as dependency								
							}

                            sentQuery = true;
                        }
                        else
                        {
                            PropertyDictionary pd = enums;
                            string[] enumVals;
                            if (column != null && pd.TryGetValue(BindingDictionary.ParameterEnum.EnumLabels, out enumVals))
                            {
                                column.SetLabels(enumVals);
                            }
                        }

						// EnumUriColumnIdListMap tells TableRowCollectionTopologyResponseHandler
						// which columns take labels from which enum. Several columns may share one
						// enum uri.
						lock (pt.EnumUriColumnIdListMap)
						{
							List<int> l;
							if(pt.EnumUriColumnIdListMap.TryGetValue(enumUri, out l)) 
							{
								if (l == null)
								{
									l = new List<int>();
									l.Add(columnId);
								}
								l.Add(columnId);
							}
							else
							{
								l = new List<int>();
								l.Add(columnId);
								pt.EnumUriColumnIdListMap.Add(enumUri, l);
							}
						}
						
                        // The query is sent only after the table context has joined the enum's
                        // waiting list, so the reply finds its waiter.
                        if (sentQuery)
                        {
                            //Send query to get the enum items
							int txnId = NewTransactionId(enumUri);
							if (!_ccspClient.Send(txnId, enumUri.Split(':'), CmdType.Query, PropType.NULL, null, EnumResponseHandler))
							{
								RemoveFromTxnIdUriMap(txnId);
							}
                        }
                        break;
                    }
                default:
                    {
                        if (Log.CanWrite(LogDictionary.Category.DBG))
                        {
                            string s = string.Format("TableColumnResponseHandler() -> Unprocessed Column: {0}, Object-Type: {1}", uri, objType);
                            Log.Write(LogDictionary.Category.DBG, s);
                        }
                    }
                    break;
            }

            // Column replies count TableQueryMap down, and the reply that empties it finishes the
            // header phase.
            lock (tqc.TableQueryMap)
            {
                tqc.TableQueryMap.Remove(uri);
            }
            // Columns are sorted by Z number and then given their column id as text for Id. Each
            // is added to the table's Columns and registered in its id map;
            // ExecuteParameterTableRow later queries one cell per registered id.
            if (tqc.TableQueryMap.Count == 0)
            {
                //Sort the columns
                tqc.TableColumnOrderList.Sort(CompareParameterTableColumnZNumber);

                //Then start to build the column
                var obc = pt.Columns as ObservableCollection<IParameterTableColumn>;
                foreach (var column in tqc.TableColumnOrderList)
                {
                    column.Column.SetId(string.Format("{0}", column.ColumnId));
                    obc.Add(column.Column);
                    pt.AddColumnIdInstanceMap(column.ColumnId, column.Column);
                }

                // The sorted entries now live in the table, so the staging list is emptied.
                tqc.TableColumnOrderList.Clear();

                //Make up the column group list
                pt.ColumnIdGroupNameMap.Clear();
                // Group data is rebuilt from Columns. Key columns are left out, columns without a
                // group go to "General", and GroupNameList keeps each group once in first-seen
                // order: columns grouped A, none, A, B give A, General, B.
                List<string> gnl = pt.GroupNameList as List<string>;
                gnl.Clear();
                foreach (var column in obc)
                {
                    if (!(column is ParameterTableKeyColumn))
                    {
                        if (column.GroupName == null)
                        {
                            pt.ColumnIdGroupNameMap.Add(column.Id, "General");
                            if (!gnl.Contains("General"))
                            {
                                gnl.Add("General");
                            }
                        }
                        else
                        {
                            pt.ColumnIdGroupNameMap.Add(column.Id, column.GroupName);
                            if (!gnl.Contains(column.GroupName))
                            {
                                gnl.Add(column.GroupName);
                            }
                        }
                    }
                }

                //Start to send query about the bit mask of row entries
                int txnId = NewTransactionId(tableUri);
                // The row topology is fetched with an Invoke on the table uri, and its reply goes
                // to TableRowCollectionTopologyResponseHandler.
                if (!_ccspClient.Send(txnId, tableUri.Split(':'), CmdType.Invoke, PropType.TABLE_ROW_TOPOLOGY, null, TableRowCollectionTopologyResponseHandler))
                {
                    RemoveFromTxnIdUriMap(txnId);
                }
                else
                {
                    // Only a successful send moves the table to QueryingRowTopology, the first
                    // status at which ExecuteParameterTableRow accepts rows.
                    pt.TableQueryStatus = ParameterTable.QueryStatus.QueryingRowTopology;
                }
            }
        }

        /// <summary>
        /// Handles the row topology reply. It first fills enum column labels from enums cached in
        /// the Model. It then reads one bit mask array, where byte i describes row i, and starts a
        /// row query for each row flagged Exist and not Pending. When no row qualifies, the table
        /// completes here.
        /// </summary>
        private void TableRowCollectionTopologyResponseHandler(string uri, PropertyDictionary properties, int transactionId)
        {
            string queryUri = null;
            if (!TryGetTxnIdUri(transactionId, out queryUri) || queryUri != uri)
            {
                NotifyError(queryUri, new CcspError(ErrorMessage.QueryUriMismatch));
                return;
            }
            RemoveFromTxnIdUriMap(transactionId);

            QueryContext qc = null;
            lock (_queryContextMap)
            {
                _queryContextMap.TryGetValue(uri, out qc);
                if (qc == null)
                {
                    NotifyError(uri, new CcspError(ErrorMessage.NullQueryContext));
                    return;
                }
            }

            ParameterTable pt = qc.Parameter as ParameterTable;

            // Labels come from the Model, where EnumResponseHandler caches enums. An enum not yet
            // cached leaves its columns without labels, and this is logged.
            foreach (var enumQuery in pt.EnumUriColumnIdListMap)
            {
                EnumItems enums = _dataModel.Retrieve<EnumItems>(enumQuery.Key);
                if (enums == null)
                {
                    if (Log.CanWrite(LogDictionary.Category.DBG))
                    {
                        string s = string.Format("TableRowCollectionTopologyResponseHandler() -> Error: can't find enum {0}", enumQuery.Key);
                        Log.Write(LogDictionary.Category.DBG, s);
                    }
                    continue;
                }
                PropertyDictionary pd = enums;
                string[] enumLabels = null;
                pd.TryGetValue(BindingDictionary.ParameterEnum.EnumLabels, out enumLabels);
                if (enumLabels == null)
                {
                    continue;
                }
                // Each column id registered for this enum receives the labels if it is an enum
                // column.
                foreach (var columnId in enumQuery.Value)
                {
                    ParameterTableColumn column = pt.GetColumn(columnId);
                    if (column != null && column is ParameterTableEnumColumn)
                    {
                        (column as ParameterTableEnumColumn).SetLabels(enumLabels);
                    }
                }
            }

            byte[][] bitMasks;
            if (!properties.TryGetValue(PropType.TABLE_ROW_TOPOLOGY.ToString(), out bitMasks))
            {
                return;
            }
            // Exactly one mask array is expected; otherwise the reply is ignored once the labels
            // have been set.
            if (bitMasks.Length != 1)
            {
                return;
            }
            int rowCount = 0;
            for (int i = 0; i < bitMasks[0].Length; i++)
            {
                // A byte without Exist, or with Pending set, starts no query. Row ids follow the
                // byte index, so bytes flagged Exist at positions 0 and 2 query rows 0 and 2.
                if ((bitMasks[0][i] & (int)ParameterTableRowBitMaskFlag.Pending) == 0 && (bitMasks[0][i] & (int)ParameterTableRowBitMaskFlag.Exist) != 0)
                {
                    rowCount++;
                    ExecuteParameterTableRow(uri, i);
                }
            }

            // With no live rows, the table completes here and its query context is dropped, as
            // TableRowCellsResponseHandler does on completion.
            if (rowCount == 0)
            {
                pt.TableQueryStatus = ParameterTable.QueryStatus.Complete;
                // The table is added to the Model only if its uri is not there yet, and is
                // reported either way.
                if (_dataModel.Retrieve<Parameter>(pt.Uri) == null)
                {
                    _dataModel.Add<Parameter>(pt.Uri, pt);
                }
                RemoveFromQueryContextMap(uri);
                pt._dbg_CompleteSentContext = "Discovery completed in TableRowCollectionTopologyResponseHandler";
                NotifyParameter(pt.Uri, pt);
            }
        }

        //Invoked after we seperately issue query for all cells that belongs to this row
        private void TableRowCellsResponseHandler(string uri, PropertyDictionary properties, int transactionId)
        {
            // Handles one cell reply. The cell becomes a Parameter of the reported kind, enriched
            // with name, control type and other data from its column, and is stored in its row. A
            // row with no null cells left is dispatched to the table. When TableQueryMap drains,
            // the whole table is complete: it is added to the Model, its context is removed and
            // the callback fires.
            string queryUri = null;
            if (!TryGetTxnIdUri(transactionId, out queryUri) || queryUri != uri)
            {
                NotifyError(queryUri, new CcspError(ErrorMessage.QueryUriMismatch));
                return;
            }
            RemoveFromTxnIdUriMap(transactionId);

            if (properties == null)
            {
                NotifyError(uri, new CcspError(ErrorMessage.QueryNoProperties));
                return;
            }
            int objType;
            if (!properties.TryGetValue(PropType.OBJTYPE.ToString(), out objType))
            {
                NotifyError(uri, new CcspError(ErrorMessage.QueryNoObjectType));
                return;
            }

            // For T.3.12 the row id is 12, the column id 3 and the table uri T. A uri with no '.'
            // is reported as malformed, and int.Parse throws FormatException for a segment that is
            // not a number.
            string[] items = uri.Split('.');
            if (items.Count() <= 1)
            {
                NotifyError(uri, new CcspError(ErrorMessage.QueryUriWrongFormat));
                return;
            }
            int rowId = int.Parse(items[items.Length - 1]);
            int colId = int.Parse(items[items.Length - 2]);

            string tableUri = uri.Substring(0, uri.LastIndexOf('.', uri.LastIndexOf('.') - 1));

            QueryContext qc = null;
            TableQueryContext tqc = null;
            lock (_queryContextMap)
            {
                _queryContextMap.TryGetValue(tableUri, out qc);
                tqc = qc as TableQueryContext;
                if (tqc == null)
                {
                    NotifyError(uri, new CcspError(ErrorMessage.NullQueryContext));
                    return;
                }

                if (qc.Parameter == null || !(qc.Parameter is ParameterTable))
                {
                    return;
                }
            }

            ParameterTable pt = tqc.Parameter as ParameterTable;
            ParameterTableRow row = null;
            lock (tqc.TableRowQueryMap)
            {
                // If the row is missing from TableRowQueryMap, for example because it was already
                // dispatched, the reply is not stored, but its uri still counts TableQueryMap down
                // below.
                tqc.TableRowQueryMap.TryGetValue(rowId, out row);
                if (row != null)
                {
                    Parameter param = null;
                    ParameterTableColumn column = null;
                    // Column data is copied into the reply before Notify, so each cell parameter
                    // carries its column's name and control type. A missing column only skips that
                    // copy.
                    switch (objType)
                    {
                        case ParameterObjectType.TableCellRange:
                            param = new ParameterRange();
                            column = pt.GetColumn(colId);
                             if (column != null)
                             {
                                 properties.Add(BindingDictionary.Parameter.Name, column.Name);
                                 properties.Add(BindingDictionary.Parameter.PreferControlType, column.PreferControlType);
                             }
                            param.Notify(uri, properties);
                            row.UpdateRowValue(colId, param);
                            row._dbg_ValidParameterCount++;
                            break;

                        case ParameterObjectType.TableCellEnum:
                            param = new ParameterEnum();
                            column = pt.GetColumn(colId);
                            if (column != null)
                            {
                                // Labels are added only when the column already has them from the
                                // cached enum.
                                if (column is ParameterTableEnumColumn && (column as ParameterTableEnumColumn).Labels != null)
                                {
                                    properties.Add(BindingDictionary.ParameterEnum.EnumLabels, (column as ParameterTableEnumColumn).Labels);
                                }
                                properties.Add(BindingDictionary.Parameter.Name, column.Name);
                                properties.Add(BindingDictionary.Parameter.PreferControlType, column.PreferControlType);
                            }
                            param.Notify(uri, properties);
                            row.UpdateRowValue(colId, param);
                            row._dbg_ValidParameterCount++;
                            break;

                        case ParameterObjectType.TableCellString:
                            param = new ParameterString();
                            column = pt.GetColumn(colId);
                            if (column != null)
                            {
                                properties.Add(BindingDictionary.Parameter.Name, column.Name);
                                properties.Add(BindingDictionary.Parameter.PreferControlType, column.PreferControlType);
                                // String cells also carry the column's WebLinkInfo, which
                                // TableColumnResponseHandler set from the column's C hint.
                                properties.Add(BindingDictionary.ParameterString.WebLinkInfo, (column as ParameterTableStringColumn).WebLinkInfo);
                            }
                            param.Notify(uri, properties);
                            row.UpdateRowValue(colId, param);
                            row._dbg_ValidParameterCount++;
                            break;

                        case ParameterObjectType.TableCellKeyedString:
                            param = new ParameterTableKey();
                            column = pt.GetColumn(colId);
                            if (column != null)
                            {
                                // Key cells receive the table's KeyNames instead of a column name.
                                properties.Add(BindingDictionary.ParameterTable.KeyNames, pt.KeyNames);
                            }
                            param.Notify(uri, properties);
                            row.UpdateRowValue(colId, param);
                            row._dbg_ValidParameterCount++;
                            break;

                        // Unknown cell kinds store nothing in the row and only raise the invalid
                        // count.
                        default:
                            if (Log.CanWrite(LogDictionary.Category.DBG))
                            {
                                string s = string.Format("TableRowCellsResponseHandler() -> Unprocessed Column: {0}, Object-Type: {1}", uri, objType);
                                Log.Write(LogDictionary.Category.DBG, s);
                            }
                            row._dbg_InvalidParameterCount++;
                            break;
                    }

                    // A row is complete when none of its Parameters entries is null. It is then
                    // handed to the table with DispatchAddRow and dropped from TableRowQueryMap.
                    int nullCount = row.Parameters.Count(p => p.Value == null);
                    if (nullCount == 0)
                    {
                        pt.DispatchAddRow(rowId, row);
                        tqc.TableRowQueryMap.Remove(rowId);
                    }
                }
            }
            
            // Still working on the table entries, the table should be not be considered complete
            // and shouldn't be added to the data model
            lock (tqc.TableQueryMap)
            {
                tqc.TableQueryMap.Remove(uri);
            }
            // An empty map at this point means no column or cell reply is outstanding for any row
            // of this table.
            if (tqc.TableQueryMap.Count == 0)
            {
                pt.TableQueryStatus = ParameterTable.QueryStatus.Complete;
                pt.DeleteRowsFromPendingRowIdList();
                if (_dataModel.Retrieve<Parameter>(pt.Uri) == null)
                {
                    _dataModel.Add<Parameter>(pt.Uri, pt);
                }
                // The context is removed before notification, so a later Execute for this uri is
                // not refused as a duplicate. ExecuteParameterTableRow then needs ptFromCache to
                // rebuild the context.
                RemoveFromQueryContextMap(tableUri);
                pt._dbg_CompleteSentContext = "Discovery completed in TableRowCellsResponseHandler";
                NotifyParameter(pt.Uri, pt);
            }
        }
        #endregion
        #region Helper routines
        /// <summary>
        /// Returns the raw GUIHINT2 string, or null when properties is null or has no such entry.
        /// </summary>
        private string GetGuiHintString(PropertyDictionary properties)
        {
            string value = null;
            if (properties != null)
            {
                properties.TryGetValue(PropType.GUIHINT2.ToString(), out value);
            }
            return value;
        }

        /// <summary>
        /// This function return the specific item identified by the leading char.
        /// GUIHint are separated by semicolon, and each item have a specific formatting:
        /// / : group
        /// C : control
        /// Z : zorder
        /// </summary>
        /// <param name="guiHint"></param>
        /// <param name="lead"></param>
        /// <returns></returns>
        private string GetSpecificGuiHintItem(string guiHint, char lead)
        {
            if (guiHint != null)
            {
                // Items are split on ';', and the first one starting with lead is returned whole,
                // lead included: for "/3;CEB;Z0A" and 'Z' the result is "Z0A". Empty items are
                // skipped, and no match gives null.
                string[] items = guiHint.Split(';');
                foreach (string item in items)
                {
                    if (item.Length > 0 && item[0] == lead)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a C hint item to a ControlType, ignoring case. CEB, CBT, CIP and CPW must match the
        /// whole item, while any item containing CLNK means a hyperlink, so "CLNK-R-HTTP" matches.
        /// Null or anything else gives None.
        /// </summary>
        private ControlType GetPreferControlType(string ctrlStr)
        {
            if (ctrlStr == null)
            {
                return ControlType.None;
            }
            string up = ctrlStr.ToUpperInvariant();
            if (string.Equals(up, "CEB"))
            {
                return ControlType.EditBox;
            }
            else if (string.Equals(up, "CBT"))
            {
                return ControlType.CheckBox;
            }
            else if (string.Equals(up, "CIP"))
            {
                return ControlType.IpEditBox;
            }
            else if (string.Equals(up, "CPW"))
            {
                return ControlType.PasswordBox;
            }
            else if (up.Contains("CLNK"))
            {
                return ControlType.HyperlinkButton;
            }
            else
            {
                return ControlType.None;
            }
        }

        private string GetWebLinkInfo(string ctrlStr, string uri)
        {
            string up = ctrlStr.ToUpperInvariant();
            if (up.Contains("CLNK"))
            {
                // With no '-', IndexOf returns -1, so the whole item is split. Its first field is
                // then CLNK, which matches neither A nor R.
                string[] items = up.Substring(up.IndexOf('-') + 1).Split('-');
                if (items.Length >= 1)
                {
                    string secondItem = items[0].ToUpperInvariant();
                    if (secondItem.Equals("A"))
                    {
                        return "";
                    }
                    else if (secondItem.Equals("R"))
                    {
                        if (items.Length >= 2)
                        {
                            // The address is everything before the last ':', so a host that
                            // itself contains ':' is kept whole.
                            string addr = uri.Substring(0, uri.LastIndexOf(':')); //Uri is like [fe80::3633:31ff:fe37:3300]:24#500#1103
                            return items[1] + "://" + addr;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Turns the first hint item, a path of hex folder indexes such as "/3/1A", into a dotted
        /// name from the device's ParameterFolderNameDictionary. Index 0 and out-of-range indexes
        /// are skipped. With both present, "/3/1A" gives the names at indexes 3 and 26 joined by
        /// '.'.
        /// </summary>
        private string GetTableColumnGroupName(string guiHint, QueryContext qc)
        {
            if (guiHint == null || qc == null)
            {
                return null;
            }
            string value = null;
            int nIndex = -1;
            object oFolderName = null;
            
            //Skip guiHint inside the table
            string guiHintStr = guiHint.Split(';')[0];
            
            //ParameterFolderNameDictionary
            guiHint = guiHintStr.TrimStart('/');
            // An empty first item, or one made only of slashes, yields null.
            if (guiHint != "")
            {
                string[] items = guiHint.Split('/');
                if (items != null)
                {
                    foreach (string item in items)
                    {
                        // Each segment is parsed as hexadecimal, so "1A" is folder index 26.
                        nIndex = Convert.ToInt32(item, 16);
                        // Get the right group name from the ParameterFolderNameDictionary
                        if (qc.ModelDevice.PropertyMap != null
                            && qc.ModelDevice.PropertyMap.TryGetValue(BindingDictionary.Device.ParameterFolderNameDictionary, out oFolderName)
                            && oFolderName is string[] && oFolderName != null && nIndex > 0 && nIndex < (oFolderName as string[]).Length)
                        {
                            if (value == null)
                            {
                                value = (oFolderName as string[])[nIndex];
                            }
                            else
                            {
                                value = value + "." + (oFolderName as string[])[nIndex];
                            }
                        }
                    }
                }
            }
            return value;
        }
        #endregion
        #endregion
    }
}
