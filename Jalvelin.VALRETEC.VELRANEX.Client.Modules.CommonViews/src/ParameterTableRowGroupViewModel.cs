/*
 * Loads one parameter table through a device request and shows the parameters of a single row,
 * picked by key filters and limited to the selected group. Assigning Context drives the load: it
 * resets the UI, builds the key filters and sends a request stamped with a token. The callback
 * stores the table, wraps it as Model, subscribes to the table's events and picks a group, which
 * rebuilds the panel list and the row path. Row and key changes in the table clear and rebuild the
 * panel, and device property changes recompute whether controls are enabled. Dispose detaches the
 * table and path listeners, disposes the device extension and turns late callbacks and events into
 * no-ops.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services;
using System.Dynamic;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
    public class ParameterTableRowGroupViewModel : NotifyPropertyChangedBase, IDisposable
    {
        #region Properties
        private IParameterTableViewContext _context;
        /// <summary>
        /// Input Property: context if the CMHITableView is running as extension. Otherwise null.
        /// </summary>
        public IParameterTableViewContext Context
        {
            get
            {
                return _context;
            }
            // Every assignment, even of the same instance, reruns OnContextChanged and so reloads
            // the table and recreates the device extension.
            set
            {
                _context = value;
                OnContextChanged(_context);
            }
        }

        private bool _isParameterPanelVisible = false;
        /// <summary>
        /// determines the visibilty of the parameter panel that displays the list of parameters at this level.
        /// </summary>
        public bool IsParameterPanelVisible
        {
            get
            {
                return _isParameterPanelVisible;
            }
            set
            {
                if (_isParameterPanelVisible != value)
                {
                    _isParameterPanelVisible = value;
                    NotifyPropertyChanged("IsParameterPanelVisible");
                }
            }
        }

        private bool _isParameterControlEnabled = false;
        /// <summary>
        /// determines whether the parameter controls at this level are enabled.
        /// </summary>
        public bool IsParameterControlEnabled
        {
            get
            {
                return _isParameterControlEnabled;
            }
            set
            {
                if (_isParameterControlEnabled != value)
                {
                    _isParameterControlEnabled = value;
                    NotifyPropertyChanged("IsParameterControlEnabled");
                }
            }
        }

        public bool IsFullAccessNoFavoritesModeEnabled { get; set; }

        /// <summary>
        /// Default text; UpdateParameterPanelView replaces it when the filters select no row or
        /// several rows, and ResetUI restores it.
        /// </summary>
        private string _parameterPanelMessage = "There are no parameters at this level.";
        /// <summary>
        /// message shown when there are no parameters related to this level.
        /// </summary>
        public string ParameterPanelMessage
        {
            get
            {
                return _parameterPanelMessage;
            }
            set
            {
                if (_parameterPanelMessage != value)
                {
                    _parameterPanelMessage = value;
                    NotifyPropertyChanged("ParameterPanelMessage");
                }
            }
        }

        /// <summary>
        /// The setter compares references, so only a new list or null raises the change; wherever
        /// it is replaced, the old list is first cleared in place.
        /// </summary>
        private IList<IParameterObjectDescription> _parameterPanelParameters = null;
        /// <summary>
        /// collection of parameters at this level.
        /// </summary>
        public IList<IParameterObjectDescription> ParameterPanelParameters
        {
            get
            {
                return _parameterPanelParameters;
            }
            set
            {
                if (!ReferenceEquals(_parameterPanelParameters, value))
                {
                    _parameterPanelParameters = value;
                    NotifyPropertyChanged("ParameterPanelParameters");
                }
            }
        }

        /// <summary>
        /// Incremented before each table request and stored as that request's user token;
        /// OnQueryTableCallback accepts only a response carrying the current value.
        /// </summary>
        private int _tableQueryToken;


        ParameterAppExtension<IParameterTable> _model;
        public ParameterAppExtension<IParameterTable> Model
        {
            get { return _model; }
            set { _model = value; NotifyPropertyChanged("Model"); }
        }

        private IParameterTable _activeTable;
        public IParameterTable ActiveTable
        {
            get { return _activeTable; }
            set { _activeTable = value; NotifyPropertyChanged("ActiveTable"); }
        }

        /// <summary>
        /// Taken from Model.IsFavorite when a table arrives; it lets the controls be enabled even
        /// when the context disallows editing, as long as device editing is on.
        /// </summary>
        private bool _isFavoriteParameter;

        private Visibility _titleRegionVisibility;
        public Visibility TitleRegionVisibility
        {
            get { return _titleRegionVisibility; }
            set
            {
                if (value != _titleRegionVisibility)
                {
                    _titleRegionVisibility = value;
                    NotifyPropertyChanged("TitleRegionVisibility");
                }
            }
        }

        private string _selectedGroup;
        public string SelectedGroup
        {
            get
            {
                return _selectedGroup;
            }
            set
            {
                if (value != _selectedGroup)
                {
                    _selectedGroup = value;
                    NotifyPropertyChanged("SelectedGroup");
                    // Before the first table response ActiveTable is null, so a group change only
                    // records the name; after that it rebuilds the panel for the new group.
                    if (ActiveTable != null) UpdateParameterPanelView();
                }
            }
        }

        private bool _isBusy = false;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value != _isBusy)
                {
                    _isBusy = value;
                    NotifyPropertyChanged("IsBusy");
                }
            }
        }

        private IParameterTableRow _selectedRow;
        public IParameterTableRow SelectedRow
        {
            get { return _selectedRow; }
            set { _selectedRow = value; NotifyPropertyChanged("SelectedRow"); }
        }

        private string _currentPath;
        public string CurrentPath
        {
            get 
            {
                // Example: prefix P, Model.Path M and segment "Unit 1\Channel 3" give "P\M\Unit
                // 1\Channel 3"; with no model path the middle part is left out, giving "P\Unit
                // 1\Channel 3".
                if (Model != null && Model.Path != null && Model.Path.Length > 0)
                {
                    return _context.ParameterTablePathPrefix + @"\" + Model.Path + @"\" + _currentPath;
                }
                return _context.ParameterTablePathPrefix + @"\" + _currentPath;
            }
            // Stores only the row segment; the getter adds the prefixes, so a Path change on Model
            // is announced separately through ExtendedParam_PropertyChanged.
            set
            {
              if (_currentPath != value)
              {
                  _currentPath = value;
                  NotifyPropertyChanged("CurrentPath");
              }
            }
        }

        private Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services.DeviceAppExtension _deviceAppExt;
        public Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services.DeviceAppExtension DeviceAppExt
        {
            get
            {
                return _deviceAppExt;              
            }
            set
            {
                if (!ReferenceEquals(_deviceAppExt, value))
                {
                    _deviceAppExt = value;
                    NotifyPropertyChanged("DeviceAppExt");
                }
            }
        }
        #endregion

        public ParameterTableRowGroupViewModel()
        {
        }

        /// <summary>
        /// Runs on every Context assignment and does nothing for null. SetTableUri runs first and,
        /// for an empty URI, asks the context to close the table; then the previous device
        /// extension is disposed before a new one for context.Device replaces it.
        /// </summary>
        private void OnContextChanged(IParameterTableViewContext context)
        {
            if (_context != null)
            {
                TitleRegionVisibility = context.IsShowTitleRegion ? Visibility.Visible : Visibility.Collapsed;

                SetTableUri(context.ParameterTableUri, context.ParameterTableFilterKey, context.ParameterTableDefaultGroupName);

                // Obtain AppExt
                if (DeviceAppExt != null)
                {
                    DeviceAppExt.Dispose();
                }

                // Instantiate DeviceAppExt which will be used to determine if device edit mode is enabled.
                DeviceAppExt = new Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services.DeviceAppExtension(context.Device);
                // Controls are enabled when the context allows editing or the current table is a
                // favorite, and the device reports editing enabled; at this point
                // _isFavoriteParameter still holds the value from the last loaded table, or false.
                IsParameterControlEnabled = (_context.IsParameterControlEnabled || _isFavoriteParameter) && DeviceAppExt.IsEditingEnabled;
                // Any property change on the extension recomputes the enabled state.
                DeviceAppExt.PropertyChanged += new PropertyChangedEventHandler(DeviceAppExt_PropertyChanged);
                // set special access mode
                IsFullAccessNoFavoritesModeEnabled = context.IsFullAccessNoFavoritesModeEnabled;
            }
        }

        void DeviceAppExt_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (DeviceAppExt != null)
            {
                IsParameterControlEnabled = (_context.IsParameterControlEnabled || _isFavoriteParameter) && DeviceAppExt.IsEditingEnabled;
            }
        }

        /// <summary>
        /// Returns the panel to its empty state before a new table is requested: default message,
        /// hidden panel, table listeners detached, and no active table or selected row.
        /// </summary>
        private void ResetUI()
        {
            ParameterPanelMessage = "There are no parameters at this level.";
            IsParameterPanelVisible = false;
            ResetViewAndColumns();
            ActiveTable = null;
            SelectedRow = null;            

            // The old list is emptied in place before the reference is dropped, so the setter
            // raises ParameterPanelParameters with null.
            if (ParameterPanelParameters != null)
            {
                ParameterPanelParameters.Clear();
                ParameterPanelParameters = null;
            }
        }

        private void ResetViewAndColumns()
        {
            DetachFromRowChangeEvent();
        }

        /// <summary>
        /// Builds the row part of CurrentPath from the selected row's key items. Columns are walked
        /// in table order and only the leading run of key columns counts, because the first non-key
        /// column ends the walk. Each item flagged as a linked key or a key adds "Name Value", and
        /// entries are joined by backslashes; items Unit=1 and Channel=3 give "Unit 1\Channel 3".
        /// Without a selected row it returns an empty string.
        /// </summary>
        private string ConstructCurrentPath()
        {
            string path = "";
            if (SelectedRow == null)
            {
                return path;
            }
            foreach (IParameterTableColumn column in ActiveTable.Columns)
            {
                if (!(column is IParameterTableKeyColumn))
                {
                    break;
                }
                // A key column whose cell value is not a ParameterTableKeyItemList contributes
                // nothing.
                ParameterTableKeyItemList keyItemList = SelectedRow.Parameters[column.Id].Value as ParameterTableKeyItemList;
                if (keyItemList != null)
                {
                    foreach (IParameterTableKeyItem keyItem in keyItemList)
                    {
                        if (keyItem.IsLinkedKey)
                        {
                            if(path.Length > 0)
                            {
                                path += @"\";
                            }
                            path += keyItem.Name + " " + keyItem.Value;
                        }
                        else if (keyItem.IsKey)
                        {
                            if(path.Length > 0)
                            {
                                path += @"\";
                            }
                            path += keyItem.Name + " " + keyItem.Value;
                        }
                    }
                }
            }

            return path;
        }

        /// <summary>
        /// Key filters built by ApplyBlockViewFilter from the context's filter keys and read by
        /// FindSelectedRow.
        /// </summary>
        List<FilterInfo> _filter = new List<FilterInfo>();
        string _tableUri = "";
        /// <summary>
        /// Default group name from the context; it is compared with upper-cased group names when a
        /// table arrives.
        /// </summary>
        string _groupName = "";

        /// <summary>
        /// Each key becomes a FilterInfo whose index is its position in the key item list. A "null"
        /// entry ends the list, and a leading "null" yields no filter at all. An empty list throws
        /// on keys[0]. The filters of a previous call are dropped first.
        /// </summary>
        private void ApplyBlockViewFilter(IList<string> keys)
        {
            _filter.Clear();
            if (keys[0] == "null")
            {
                keys = new string[0];
            }
            int index = 0;
            foreach (string key in keys)
            {
                if (key != "null")
                {
                    FilterInfo info = new FilterInfo();
                    info.index = index;
                    info.value = key;
                    _filter.Add(info);
                    index++;
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Starts loading a table. An empty URI asks the context to close the table and leaves the
        /// current state untouched. Otherwise the UI is reset, and without filter keys no request
        /// is sent, so the panel stays hidden. With keys, IsBusy is raised, the filters are built
        /// and a parameter request for the URI goes through the DeviceManager singleton, answered
        /// in OnQueryTableCallback.
        /// </summary>
        private void SetTableUri(string uri, IList<string> keys = null, string groupName = null)
        {
            if (uri == "")
            {
                _context.CloseTable();
                return;
            }

            _tableUri = uri;
            _groupName = groupName;

            ResetUI();
            if (keys == null || keys.Count() == 0)
            {
                return;
            }

            this.IsBusy = true;
            ApplyBlockViewFilter(keys);

            DeviceManager dm = DeviceManager.Instance;
            // Incrementing the token before the request marks any response to an earlier request
            // as stale: after two calls the token is 2, and a late answer tagged 1 is discarded.
            _tableQueryToken++;

            RequestContext request = new RequestContext(new RequestArguments(uri, RequestType.Parameter, false, null), OnQueryTableCallback, this);
            request.UserToken = _tableQueryToken;
            dm.Request(request);
        }

        /// <summary>
        /// Wraps the table for use as Model and replaces any earlier Path listener, so only the
        /// newest wrapper's changes reach this view model. The detach action captures this wrapper,
        /// so a later Detach unsubscribes from it even after Model has changed.
        /// </summary>
        ParameterAppExtension<IParameterTable> CreateApplicationExtensionParameter(IParameterTable parameter)
        {
            ParameterAppExtension<IParameterTable> extendedParam = new ParameterAppExtension<IParameterTable>(parameter, null);
            if (_parameterPropertyChangedListener != null)
            {
                _parameterPropertyChangedListener.Detach();
                _parameterPropertyChangedListener = null;
            }
            _parameterPropertyChangedListener = new WeakEventListener<ParameterTableRowGroupViewModel, object, PropertyChangedEventArgs>(this);

            _parameterPropertyChangedListener.OnEventAction = (instance, source, eventArgs) => instance.ExtendedParam_PropertyChanged(source, eventArgs);
            _parameterPropertyChangedListener.OnDetachAction = listener => extendedParam.PropertyChanged -= listener.OnEvent;
            extendedParam.PropertyChanged += new PropertyChangedEventHandler(_parameterPropertyChangedListener.OnEvent);

            extendedParam.SetPath();
            return extendedParam;
        }

        /// <summary>
        /// CurrentPath's getter includes Model.Path, so a Path change is re-announced as a
        /// CurrentPath change.
        /// </summary>
        private void ExtendedParam_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Path")
            {
                NotifyPropertyChanged("CurrentPath");
            }
        }

        private WeakEventListener<ParameterTableRowGroupViewModel, object, EventArgs> _tableBeginRowsChange;
        /// <summary>
        /// At the start of a row change the selection and the panel list are dropped, because the
        /// selected row may no longer exist; the end event rebuilds them. Events after Dispose are
        /// ignored.
        /// </summary>
        private void ActiveTable_CollectionChangeBegin(object sender, EventArgs args)
        {
            if (_disposed)
            {
                return;
            }

            SelectedRow = null;

            if (ParameterPanelParameters != null)
            {
                ParameterPanelParameters.Clear();
                ParameterPanelParameters = null;
            }
        }

        private WeakEventListener<ParameterTableRowGroupViewModel, object, EventArgs> _tableEndRowsChange;
        /// <summary>
        /// Rebuilds the selection and the panel once the table's rows have settled.
        /// </summary>
        private void ActiveTable_CollectionChangeEnd(object sender, EventArgs args)
        {
            if (_disposed)
            {
                return;
            }
            UpdateParameterPanelView();
        }

        private WeakEventListener<ParameterTableRowGroupViewModel, object, ParameterTableKeyColumnValueChangedEventArgs> _tableKeyColumnValueChanged;
        /// <summary>
        /// A key value change can change which row the filters select, so the selection is cleared
        /// and rebuilt at once.
        /// </summary>
        private void ActiveTable_KeyColumnValueChanged(object sender, ParameterTableKeyColumnValueChangedEventArgs args)
        {
            if (_disposed)
            {
                return;
            }

            SelectedRow = null;

            if (ParameterPanelParameters != null)
            {
                ParameterPanelParameters.Clear();
                ParameterPanelParameters = null;
            }
            UpdateParameterPanelView();
        }

        /// <summary>
        /// handle the table response
        /// </summary>
        /// <param name="ra"></param>
        /// <param name="obj"></param>
        /// <param name="token"></param>
        private void OnQueryTableCallback(RequestArguments ra, object obj, object token)
        {
            if (_disposed)
            {
                return;
            }

            // Drops answers to superseded requests and answers that are not tables, clearing
            // IsBusy without touching the current state.
            if ((int)token != _tableQueryToken || !(obj is IParameterTable))
            {
                this.IsBusy = false;
                return;
            }

            ActiveTable = obj as IParameterTable;
            Model = this.CreateApplicationExtensionParameter(ActiveTable);
            Model.SetPath();
            // Read here so that later enabled-state recomputations in DeviceAppExt_PropertyChanged
            // take this table into account.
            _isFavoriteParameter = Model.IsFavorite;

            AttachToRowChangeEvent(ActiveTable);

            // reset to the default group.
            string groupName = ActiveTable.GroupNameList.Where(x => (x.ToUpperInvariant() == _groupName)).FirstOrDefault();
            if (groupName != null)
            {
                SelectedGroup = groupName;
            }
            else
            {
                SelectedGroup = ActiveTable.GroupNameList.ElementAt(0);
            }

            this.IsBusy = false;
            // Setting SelectedGroup rebuilds the panel only when the name changes, so this call
            // makes sure the panel is rebuilt when the same group is selected again.
            UpdateParameterPanelView();
        }

        /// <summary>
        /// Returns true when any filter matches. For each filter only the first key-typed parameter
        /// in the row is examined: its item at the filter's index must exist, and that item's value
        /// as text must equal the filter value. With the single filter index 0, value "3", a row
        /// whose first key holds values 3 and 7 matches, and one holding 4 and 3 does not. An empty
        /// filter list matches no row.
        /// </summary>
        private bool FindSelectedRow( IParameterTableRow row)
        {
            foreach (FilterInfo info in _filter)
            {
                int index = info.index;
                string key = info.value;
                foreach (var keyValuePair in row.Parameters)
                {
                    var param = keyValuePair.Value as IParameterTableKey;
                    if (param != null)
                    {
                        ParameterTableKeyItemList itemList = param.Value as ParameterTableKeyItemList;

                        if (itemList != null && index >= 0 && index < itemList.Count
                            && itemList[index].Value.ToString() == key)
                        {
                            return true;
                        }
                        // Only the first key parameter found is compared; any others in the row
                        // are skipped.
                        break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Shows the panel and requires exactly one row to match the filters; with zero or several
        /// matches it only sets the error message and leaves SelectedRow and
        /// ParameterPanelParameters as they were. The matching row becomes SelectedRow, its columns
        /// mapped to SelectedGroup are wrapped for display, and the path is rebuilt from its keys.
        /// ActiveTable must be set.
        /// </summary>
        private void UpdateParameterPanelView()
        {
            IsParameterPanelVisible = true;

            // The query is deferred, so Count and ElementAt each run FindSelectedRow over the rows
            // again.
            var selectedRows = ActiveTable.Rows.Where(r => { return FindSelectedRow(r); });

            if (selectedRows.Count() != 1)
            {
                ParameterPanelMessage = "Invalid row key defined.";
                return;
            }

            this.SelectedRow = selectedRows.ElementAt(0);

            List<IParameterObjectDescription> newParameterList = new List<IParameterObjectDescription>();

            // ColumnIdGroupNameMap maps each column id to its group; only columns of the selected
            // group are shown, in the map's order.
            foreach (KeyValuePair<string, string> columnGroupNameMap in this._activeTable.ColumnIdGroupNameMap)
            {
                {
                    if (SelectedGroup == columnGroupNameMap.Value)
                    {
                        IParameterObjectDescription param = new ParameterObjectDescription(SelectedRow.Parameters[columnGroupNameMap.Key], null);
                        newParameterList.Add(param);
                    }
                }
            }

            if (ParameterPanelParameters != null)
            {
                ParameterPanelParameters.Clear();
                ParameterPanelParameters = null;
            }

            // the following will trigger a change event that will cause UI to update.
            ParameterPanelParameters = newParameterList;
            // Built after SelectedRow is set, because ConstructCurrentPath reads that row's key
            // cells.
            CurrentPath = ConstructCurrentPath();
        }

        /// <summary>
        /// detach from table events
        /// </summary>
        private void DetachFromRowChangeEvent()
        {
            // Each listener is nulled after Detach, so a repeated call from ResetUI,
            // AttachToRowChangeEvent or Dispose does nothing.
            if (_tableBeginRowsChange != null)
            {
                _tableBeginRowsChange.Detach();
                _tableBeginRowsChange = null;
            }
            if (_tableEndRowsChange != null)
            {
                _tableEndRowsChange.Detach();
                _tableEndRowsChange = null;
            }
            if (_tableKeyColumnValueChanged != null)
            {
                _tableKeyColumnValueChanged.Detach();
                _tableKeyColumnValueChanged = null;
            }
        }

        /// <summary>
        /// attach to table events
        /// </summary>
        /// <param name="table"></param>
        private void AttachToRowChangeEvent(IParameterTable table)
        {
            // Listeners for a previous table are removed first, so its events no longer reach this
            // view model. Each detach action captures table, so Detach unsubscribes from the table
            // the listener was attached to even after ActiveTable changes.
            DetachFromRowChangeEvent();
            _tableBeginRowsChange = new WeakEventListener<ParameterTableRowGroupViewModel, object, EventArgs>(this);
            _tableBeginRowsChange.OnEventAction = (instance, sender, args) => instance.ActiveTable_CollectionChangeBegin(sender, args);
            _tableBeginRowsChange.OnDetachAction = listener => table.CollectionChangeBegin -= listener.OnEvent;
            table.CollectionChangeBegin += new EventHandler<EventArgs>(_tableBeginRowsChange.OnEvent);

            _tableEndRowsChange = new WeakEventListener<ParameterTableRowGroupViewModel, object, EventArgs>(this);
            _tableEndRowsChange.OnEventAction = (instance, sender, args) => instance.ActiveTable_CollectionChangeEnd(sender, args);
            _tableEndRowsChange.OnDetachAction = listener => table.CollectionChangeEnd -= listener.OnEvent;
            table.CollectionChangeEnd += new EventHandler<EventArgs>(_tableEndRowsChange.OnEvent);

            _tableKeyColumnValueChanged = new WeakEventListener<ParameterTableRowGroupViewModel, object, ParameterTableKeyColumnValueChangedEventArgs>(this);
            _tableKeyColumnValueChanged.OnEventAction = (instance, sender, args) => instance.ActiveTable_KeyColumnValueChanged(sender, args);
            _tableKeyColumnValueChanged.OnDetachAction = listener => table.KeyColumnValueChanged -= listener.OnEvent;
            table.KeyColumnValueChanged += new EventHandler<ParameterTableKeyColumnValueChangedEventArgs>(_tableKeyColumnValueChanged.OnEvent); 
        }

        private WeakEventListener<ParameterTableRowGroupViewModel, object, PropertyChangedEventArgs> _parameterPropertyChangedListener;
        bool _disposed = false;
        /// <summary>
        /// IDisposable implementation for cleaning-up event handlers.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls do nothing. Because _disposed is set first, pending table callbacks
            // and table events return early from then on.
            if (_disposed)
                return;

            _disposed = true;
            if (DeviceAppExt != null)
                DeviceAppExt.Dispose();

            if (_parameterPropertyChangedListener != null)
            {
                _parameterPropertyChangedListener.Detach();
                _parameterPropertyChangedListener = null;
            }

            DetachFromRowChangeEvent();
        }
    }
}
