/*
 * Loads a device parameter table on request, shows it in a WPF DataGrid with generated columns,
 * and lets the user drill down into child tables and back again. Assigning Context starts the
 * flow: it sets the visibility flags, replaces the device extension and calls SetTableUri, which
 * requests the table from DeviceManager.Instance. When the reply arrives, OnQueryTableCallback
 * resets the grid, builds the columns, wraps the rows in their default collection view and
 * subscribes to table events. Drilling down pushes the current table, row, group, show-all flag
 * and filter onto NavigationTrail before the child is requested, and NavigateBackwards pops that
 * state to rebuild the earlier view. A shared _tableQueryToken makes later requests and navigation
 * win over replies that arrive late, and _filter decides which rows ActiveRows shows each time it
 * is assigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using System.IO;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
   /// <summary>
   /// The view supplies ValuesGrid and binds to the commands and properties. ValuesGrid must be
   /// assigned before a table reply arrives, or GenerateColumns adds no columns. After Dispose, any
   /// pending table callback returns without touching the view state.
   /// </summary>
   public class ParameterTableViewModel :NotifyPropertyChangedBase, IDisposable  
    {
        #region Private Fields
        private string _tableUri = "";
        private IParameterTableViewContext _context;
        private string _groupName = "";
        /// <summary>
        /// Each FilterInfo pairs a position in a row's key item list with the string that position
        /// must hold; an empty list means no row filtering. ConstructNewFilter and
        /// NavigateBackwards assign a different list object rather than editing the current one.
        /// </summary>
        private List<FilterInfo> _filter = new List<FilterInfo>();

        private DataGrid _valuesGrid;
        private bool _isParameterPanelVisible;
        private bool _isParameterControlEnabled;
        private bool _isShowKeyColumn;

        private Visibility _groupListVisibility = Visibility.Collapsed;
        private Visibility _showAllVisibility = Visibility.Collapsed;
        private DelegateCommand<object> _openParameterTableCommand;
       
        private IList<IParameterObjectDescription> _parameterPanelParameters;
        /// <summary>
        /// Incremented before every table request and on every backward navigation. Callbacks
        /// compare their user token with it, so only the newest request is applied. Example: a
        /// drill-down sends token 5, then Back raises it to 6 before the reply; the reply carrying
        /// 5 is dropped.
        /// </summary>
        private int _tableQueryToken;
        private bool _isFavoriteParameter;

        /// <summary>
        /// Key values supplied by the context to pre-filter the first table; set to an empty array
        /// when no keys are passed or when the list starts with "null".
        /// </summary>
        private IList<string> _blockViewKeys;
        private bool _blockViewMode;
        private ParameterAppExtension<IParameterTable> _model;
        private IParameterTable _activeTable;
        private ObservableCollection<ChildTableInfo> _childTableInformationList;
        private Visibility _backButtonVisibility;
        private Visibility _titleRegionVisibility;
        private bool _showAll;
        private string _backButtonText = BACKTOPARAMETER;
        private const string BACKTOPARAMETER = "Back";
        private const string BACKTOTABLE = "Back";
        private string _selectedGroup;
        private bool _isBusy;
        private ICollectionView _activeRows;
        private IParameterTableRow _selectedRow;
        private string _currentPath;
        private bool _favoriteCheck;
        private Visibility _favoriteOption = Visibility.Collapsed;
        private string _showAllItemsText = "";
        private bool _isExpandedSource = true;
        private DeviceAppExtension _deviceAppExt;
        private ObservableCollection<NavigationHistoryItem> _navigationTrail = new ObservableCollection<NavigationHistoryItem>();
        /// <summary>
        /// Held so the subscription to the current Model's PropertyChanged can be detached when
        /// Model is replaced and on Dispose.
        /// </summary>
        private WeakEventListener<ParameterTableViewModel, Object, PropertyChangedEventArgs> _parameterPropertyChangedListener;
        #endregion Private Fields

        #region Constructors
        /// <summary>
        /// The favorites subscription is a normal event handler on a singleton and is removed only
        /// in Dispose. The open-table command casts its argument to
        /// ParameterAppExtension&lt;IParameter&gt; and drills into that parameter's URI, so an
        /// argument of any other type throws InvalidCastException.
        /// </summary>
        public ParameterTableViewModel()
        {
            FavoritesService.Instance.OnFavoritesChanged += OnFavoritesChanged; 
            _openParameterTableCommand = new DelegateCommand<object>(p => DrillDownNavigation(((ParameterAppExtension<IParameter>)p).ParameterModel.Uri));
        }
        #endregion Constructors

        #region Event Handlers
        /// <summary>
        /// Keeps the favorite checkbox in line when favorites change elsewhere; with no table
        /// loaded there is nothing to check against.
        /// </summary>
        void OnFavoritesChanged()
        {
            if (_activeTable != null)
            {
                FavoriteCheck = FavoritesService.Instance.IsFavorite(ActiveTable.Uri);
            }
        }
        /// <summary>
        /// Called from the Context setter after _context already holds the new value, so _context
        /// and context refer to the same object here. A null context changes nothing.
        /// </summary>
        private void OnContextChanged(IParameterTableViewContext context)
        {
            if (context != null)
            {
                IsFullAccessNoFavoritesModeEnabled = _context.IsFullAccessNoFavoritesModeEnabled;

                TitleRegionVisibility = context.IsShowTitleRegion ? Visibility.Visible : Visibility.Collapsed;
                if (context.IsTableViewOnly)
                {
                    BlockViewMode = true;
                    BackButtonVisibility = Visibility.Collapsed;
                }

                SetTableUri(context.ParameterTableUri, context.ParameterTableFilterKey, context.ParameterTableDefaultGroupName);
                IsShowKeyColumn = context.IsShowKeyColumn;

                // SetParameterControlEnabled reads DeviceAppExt.IsEditingEnabled, so the new
                // extension must exist before it is called; the previous one is disposed first.
                if (DeviceAppExt != null)
                    DeviceAppExt.Dispose();
                DeviceAppExt = new DeviceAppExtension(context.Device);
                SetParameterControlEnabled();
                DeviceAppExt.PropertyChanged += DeviceAppExt_PropertyChanged;

            }
        }

        /// <summary>
        /// Any property change on the device extension may change whether editing is allowed, so
        /// both editing flags are recomputed.
        /// </summary>
        void DeviceAppExt_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetParameterControlEnabled();
        }

        /// <summary>
        /// Control is enabled only when the device allows editing and either the context grants
        /// control or the table is a favorite. Example: context false, favorite true, editing true
        /// gives enabled. The favorite toggle ignores the favorite flag: it shows only when the
        /// context grants control and editing is allowed, and it is always hidden in
        /// full-access-no-favorites mode.
        /// </summary>
        private void SetParameterControlEnabled()
        {
            if (DeviceAppExt != null)
            {
                IsParameterControlEnabled = (_context.IsParameterControlEnabled || _isFavoriteParameter) && DeviceAppExt.IsEditingEnabled;
            }

            if (_context.IsFullAccessNoFavoritesModeEnabled)
            {
                FavoriteOption = Visibility.Collapsed;
            }
            else
            {
                FavoriteOption = (_context.IsParameterControlEnabled && DeviceAppExt.IsEditingEnabled) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion Event Handlers

        #region Helper Funcitons
        /// <summary>
        /// Clears the grid and the side panel before another table is shown. SelectedRow is
        /// cleared here too.
        /// </summary>
        private void ResetUI()
        {
            ResetViewAndColumns();
            // A null table skips the favorite and child-list refresh in the ActiveTable setter but
            // still raises its change notification.
            ActiveTable = null;
            SelectedRow = null;

            if (ParameterPanelParameters != null)
            {
                // The list is emptied before being dropped, so a view still holding that same
                // collection instance shows it as empty.
                ParameterPanelParameters.Clear();
                ParameterPanelParameters = null;
            }
        }
        /// <summary>
        /// Expects ActiveRows and _activeTable to be set, because it reads both without null
        /// checks. It selects the first row only when none is selected, so a row restored by
        /// NavigateBackwards is kept. It also picks the first group only when none is chosen, then
        /// builds the side panel and the path text.
        /// </summary>
        private void InitializeUI()
        {
            IsParameterPanelVisible = true;

            if (!ActiveRows.IsEmpty && SelectedRow == null)
            {
                this.ActiveRows.MoveCurrentToFirst();
                SelectedRow = ActiveRows.CurrentItem as IParameterTableRow;

            }

            if (ActiveTable != null && ActiveTable.GroupNameList.Count() > 0 && string.IsNullOrEmpty(SelectedGroup))
            {
                SelectedGroup = ActiveTable.GroupNameList.ElementAt(0);
            }

            UpdateParameterPanelView();

            // For a table named "Axes" the toggle text becomes "All Axes".
            ShowAllItemsText = "All " + _activeTable.Name;
            CurrentPath = ConstructCurrentPath();
        }
        /// <summary>
        /// Table events are unhooked first, so no change callback runs against a view that is being
        /// torn down.
        /// </summary>
        private void ResetViewAndColumns()
        {
            DetachFromRowChangeEvent();
            if (_activeRows != null)
            {
                // GetDefaultView returns the same shared view for the same Rows collection.
                // Clearing its grouping and filter here stops a later load of the same table from
                // inheriting them. ActiveRows is nulled before the filter is removed, and the
                // setter skips ApplyFilter for a null value.
                _activeRows.GroupDescriptions.Clear();
                ICollectionView previousRows = _activeRows;
                ActiveRows = null;
                previousRows.Filter = null;
            }
            if (ValuesGrid != null)
            {
                ValuesGrid.Columns.Clear();
            }
        }
        /// <summary>
        /// Appends one read-only, sortable template column per table column, in table order. The
        /// header is the column name, and visibility follows column.IsVisible through a one-way
        /// binding on a custom column property.
        /// </summary>
        private void GenerateColumns(IParameterTable table)
        {
            if (table == null || ValuesGrid == null)
            {
                return;
            }

            foreach (IParameterTableColumn column in table.Columns)
            {
                DataGridTemplateColumnEx dataGridCol = new DataGridTemplateColumnEx();

                dataGridCol.IsReadOnly = true;
                dataGridCol.Header = column.Name;
                dataGridCol.CanUserSort = true;
                dataGridCol.Visibility = column.IsVisible ? Visibility.Visible : Visibility.Collapsed;

                var binding1 = new Binding();
                binding1.Path = new PropertyPath("IsVisible");
                binding1.Source = column;
                binding1.Mode = BindingMode.OneWay;
                binding1.Converter = new BooleanToVisibleConverter();
                BindingOperations.SetBinding(dataGridCol, DataGridTemplateColumnEx.VisibilityBindingProperty, binding1);

                // Key columns sort by the raw key value; other columns sort by their display text.
                // Example: column id "3" on a non-key column gives the sort path
                // "Parameters[3].DisplayValue".
                if (column is IParameterTableKeyColumn)
                {
                    if (!IsShowKeyColumn)
                    {
                        dataGridCol.Visibility = Visibility.Collapsed;
                    }
                    dataGridCol.SortMemberPath = "Parameters[" + column.Id + "].Value";
                }
                else
                {
                    dataGridCol.SortMemberPath = "Parameters[" + column.Id + "].DisplayValue";
                }

                // The cell template is written as XAML text because its binding paths contain the
                // column id. The local namespace makes the converter in this assembly available to
                // the parsed template. Each cell shows the parameter's DisplayValue and hides
                // itself when the parameter's IsVisible is false.
                StringBuilder templateXamlString = new StringBuilder();
                templateXamlString.Append("<DataTemplate ");
                templateXamlString.Append(@"xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
                templateXamlString.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
                templateXamlString.Append("xmlns:local='clr-namespace:Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews;assembly=Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews'>");
                templateXamlString.Append("<Grid>");
                templateXamlString.Append("<Grid.Resources>");
                templateXamlString.Append("<local:BooleanToVisibleConverter x:Key=\"BoolToVisibleConverter\"/>");
                templateXamlString.Append("</Grid.Resources>");
                templateXamlString.Append("<TextBlock Text=\"{Binding Parameters[" + column.Id + "].DisplayValue}\" ");
                templateXamlString.Append("Visibility=\"{Binding Parameters[" + column.Id + "].IsVisible, Converter={StaticResource BoolToVisibleConverter}, Mode=OneWay}\"/>");
                templateXamlString.Append("</Grid>");
                templateXamlString.Append("</DataTemplate>");

                // The parsed root is cast to DataTemplate; if the root is not a template, the cast
                // yields null and the column gets no cell template.
                using (MemoryStream stream = new MemoryStream(Encoding.Default.GetBytes(templateXamlString.ToString())))
                {
                    dataGridCol.CellTemplate = XamlReader.Load(stream) as DataTemplate;
                }

                ValuesGrid.Columns.Add(dataGridCol);
            }
        }

        /// <summary>
        /// Requires a selected row, because the history entry's name is taken from that row's key.
        /// The state is pushed before ResetUI, since ResetUI clears ActiveTable and SelectedRow.
        /// The current _filter list is stored by reference. The child table arrives in
        /// OnQueryChildTableCallback, which filters it by the pushed row's keys.
        /// </summary>
        public void DrillDownNavigation(String childTable)
        {
            if (SelectedRow == null)
            {
                return;
            }
            IsBusy = true;
            ShowAllVisibility = Visibility.Collapsed;
            
            BackButtonText = BACKTOPARAMETER;
            IsParameterPanelVisible = false;
            
            IParameterTable oldTable = ActiveTable;
            //Store navigation history
            NavigationTrailPush(oldTable, SelectedRow, ShowAll, SelectedGroup, _filter);
            ResetUI();
            UpdateTable(childTable);

            BackButtonVisibility = Visibility.Visible;
        }
        /// <summary>
        /// Raising the token first means any earlier reply that is still outstanding is ignored.
        /// The reply goes to OnQueryChildTableCallback.
        /// </summary>
        public void UpdateTable(String uri)
        {
            ++_tableQueryToken;
            RequestContext request = new RequestContext(new RequestArguments(uri, RequestType.Parameter, false), OnQueryChildTableCallback, this);
            request.UserToken = _tableQueryToken;
            DeviceManager.Instance.Request(request);
        }
        /// <summary>
        /// Replies that arrive after Dispose are dropped silently. Stale replies and replies that
        /// are not tables are dropped too, but IsBusy is cleared for them.
        /// </summary>
        private void OnQueryChildTableCallback(RequestArguments ra, object obj, object token)
        {
            // Ignore result if model is disposed
            if (_disposed)
            {
                return;
            }

            // Ignore ready from older query and invalid data
            if ((int)token != _tableQueryToken  || obj as IParameterTable == null)
            {
                IsBusy = false;
                return;
            }

            ResetViewAndColumns();
            ActiveTable = (IParameterTable)obj;
            GenerateColumns(ActiveTable);
            NavigationHistoryItem oldData;
            // The top of the trail is the parent state pushed by DrillDownNavigation, and its
            // row's key items become the child's filter. Example: parent key items [2, 5] give
            // filter {0:"2", 1:"5"}; a child row with keys [2, 5, 1] is shown, and one with [3, 5,
            // 1] is hidden.
            GetNavigationTrailData(out oldData);
         
            if (oldData != null)
            {
                ConstructNewFilter(oldData.Row, oldData.Table);
            }

            // ShowAll must be false before ActiveRows is assigned, because the setter's
            // ApplyFilter reads it together with the new filter.
            ShowAll = false;
            
            ActiveRows = CollectionViewSource.GetDefaultView(ActiveTable.Rows);

            InitializeUI();
            DiscoverChildTables();
            ShowAllVisibility = Visibility.Visible;
            AttachToRowChangeEvent(ActiveTable);
            IsBusy = false;

        }
       
        /// <summary>
        /// The token is raised even when nothing can be popped, so a pending drill-down reply
        /// cannot overwrite the view afterwards. With an empty trail, the table is closed outside
        /// block view mode; in block view mode nothing more happens. Otherwise the saved table
        /// object is shown again directly, without a new device request.
        /// </summary>
        private void NavigateBackwards()
        {
            NavigationHistoryItem navItem = NavigationTrailPop();

            ++_tableQueryToken;

            if (navItem == null)
            {
                // Close the instantiating window if navigation trail is empty
                if (!_blockViewMode)
                {
                    _context.CloseTable();
                    ResetUI();
                }
                return;
            }
            IsBusy = true;
            ShowAllVisibility = Visibility.Collapsed;
            IsParameterPanelVisible = false;
            
            ResetViewAndColumns();
            ActiveTable = navItem.Table;
            GenerateColumns(navItem.Table);
            // The saved filter and ShowAll flag are restored before ActiveRows is assigned,
            // because the setter applies them straight away.
            _filter = navItem.Filter;
            if (_navigationTrail.Count == 0)
            {
                BackButtonText = BACKTOPARAMETER;
                if (_blockViewMode)
                {
                    BackButtonVisibility = Visibility.Collapsed;
                }
            }
            else
            {
                BackButtonText = BACKTOPARAMETER;
            }
            ShowAll = navItem.ShowAll;
            ActiveRows = CollectionViewSource.GetDefaultView(ActiveTable.Rows);
            // A saved row is reselected before InitializeUI runs, so InitializeUI keeps it instead
            // of choosing the first row.
            if (navItem.Row != null)
            {
                SelectedRow = navItem.Row;
            }
            SelectedGroup = navItem.GroupName;

            InitializeUI();

            // At the top level the show-all toggle is hidden when nothing filters the rows: always
            // outside block view mode, and in block view mode only when no block view keys were
            // given.
            if ((!_blockViewMode && _navigationTrail.Count == 0) || (_blockViewMode && _navigationTrail.Count == 0 && _blockViewKeys.Count() == 0))
            {
                ShowAllVisibility = Visibility.Collapsed;
            }
            else
            {
                ShowAllVisibility = Visibility.Visible;
            }

            AttachToRowChangeEvent(ActiveTable);
            IsBusy = false;
        }

        /// <summary>
        /// Only the first key column whose cell is an IParameterTableKey is used, and each of its
        /// key items becomes a filter entry at its own position, compared as text. If that cell's
        /// value is not a ParameterTableKeyItemList, the filter stays empty and every row is shown.
        /// </summary>
        private void ConstructNewFilter(IParameterTableRow row, IParameterTable table)
        {
            _filter = new List<FilterInfo>();

            foreach (IParameterTableColumn column in table.Columns)
            {
                if (column is IParameterTableKeyColumn && row.Parameters[column.Id] is IParameterTableKey)
                {
                    ParameterTableKeyItemList tableKeyParams = row.Parameters[column.Id].Value as ParameterTableKeyItemList;
                    if (tableKeyParams == null)
                    {
                        break;
                    }

                    foreach(IParameterTableKeyItem kp in tableKeyParams)
                    { 
                        FilterInfo f = new FilterInfo();
                        f.index = _filter.Count;
                        f.value = kp.Value.ToString();
                        _filter.Add(f);
                    }
                    
                    break;
                }
            }
        }
        /// <summary>
        /// Needs _activeRows to be non-null. With show-all on, or with no filter, the row filter is
        /// removed. If a filter exists in that case, rows are grouped by all key items except the
        /// last. Otherwise grouping is removed and ApplyConditions becomes the row predicate, which
        /// makes the view re-evaluate its rows.
        /// </summary>
        private void ApplyFilter()
        {
            if (ShowAll || _filter.Count == 0)
            {
                _activeRows.Filter = null;
                if (_filter.Count > 0)
                {
                    _activeRows.GroupDescriptions.Clear();
                    List<string> groupNames = new List<string>();
                    foreach (IParameterTableColumn c in _activeTable.Columns)
                    {
                        if (c is IParameterTableKeyColumn)
                        {
                            // Example: three key names give numColumns 1, so rows are grouped by
                            // items 0 and 1. A single key name gives -1, so no grouping is added.
                            int numColumns = _activeTable.KeyNames.Count() - 2;

                            if (numColumns < 0)
                                break;
                            for (int i = 0; i <= numColumns; ++i)
                                groupNames.Add("Parameters[" + c.Id + "].Value[" + i + "].DisplayValue");
                            
                            break;
                        }
                    }

                    foreach (String str in groupNames)
                    {
                        PropertyGroupDescription gd = new PropertyGroupDescription(str);
                        _activeRows.GroupDescriptions.Add(gd);
                    }
                }
            }
            else
            {
                _activeRows.GroupDescriptions.Clear();

                _activeRows.Filter = ApplyConditions;
            }
        }

        /// <summary>
        /// For each filter entry, the row's first table-key parameter in enumeration order is found
        /// and its item at the entry's index is compared as text. Example: filter {0:"2"} shows a
        /// row with keys [2, 7] and hides one with [4, 7]. An entry whose index is outside the
        /// row's key list does not hide the row. A row with no key parameter, or with a key value
        /// that is not a list, also passes.
        /// </summary>
        private bool ApplyConditions(object t)
        {
            bool ret = true;
            IParameterTableRow row = t as IParameterTableRow;

            foreach (FilterInfo f in _filter)
            {
                int index = f.index;
                string value = f.value;

                foreach (KeyValuePair<String, IParameter> entry in row.Parameters)
                {
                    IParameterTableKey key = entry.Value as IParameterTableKey;
                    if (key != null)
                    {
                        ParameterTableKeyItemList tableKeyParams = key.Value as ParameterTableKeyItemList;
                        if (tableKeyParams != null && index >= 0 && index < tableKeyParams.Count && tableKeyParams[index].Value.ToString() != value)
                        {
                            // Hides rows if the key column does not match the filter
                            ret = false;
                            return ret;
                        }
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Appends one entry per block key, with positions counting from 0 in order, and stops at
        /// the first "null". Example: ["1", "null", "3"] adds only {0:"1"}. It appends to _filter,
        /// which SetTableUri clears beforehand.
        /// </summary>
        private void ApplyBlockViewFilter()
        {
            int index = 0;

            foreach (string key in _blockViewKeys)
            {
                if (key == "null")
                {
                    return;
                }
                FilterInfo f = new FilterInfo();
                f.index = index;
                f.value = key;
                _filter.Add(f);

                index++;
            }
        }

        /// <summary>
        /// Walks only the leading key columns and stops at the first non-key column. Each key item
        /// marked as a linked key or a key adds "Name Value", and the parts are joined by
        /// backslashes. Example: items (Axis, 2) and (Slot, 5) give "Axis 2\Slot 5". Items with
        /// neither flag are skipped. An empty string is returned when no row is selected.
        /// </summary>
        private String ConstructCurrentPath()
        {
            String ret = "";

            if (SelectedRow == null)
            {
                return ret;
            }

            foreach (IParameterTableColumn column in ActiveTable.Columns)
            {
                if (!(column is IParameterTableKeyColumn))
                {
                    break;
                }


                ParameterTableKeyItemList tableKeyParams = SelectedRow.Parameters[column.Id].Value as ParameterTableKeyItemList;
                if (tableKeyParams != null)
                {
                    foreach (IParameterTableKeyItem ki in tableKeyParams)
                    {
                        if (ki.IsLinkedKey)
                        {
                            if (ret.Length > 0)
                            {
                                ret = ret + "\\";
                            }
                            ret = ret + ki.Name + " " + ki.Value;
                        }
                        else if (ki.IsKey)
                        {
                            if (ret.Length > 0)
                            {
                                ret = ret + "\\";
                            }
                            ret = ret + ki.Name + " " + ki.Value;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// An empty URI clears the history and closes the table without sending a request.
        /// Otherwise the URI and group name are recorded, the filter is rebuilt from the block
        /// keys, the show-all state is set and the table is requested. A key list of just "null"
        /// still runs ResetUI but adds no filter.
        /// </summary>
        private void SetTableUri(String uri, IList<string> keys = null, string groupName = null)
        {
            if (uri == "")
            {
                _navigationTrail.Clear();
                _context.CloseTable();
                return;
            }

            _tableUri = uri;
            _groupName = groupName;
            _filter.Clear();
            IsBusy = true;
            IsParameterPanelVisible = false;
            _blockViewKeys = new String[0];
            if (keys != null && keys.Count() > 0)
            {
                ResetUI();
                if (keys[0] != "null")
                {
                    // if the list with just 'null' was passed then don't need to setup the block view keys
                    _blockViewKeys = keys;
                }
                ApplyBlockViewFilter();
            }

            // With a filter, the table starts filtered and offers the show-all toggle. Without
            // one, it shows every row and hides the toggle.
            if (_filter.Count > 0)
            {
                ShowAll = false;
                ShowAllVisibility = Visibility.Visible;
            }
            else
            {
                ShowAll = true;
                ShowAllVisibility = Visibility.Collapsed;
            }
            ++_tableQueryToken;
            RequestContext request = new RequestContext(new RequestArguments(uri, RequestType.Parameter, false), OnQueryTableCallback, this);
            request.UserToken = _tableQueryToken;
            DeviceManager.Instance.Request(request);
        }
        #endregion Helper Funcitons

        #region CallBacks
        /// <summary>
        /// Replaces the previous listener, so only the newest Model forwards Path changes. The
        /// handler is attached before SetPath, so a Path change raised during SetPath already
        /// reaches ExtendedParam_PropertyChanged. The detach action captures this extendedParam, so
        /// Detach unhooks the object that was actually subscribed.
        /// </summary>
        private ParameterAppExtension<IParameterTable> CreateApplicationExtensionParameter(IParameterTable parameter)
        {
            ParameterAppExtension<IParameterTable> extendedParam = new ParameterAppExtension<IParameterTable>(parameter);
            if (_parameterPropertyChangedListener != null)
            {
                _parameterPropertyChangedListener.Detach();
                _parameterPropertyChangedListener = null;
            }


            _parameterPropertyChangedListener = new WeakEventListener<ParameterTableViewModel, Object, PropertyChangedEventArgs>(this);
            _parameterPropertyChangedListener.OnEventAction = (instance, source, eventArgs) => instance.ExtendedParam_PropertyChanged(source, eventArgs);
            _parameterPropertyChangedListener.OnDetachAction = (listener) => extendedParam.PropertyChanged -= listener.OnEvent;

            extendedParam.PropertyChanged += _parameterPropertyChangedListener.OnEvent;
            extendedParam.SetPath();
            return extendedParam;
        }
        /// <summary>
        /// The CurrentPath getter includes Model.Path, so a Path change is passed on as a
        /// CurrentPath change.
        /// </summary>
        void ExtendedParam_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((e.PropertyName == "Path"))
            {
                NotifyPropertyChanged("CurrentPath");
            }
        }

        /// <summary>
        /// Kept so DetachFromRowChangeEvent can remove the CollectionChangeBegin subscription.
        /// </summary>
        private WeakEventListener<ParameterTableViewModel, Object, EventArgs> _tableBeginRowsChange;
        void ActiveTable_CollectionChangeBegin(object sender, EventArgs args)
        {
            
            if (_disposed)
            {
                return;
            }
        }
        /// <summary>
        /// Kept so DetachFromRowChangeEvent can remove the CollectionChangeEnd subscription.
        /// </summary>
        private WeakEventListener<ParameterTableViewModel, Object, EventArgs> _tableEndRowsChange;
        void ActiveTable_CollectionChangeEnd(object sender, EventArgs args)
        {
            // Ignore result if model is disposed
            if (_disposed)
            {
                return;
            }
            // After the rows change, if nothing is selected, the view's current item is taken as
            // the selection; that item may itself be null.
            if (SelectedRow == null)
            {
                if (ActiveRows != null)
                {
                    SelectedRow = ActiveRows.CurrentItem as IParameterTableRow;
                }
            }
        }
        /// <summary>
        /// Kept so DetachFromRowChangeEvent can remove the KeyColumnValueChanged subscription.
        /// </summary>
        private WeakEventListener<ParameterTableViewModel, Object, ParameterTableKeyColumnValueChangedEventArgs> _tableKeyColumnValueChanged;
        void ActiveTable_KeyColumnValueChanged(object sender, ParameterTableKeyColumnValueChangedEventArgs args)
        {
            // Ignore result if model is disposed
            if (_disposed)
            {
                return;
            }

                // A changed key value can change which rows match the filter or which group they
                // fall into, so filtering and grouping are re-applied. The handler is attached
                // only after ActiveRows has been set.
                ApplyFilter();
            
        }

        /// <summary>
        /// Handles the reply for the table requested by SetTableUri. It follows the same steps as
        /// the child callback, but it also creates Model, reads the favorite state and recomputes
        /// the editing flag. It keeps the filter SetTableUri built rather than one taken from the
        /// history.
        /// </summary>
        private void OnQueryTableCallback(RequestArguments ra, object obj, object token)
        {
            // Ignore result if model is disposed
            if (_disposed)
            {
                return;
            }

            // Ignore ready from older query and invalid data
            if ((int)token != _tableQueryToken || obj as IParameterTable == null)
            {
                IsBusy = false;
                return;
            }

            ResetViewAndColumns();
            ActiveTable = (IParameterTable)obj;
            Model = CreateApplicationExtensionParameter(ActiveTable);
            _isFavoriteParameter = Model.IsFavorite;
            // Reads DeviceAppExt, so Context must have been assigned before this reply arrives.
            IsParameterControlEnabled = (_context.IsParameterControlEnabled || _isFavoriteParameter) && DeviceAppExt.IsEditingEnabled;
            GenerateColumns(_activeTable);
            ActiveRows = CollectionViewSource.GetDefaultView(ActiveTable.Rows);

            InitializeUI();
            DiscoverChildTables();

            // Group names are upper-cased before comparison but _groupName is not. Example:
            // "Motor" in the table matches a _groupName of "MOTOR" but not one of "Motor". A null
            // _groupName matches nothing, and the group InitializeUI chose is kept.
            string name = (from x in ActiveTable.GroupNameList where x.ToUpperInvariant() == _groupName select x).FirstOrDefault();
            if (name != null)
            {
                SelectedGroup = name;
            }

            AttachToRowChangeEvent(ActiveTable);
            this.IsBusy = false;
        }
        /// <summary>
        /// Sends one request per child table URI of the active table, and the replies go to
        /// OnQueryCallback.
        /// </summary>
        private void DiscoverChildTables()
        {
            // Get More Information on the Child Tables 

            foreach (IParameterTableChildTableInfo info in ActiveTable.ChildTableInfoList)
            {
                // These requests carry no user token, so they are not tied to _tableQueryToken.
                RequestContext context = new RequestContext(new RequestArguments(info.Uri, RequestType.Parameter, null), OnQueryCallback, this);
                DeviceManager.Instance.Request(context);
            }
        }
        private void OnQueryCallback(RequestArguments ra, object obj, object token)
        {
        }

        /// <summary>
        /// Rebuilds the side panel for the selected row and group, and leaves it null when either
        /// is missing. It adds every column the group map assigns to SelectedGroup that the row
        /// actually contains, in map order. Example: map {"1":"Limits", "2":"Speed", "3":"Limits"}
        /// with group Limits gives parameters 1 and 3.
        /// </summary>
        private void UpdateParameterPanelView()
        {
            if (ParameterPanelParameters != null)
            {
                ParameterPanelParameters.Clear();
                ParameterPanelParameters = null;
            }

            if (SelectedRow == null)
            {
                return;
            }

            if (String.IsNullOrEmpty(SelectedGroup))
            {
                return;
            }

            IList<IParameterObjectDescription> paramPanelParameters = new ObservableCollection<IParameterObjectDescription>();
            foreach (KeyValuePair<String, String> entry in _activeTable.ColumnIdGroupNameMap)
            {
                if (SelectedGroup == entry.Value && SelectedRow.Parameters.ContainsKey(entry.Key))
                {
                    paramPanelParameters.Add(new ParameterObjectDescription(SelectedRow.Parameters[entry.Key], null));
                }
            }

            if (ParameterPanelParameters != null)
            {
                ParameterPanelParameters.Clear();
                ParameterPanelParameters = null;
            }
            ParameterPanelParameters = paramPanelParameters;
            IsParameterPanelVisible = true;
        }
        #endregion CallBacks

        #region Properties

        /// <summary>
        /// Every assignment runs the full setup and sends a new table request, even when the same
        /// context is assigned again.
        /// </summary>
        public IParameterTableViewContext Context
        {
            get
            {
                return _context;
            }
            set
            {
                _context = value;
                OnContextChanged(_context);
                
            }
        }

        /// <summary>
        /// Raises no change notification; columns are added to this grid in code by
        /// GenerateColumns.
        /// </summary>
        public DataGrid ValuesGrid
        {
            get
            {
                return _valuesGrid;
            }
            set
            {
                _valuesGrid = value;
            }
        }


        
        public bool IsParameterPanelVisible
        {
            get { return _isParameterPanelVisible; }
            set
            {
                if (_isParameterPanelVisible != value)
                {
                    _isParameterPanelVisible = value;
                    NotifyPropertyChanged("IsParameterPanelVisible");
                }
            }
        }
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
        /// <summary>
        /// Copied from the context in OnContextChanged and raises no change notification.
        /// </summary>
        public Boolean IsFullAccessNoFavoritesModeEnabled { get; set; }
        public bool IsShowKeyColumn
        {
            get
            {
                return _isShowKeyColumn;
            }
            set
            {
                if (_isShowKeyColumn != value)
                {
                    _isShowKeyColumn = value;
                    NotifyPropertyChanged("IsShowKeyColumn");
                }
            }
        }

        /// <summary>
        /// Created once in the constructor.
        /// </summary>
        public ICommand OpenParameterTableCommand
        {
            get
            {
                return _openParameterTableCommand;
            }
        }
      

       
        public IList<IParameterObjectDescription> ParameterPanelParameters
        {
            get { return _parameterPanelParameters; }
            set
            {
                if (_parameterPanelParameters != value)
                {
                    _parameterPanelParameters = value;
                    NotifyPropertyChanged("ParameterPanelParameters");
                }
            }
        }

        /// <summary>
        /// Raises a notification on every assignment, even when the value is unchanged.
        /// </summary>
        public bool BlockViewMode
        {
            get
            {
                return _blockViewMode;
            }
            set
            {
                _blockViewMode = value;
                NotifyPropertyChanged("BlockViewMode");
            }
        }


        /// <summary>
        /// Raises a notification on every assignment; the CurrentPath getter reads its Path.
        /// </summary>
        public ParameterAppExtension<IParameterTable> Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
                NotifyPropertyChanged("Model");
            }
        }
        /// <summary>
        /// For a non-null table, reads its favorite state from the service and shows the group list
        /// only when there is more than one group. It also rebuilds the child table list. Child
        /// visibility uses whatever SelectedGroup holds at this moment; the SelectedGroup setter
        /// recomputes it once the group changes.
        /// </summary>
        public IParameterTable ActiveTable
        {
            get
            {
                return _activeTable;
            }
            set
            {
                _activeTable = value;
             
               

                if (_activeTable != null)
                {
                    FavoriteCheck = FavoritesService.Instance.IsFavorite(ActiveTable.Uri);
                    GroupListVisibility = ActiveTable.GroupNameList.Count() > 1 ? Visibility.Visible : Visibility.Collapsed;
                    ChildTableInformationList = new ObservableCollection<ChildTableInfo>();
                    foreach (IParameterTableChildTableInfo info in _activeTable.ChildTableInfoList)
                    {
                        ChildTableInformationList.Add(new ChildTableInfo() {Uri = info.Uri, Name = info.Name, Group = info.Group, 
                            Visible = (info.Group == null || SelectedGroup == info.Group) ? Visibility.Visible: Visibility.Collapsed });
                    }
                }
                NotifyPropertyChanged("ActiveTable");
          }
        }
        /// <summary>
        /// Replaced by the ActiveTable setter for each new table; SelectedGroup updates the Visible
        /// flag of its items.
        /// </summary>
        public ObservableCollection<ChildTableInfo> ChildTableInformationList
        {
            get
            {
              return _childTableInformationList;
          }
            set
            {
                if (_childTableInformationList != value)
                {
                    _childTableInformationList = value;
                    NotifyPropertyChanged("ChildTableInformationList");
                }
            }
        }
        public Visibility GroupListVisibility
        {
            get
            {
                return _groupListVisibility;
            }
            set
            {
                if (value != _groupListVisibility)
                {
                    _groupListVisibility = value;
                    NotifyPropertyChanged("GroupListVisibility");
                }
            }
        }
        public Visibility BackButtonVisibility
        {
            get
            {
                return _backButtonVisibility;
            }
            set
            {
                if (value != _backButtonVisibility)
                {
                    _backButtonVisibility = value;
                    NotifyPropertyChanged("BackButtonVisibility");
                }
            }
        }

        public Visibility TitleRegionVisibility
        {
            get
            {
                return _titleRegionVisibility;
            }
            set
            {
                if (value != _titleRegionVisibility)
                {
                    _titleRegionVisibility = value;
                    NotifyPropertyChanged("TitleRegionVisibility");
                }
            }
        }
        public Visibility ShowAllVisibility
        {
            get
            {
                return _showAllVisibility;
            }
            set
            {
                if (value != _showAllVisibility)
                {
                    _showAllVisibility = value;
                    NotifyPropertyChanged("ShowAllVisibility");
                }
            }
        }
       
        public bool ShowAll
        {
            get
            {
                return _showAll;
            }
            set
            {
                if (value != _showAll)
                {
                    _showAll = value;
                    NotifyPropertyChanged("ShowAll");
                }
            }
        }
        public string BackButtonText
        {
            get
            {
                return _backButtonText;
            }
            set
            {
                if (value != _backButtonText)
                {
                    _backButtonText = value;
                    NotifyPropertyChanged("BackButtonText");
                }
            }
        }
        /// <summary>
        /// On change, every child entry with no group or with the new group becomes visible and the
        /// rest collapse. The first child entry is forced visible in every case.
        /// </summary>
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
                    if (ChildTableInformationList != null && ChildTableInformationList.Count > 0)
                    {
                        foreach (ChildTableInfo c in ChildTableInformationList)
                        {
                            c.Visible = (c.Group == null || c.Group == _selectedGroup) ? Visibility.Visible : Visibility.Collapsed;
                        }
                        ChildTableInformationList[0].Visible = Visibility.Visible;
                    }
                }
            }
        }
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                if (value != _isBusy)
                {
                    _isBusy = value;
                    NotifyPropertyChanged("IsBusy");
                }
            }
        }
        /// <summary>
        /// Each non-null assignment re-applies the filter using the current ShowAll and _filter, so
        /// those must be set before assigning. It notifies even when the value is unchanged.
        /// </summary>
        public ICollectionView ActiveRows
        {
            get
            {
                return _activeRows;
            }
            set
            {
                _activeRows = value;
                if (_activeRows != null)
                {
                    ApplyFilter();
                }
                NotifyPropertyChanged("ActiveRows");
            }
        }

        /// <summary>
        /// Moves the view's current item to match, so the grid and this property agree; null leaves
        /// the current item where it is.
        /// </summary>
        public IParameterTableRow SelectedRow
        {
            get
            {
                return _selectedRow;
            }
            set
            {
                if (_selectedRow != value)
                {
                    _selectedRow = value;
                    if (_selectedRow != null && ActiveRows != null)
                    {
                        ActiveRows.MoveCurrentTo(_selectedRow);
                    }
                    NotifyPropertyChanged("SelectedRow");
                }
            }
        }
        
        /// <summary>
        /// The getter joins the context prefix, the Model path when it is non-empty, and the key
        /// path with backslashes. Example: prefix "Dev", path "Cfg" and key path "Axis 2" give
        /// "Dev\Cfg\Axis 2". The setter stores only the key-path part, so reading the property back
        /// returns the longer joined text.
        /// </summary>
        public string CurrentPath
        {
            get
            {
                if (Model != null && Model.Path != null && Model.Path.Length > 0)
                {
                    return (_context.ParameterTablePathPrefix + "\\" + Model.Path + "\\" + _currentPath);
                }
                else
                {
                    // Without a context and without a Model path, the result is an empty string.
                    if (_context == null)
                    {
                        return "";
                    };
                    return (_context.ParameterTablePathPrefix + "\\" + _currentPath);
                }
                
            }
            set
            {

                if (_currentPath != value)
                {
                    _currentPath = value;
                    NotifyPropertyChanged("CurrentPath");
                }
            }
        }
        /// <summary>
        /// A change is also written to the favorites service, so an active table must be loaded
        /// before assigning.
        /// </summary>
        public bool FavoriteCheck
        {
            get
            {
                return _favoriteCheck;
            }
            set
            {
                if (_favoriteCheck != value)
                {
                    _favoriteCheck = value;
                    FavoritesService.Instance.UpdateFavorite(ActiveTable.Uri, value);
                    NotifyPropertyChanged("FavoriteCheck");
                }
            }
        }
        public Visibility FavoriteOption
        {
            get
            {
                return _favoriteOption;
            }
            set
            {
                if (_favoriteOption != value)
                {
                    _favoriteOption = value;
                    NotifyPropertyChanged("FavoriteOption");
                }
            }
        }
        public string ShowAllItemsText
        {
            get
            {
                return _showAllItemsText;
            }
            set
            {
                if (_showAllItemsText != value)
                {
                    _showAllItemsText = value;
                    NotifyPropertyChanged("ShowAllItemsText");
                }
            }
        }

        public bool IsExpandedSource
        {
            get
            {
                return _isExpandedSource;
            }
            set
            {
                _isExpandedSource = value;
                NotifyPropertyChanged("IsExpandedSource");
            }
        }
        /// <summary>
        /// Assigned by OnContextChanged, which disposes the previous instance itself.
        /// </summary>
        public DeviceAppExtension DeviceAppExt
        {
            get
            {
                return _deviceAppExt;
            }
            set
            {
                if (_deviceAppExt != value)
                {
                    _deviceAppExt = value;
                    NotifyPropertyChanged("DeviceAppExt");
                }
            }
        }

        /// <summary>
        /// Exposed for binding; the last element is the most recent level, and Back returns to it.
        /// </summary>
        public ObservableCollection<NavigationHistoryItem> NavigationTrail
        {
            get
            {
                return _navigationTrail;
            }

        }
        #endregion Properties

        #region NavigationTrail
        /// <summary>
        /// Removes and returns the last entry, or returns null when the trail is empty.
        /// </summary>
        private NavigationHistoryItem NavigationTrailPop()
        {
            int count = _navigationTrail.Count;
            if (count > 0)
            {
                NavigationHistoryItem ret = _navigationTrail[count - 1];
                _navigationTrail.RemoveAt(count - 1);
                return ret;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// The entry name is the table name followed by the first key item of the row's parameter
        /// "0". Example: table "Axes" with first key 2 gives "Axes 2". The item is added to the
        /// observable trail before its other fields are assigned, so a collection-change handler
        /// sees only Name filled in.
        /// </summary>
        private void NavigationTrailPush(IParameterTable table, IParameterTableRow row, bool showAll, string groupName, List<FilterInfo> currentFilter)
        {
            NavigationHistoryItem item = new NavigationHistoryItem();
            item.Name = table.Name + " " + (((IParameterTableKey)row.Parameters["0"]).Value as ParameterTableKeyItemList)[0].Value.ToString();

            _navigationTrail.Add(item);
            item.Table = table;
            item.Row = row;
            item.ShowAll = showAll;
            item.GroupName = groupName;
            item.Filter = currentFilter;
        }
        /// <summary>
        /// Returns the top entry without removing it, or null when the trail is empty.
        /// </summary>
        private void GetNavigationTrailData(out NavigationHistoryItem LastItem)
        {
            if (_navigationTrail.Count > 0)
            {
                LastItem = _navigationTrail[_navigationTrail.Count - 1];
                return;
            }
            else
            {
                LastItem = null;
            }
        }

        /// <summary>
        /// Holds the state of one navigation level; Filter keeps the list reference it was given.
        /// </summary>
        public class NavigationHistoryItem
        {
            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            public IParameterTable Table
            {
                get { return _table; }
                set { _table = value; }
            }

            public IParameterTableRow Row
            {
                get { return _row; }
                set { _row = value; }
            }

            public bool ShowAll
            {
                get { return _showAll; }
                set { _showAll = value; }
            }

            public string GroupName
            {
                get { return _groupName; }
                set { _groupName = value; }
            }

            public List<FilterInfo> Filter
            {
                get { return _filter; }
                set { _filter = value; }
            }

            private string _name;
            private IParameterTable _table;
            private IParameterTableRow _row;
            private bool _showAll;
            private string _groupName;
            private List<FilterInfo> _filter;
        }
        /// <summary>
        /// A bindable entry for the child table buttons. Only Name and Visible raise change
        /// notifications.
        /// </summary>
        public class ChildTableInfo : NotifyPropertyChangedBase, IParameterTableChildTableInfo
        {
            public string Uri { get; set; }
            private string _name;
            public string Name
            {
                get
                {
                    return _name;
                }
                set
                {
                    if (_name != value)
                    {
                        _name = value;
                        NotifyPropertyChanged("Name");
                    }
                }
            }

            public string Group { get; set; }
            private Visibility _visible;
            public Visibility Visible
            {
                get
                {
                    return _visible;
                }
                set
                {
                    if (_visible != value)
                    {
                        _visible = value;
                        NotifyPropertyChanged("Visible");
                    }
                }
            }
        }
        #endregion NavigationTrail

        #region Commands
        /// <summary>
        /// Created on first use and reused afterwards.
        /// </summary>
        public ICommand NavigateBackwardsCommand
        {
            get
            {
                if (_navigateBackwardsCommand == null)
                {
                    _navigateBackwardsCommand = new DelegateCommand<object>(NavigateBackwardsCommandHandler);
                }
                return _navigateBackwardsCommand;
            }
        }
        private ICommand _navigateBackwardsCommand;
       
        public void NavigateBackwardsCommandHandler(object parameter)
        {

            NavigateBackwards();
        }

        public ICommand ShowAllCommand
        {
            get
            {
                if (_showAllCommand == null)
                {
                    _showAllCommand = new DelegateCommand<object>(ShowAllCommandHandler);
                }
                return _showAllCommand;
            }
        }
        private ICommand _showAllCommand;

        /// <summary>
        /// The parameter must be a boxed bool, or the cast throws. The filter is applied straight
        /// away, then the first row is selected if none is. ActiveRows must be non-null.
        /// </summary>
        public void ShowAllCommandHandler(object parameter)
        {
            ShowAll = (bool)parameter;
            ApplyFilter();

            if (!ActiveRows.IsEmpty && SelectedRow == null)
            {

                this.ActiveRows.MoveCurrentToFirst();
                SelectedRow = ActiveRows.CurrentItem as IParameterTableRow;

            }

        }

        public ICommand TableButtonClickCommand
        {
            get
            {
                if (_tableButtonClickCommand == null)
                {
                    _tableButtonClickCommand = new DelegateCommand<object>(TableButtonClickCommandHandler);
                }
                return _tableButtonClickCommand;
            }
        }
        private ICommand _tableButtonClickCommand;

        /// <summary>
        /// A parameter that is not an IParameterTableChildTableInfo makes the cast throw; a null
        /// parameter is ignored.
        /// </summary>
        private void TableButtonClickCommandHandler(object parameter)
        {
            IParameterTableChildTableInfo childTable = (IParameterTableChildTableInfo)parameter;
            if (childTable != null)
            {
                DrillDownNavigation(childTable.Uri);
            }

        }

        public ICommand GridSelectionChangedCommand
        {
            get
            {
                if (_gridSelectionChangedCommand == null)
                {
                    _gridSelectionChangedCommand = new DelegateCommand<object>(GridSelectionChangedCommandHandler);
                }
                return _gridSelectionChangedCommand;
            }
        }
        private ICommand _gridSelectionChangedCommand;

        /// <summary>
        /// Relies on the grid binding having already updated SelectedRow. With no rows or no
        /// selection the panel is cleared; otherwise it is rebuilt. The path text is recomputed in
        /// both cases.
        /// </summary>
        private void GridSelectionChangedCommandHandler(object parameter)
        {
            if (ActiveRows == null || ActiveRows.IsEmpty || (SelectedRow == null))
            {
                if (ParameterPanelParameters != null)
                {
                    ParameterPanelParameters.Clear();
                    ParameterPanelParameters = null;
                }
            }
            else
            {
                UpdateParameterPanelView();
            }
            CurrentPath = ConstructCurrentPath();
        }

        public ICommand GroupSelectionChangedCommand
        {
            get
            {
                if (_groupSelectionChangedCommand == null)
                {
                    _groupSelectionChangedCommand = new DelegateCommand<object>(GroupSelectionChangedCommandHandler);
                }
                return _groupSelectionChangedCommand;
            }
        }
        private ICommand _groupSelectionChangedCommand;

        /// <summary>
        /// Relies on the group binding having already updated SelectedGroup before the panel is
        /// rebuilt.
        /// </summary>
        private void GroupSelectionChangedCommandHandler(object parameter)
        {
            UpdateParameterPanelView();
        }
        #endregion Commands

        #region IDisposable
        /// <summary>
        /// Existing subscriptions are removed first, so at most one set is held at a time. Each
        /// detach action captures this table, so it unhooks from the table it was attached to even
        /// after ActiveTable changes.
        /// </summary>
        private void AttachToRowChangeEvent(IParameterTable table)
        {
            DetachFromRowChangeEvent();
            _tableBeginRowsChange = new WeakEventListener<ParameterTableViewModel, object, EventArgs>(this);
            _tableBeginRowsChange.OnEventAction = (instance, sender, args) => instance.ActiveTable_CollectionChangeBegin(sender, args);
            _tableBeginRowsChange.OnDetachAction = (listener) => table.CollectionChangeBegin -= listener.OnEvent;
            table.CollectionChangeBegin += _tableBeginRowsChange.OnEvent;

            _tableEndRowsChange = new WeakEventListener<ParameterTableViewModel, object, EventArgs>(this);
            _tableEndRowsChange.OnEventAction = (instance, sender, args) => instance.ActiveTable_CollectionChangeEnd(sender, args);
            _tableEndRowsChange.OnDetachAction = (listener) => table.CollectionChangeEnd -= listener.OnEvent;
            table.CollectionChangeEnd += _tableEndRowsChange.OnEvent;

            _tableKeyColumnValueChanged = new WeakEventListener<ParameterTableViewModel, object, ParameterTableKeyColumnValueChangedEventArgs>(this);
            _tableKeyColumnValueChanged.OnEventAction = (instance, sender, args) => instance.ActiveTable_KeyColumnValueChanged(sender, args);
            _tableKeyColumnValueChanged.OnDetachAction = (listener) => table.KeyColumnValueChanged -= listener.OnEvent;
            table.KeyColumnValueChanged += _tableKeyColumnValueChanged.OnEvent;
        }
        private void DetachFromRowChangeEvent()
        {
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
        /// Once true, the table callbacks and event handlers return without touching the view
        /// state.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Sets the flag first, so callbacks that arrive afterwards return early. It then disposes
        /// the device extension, removes the favorites handler and detaches every weak listener.
        /// The navigation trail is left untouched.
        /// </summary>
        public void Dispose()
        {
            // Ignore multiple invocation
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (DeviceAppExt != null)
                DeviceAppExt.Dispose();

            FavoritesService.Instance.OnFavoritesChanged -= OnFavoritesChanged;
            if (_parameterPropertyChangedListener != null)
            {
                _parameterPropertyChangedListener.Detach();
                _parameterPropertyChangedListener = null;
            }
            DetachFromRowChangeEvent();
        }
        #endregion IDisposable

    }
}
