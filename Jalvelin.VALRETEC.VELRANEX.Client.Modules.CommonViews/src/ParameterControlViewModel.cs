/*
 * Drives a parameter panel that either shows a fixed list of parameter URIs or lets the user move
 * through a device's folder tree, and can swap that panel for an embedded parameter table.
 * Assigning Context stores the device, replaces the DeviceAppExtension, and then handles the
 * context by its interface. A list context feeds ParameterPanelUris directly. A path context
 * either builds a table view, or flattens its branch tree into _flatParameterFolderList and the
 * visible subset bound to the header. Selecting a folder fills ParameterPanelUris,
 * ParameterFolderPath and SubFolders, and switches between the parameter panel and the navigation
 * section. Folder IsVisible changes reach UpdateComboBox through PropertyChanged handlers, which
 * are detached before each rebuild and on Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Threading;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
    /// <summary>
    /// Created as a resource of ParameterControlView. ParameterControlViewFactory then sets the
    /// style and IsFullAccessNoFavoritesModeEnabled before Context, because assigning Context reads
    /// both.
    /// </summary>
    public class ParameterControlViewModel : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Holds the string built by GetPath for the selected folder: the device name, then the
        /// folder names below the root, each followed by a backslash.
        /// </summary>
        private string _parameterFolderPath;

        /// <summary>
        /// Gets and sets some type of informational text such as the computed parameterFolderPath
        /// </summary>
        public string ParameterFolderPath
        {
            get { return _parameterFolderPath; }
            set
            {
                if (value != _parameterFolderPath)
                {
                    _parameterFolderPath = value;
                    NotifyPropertyChanged("ParameterFolderPath");
                }
            }
        }

        /// <summary>
        /// Holds the items from _flatParameterFolderList whose ParameterFolder.IsVisible is true,
        /// kept in flat-list order by UpdateComboBox. It is set to null in Dispose, so
        /// VisibleParameterFolderList returns null afterwards.
        /// </summary>
        private ObservableCollection<IParameterControlViewFolder> _visibleParameterFolderList;

        /// <summary>
        /// Gets the list of group names
        /// </summary>
        public ICollection<IParameterControlViewFolder> VisibleParameterFolderList     //List of top-level parameter control view folders 
        {
            get { return _visibleParameterFolderList; }
        }

        private object _selectedFolder;

        /// <summary>
        /// Gets or sets the name of the selected group
        /// </summary>
        public object SelectedFolder
        {
            get { return _selectedFolder; }
            set
            {
                // The comparison is by reference, so assigning the same item again does not reload
                // the panel.
                if (_selectedFolder != value)
                {
                    _selectedFolder = value;
                    // OnSelectedFolderChanged runs before the SelectedFolder notification.
                    // ParameterPanelUris, the path and the subfolders have therefore already
                    // changed when listeners to SelectedFolder react. A value that is not a
                    // ParameterControlViewFolder passes null and changes nothing else.
                    OnSelectedFolderChanged(_selectedFolder as IParameterControlViewFolder);
                    NotifyPropertyChanged("SelectedFolder");
                }
            }
        }

        /// <summary>
        /// Initializes the group information.
        /// </summary>
        private void InitializeGroupInformation()
        {
            _visibleParameterFolderList = new ObservableCollection<IParameterControlViewFolder>();
        }

        /// <summary>
        /// Every folder item built from the current tree, hidden ones included, each with
        /// ParameterFolder_PropertyChanged attached. Hidden items stay here so that UpdateComboBox
        /// can put them back in tree order when they become visible again.
        /// </summary>
        private List<IParameterControlViewFolder> _flatParameterFolderList = new List<IParameterControlViewFolder>();

        /// <summary>
        /// Generates the header navigation.
        /// </summary>
        /// <param name="rootLocationInfo"></param>
        private void GenerateHeaderNavigation(IBranchParameterInfo rootLocationInfo)
        {            
            // A null location or a null branch leaves the lists and the selection as they were.
            if (rootLocationInfo != null)
            {
                TreeNode<ParameterFolder> rootFolderTree = rootLocationInfo.Branch;
                
                if (rootFolderTree != null)
                {
                    // Detaches the handlers of the previous tree and empties the flat list before
                    // anything new is added. Without this, old folders would still trigger
                    // UpdateComboBox, and repeated context changes would fill the flat list with
                    // duplicates.
                    RemovePropertyChangedEventListeners();
                    _visibleParameterFolderList.Clear();

                    // With the header shown, the root becomes a "General" item and its descendants
                    // start at level 0, because level -1 skips the root itself. Without the
                    // header, the root is added under its own name at level 0 and its children at
                    // level 1.
                    if (this.IsNavigationHeaderVisible)
                    {
                        CreateRootFolderItem(rootFolderTree);
                        if (rootFolderTree.Children.Count > 0)
                        {
                            PopulateComboBox(rootFolderTree, -1);
                        }
                        SelectParameterFolder();
                    }
                    else
                    {
                        //Only populate the header panel if navigation is not visible
                        PopulateComboBox(rootFolderTree, 0);
                        SelectParameterFolder();
                    }             
                    
                    // The group list is shown only with two or more visible entries. With one
                    // entry or none there is nothing to choose between.
                    this.GroupListVisibility = _visibleParameterFolderList.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Selects the parameter folder.
        /// </summary>
        private void SelectParameterFolder()
        {
            // Keeps the current selection while it is still visible, and otherwise selects the
            // first visible item. On an empty list SelectedFolder is left unchanged.
            if (_visibleParameterFolderList.Count > 0)
            {
                //Verify if the item is already available
                if (SelectedFolder != null && _visibleParameterFolderList.Contains(SelectedFolder))
                {
                    return;
                }

                //Select the very first item in the list
                SelectedFolder = _visibleParameterFolderList[0];
            }
        }

        Visibility _groupListVisibility = Visibility.Collapsed;

        /// <summary>
        /// Gets and sets Top-Level product group list control visibility
        /// </summary>
        public Visibility GroupListVisibility
        {
            get { return _groupListVisibility; }
            set
            {
                if (value != _groupListVisibility)
                {
                    _groupListVisibility = value;
                    this.NotifyPropertyChanged("GroupListVisibility");
                }
            }
        }


        /// <summary>
        /// Creates the root folder item.
        /// </summary>
        /// <param name="rootFolderTree">The root folder tree.</param>
        private void CreateRootFolderItem(TreeNode<ParameterFolder> rootFolderTree)
        {
            ParameterFolder rootFolder = rootFolderTree.Value;
            // The root item is created only when the root folder exists, is visible and has at
            // least one URI. A root without parameters therefore gets no "General" entry.
            if (rootFolder != null && rootFolder.UriList != null && rootFolder.UriList.Length > 0 && rootFolder.IsVisible)
            {
                ParameterControlViewFolder newItem = new ParameterControlViewFolder("General", 0, rootFolderTree);
                newItem.ParameterFolder.PropertyChanged += ParameterFolder_PropertyChanged;
                _flatParameterFolderList.Add(newItem);
                //Add the root folder to the _visibleParameterFolderList
                _visibleParameterFolderList.Add(newItem);
            }
        }

        /// <summary>
        /// Populates the combo box.
        /// </summary>
        /// <param name="currentFolder">The current folder.</param>
        /// <param name="level">The level.</param>
        private void PopulateComboBox(TreeNode<ParameterFolder> currentFolder, int level)
        {
            // Walks the tree depth-first, parent before children, so the flat list is in tree
            // order. Each call passes level + 1 to its children. For example, a start at -1 gives
            // the root's children level 0 and their children level 1.
            if (currentFolder != null)
            {
                //Added this condition to restrict flooding the FlatParameterFolderList with same items 
                //when this method gets called more than once during a ParameterContext change or UserProfile change
                if (level >= 0)
                {
                    ParameterFolder parameterFolder = currentFolder.Value;
                    if (parameterFolder != null)
                    {
                        ParameterControlViewFolder newItem = new ParameterControlViewFolder(parameterFolder.Name, level, currentFolder);
                        // The handler is attached even for hidden folders, so that they can be
                        // re-added when IsVisible turns true.
                        newItem.ParameterFolder.PropertyChanged += ParameterFolder_PropertyChanged;
                        _flatParameterFolderList.Add(newItem);

                        if (newItem.ParameterFolder.IsVisible)
                        {
                            _visibleParameterFolderList.Add(newItem);
                        }
                    }
                }

                foreach (TreeNode<ParameterFolder> child in currentFolder.Children)
                {
                    PopulateComboBox(child, level + 1);
                }
            }
        }

        
        /// <summary>
        /// Handles the PropertyChanged event of the ParameterFolder control.
        /// Monitors changes in parameter folder's "IsVisible" property
        /// so that parameters under hidden folders are not visible.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void ParameterFolder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to the IsVisible property name from BindingDictionary. Other folder
            // property changes are ignored.
            if (e.PropertyName == BindingDictionary.ParameterFolder.IsVisible)
            {
                UpdateComboBox();
            }
        }

        /// <summary>
        /// Update tabs in ComboBox.
        /// </summary>
        private void UpdateComboBox()
        {
            // index is one past the last visible item met so far in flat order, so a folder that
            // reappears is inserted where it belongs in the tree. Example: flat [A,B,C], visible
            // [A,C], and B becomes visible. A gives index 1, B is inserted at 1 to give [A,B,C],
            // and C moves index to 3.
            int index = 0;
            foreach (IParameterControlViewFolder item in _flatParameterFolderList)
            {
                if (item != null && item.ParameterFolder!=null)
                {
                    if (item.ParameterFolder.IsVisible && !_visibleParameterFolderList.Contains(item))
                    {
                        _visibleParameterFolderList.Insert(index, item);
                    }
                    else if (!item.ParameterFolder.IsVisible && _visibleParameterFolderList.Contains(item))
                    {
                        _visibleParameterFolderList.Remove(item);
                    }
                    //If the folder already exists in the combo box, then set the index to be its next visible item
                    if (_visibleParameterFolderList.Contains(item))
                    {
                        index = (_visibleParameterFolderList.IndexOf(item)) + 1;
                    }
                }
            }

            // If the selected folder was just hidden, the selection moves to the first visible
            // item.
            SelectParameterFolder();
        }

        /// <summary>
        /// Removes the property changed event listeners when the control is being destroyed
        /// </summary>
        private void RemovePropertyChangedEventListeners()
        {
            // Skips items without a folder, then empties the flat list. The visible list is not
            // touched here.
            foreach (IParameterControlViewFolder item in _flatParameterFolderList)
            {
                if (item != null && item.ParameterFolder!=null)
                {
                    item.ParameterFolder.PropertyChanged -= ParameterFolder_PropertyChanged;
                }
            }
            _flatParameterFolderList.Clear();
        }
        #region Parameter View Fields

        private IParameterControlViewContext _context;
        internal IParameterControlViewContext Context
        {
            get { return _context; }
            // There is no equality check. Every assignment, even of the same context, runs
            // OnContextChanged again and builds a new DeviceAppExtension.
            set
            {
                _context = value;
                OnContextChanged(_context);
            }
        }

        private bool _isParameterControlEnabled = false;
        /// <summary>
        /// A plain property without change notification. It must be set before Context, since only
        /// OnContextChanged and later DeviceAppExt changes read it.
        /// </summary>
        public bool IsFullAccessNoFavoritesModeEnabled { get; set; }
        /// <summary>
        /// Mirrors DeviceAppExt.IsEditingEnabled and is refreshed in SetFavoritesControlEnabled.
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

        private bool _isFavoritesControlEnabled = false;
        public bool IsFavoritesControlEnabled
        {
            get
            {
                return _isFavoritesControlEnabled;
            }
            set
            {
                if (_isFavoritesControlEnabled != value)
                {
                    _isFavoritesControlEnabled = value;
                    NotifyPropertyChanged("IsFavoritesControlEnabled");
                }
            }
        }

        /// <summary>
        /// Taken from a list context only. For other contexts it stays null, and
        /// OnParameterQueryError then forwards nothing.
        /// </summary>
        private Action<string> OnParameterQueryErrorAction;

        private DelegateCommand<object> _openParameterTableCommand;
        public ICommand OpenParameterTableCommand
        {
            get { return _openParameterTableCommand; }
        }

        private DelegateCommand<object> _onParameterQueryErrorCmd;
        public ICommand OnParameterQueryErrorCmd
        {
            get { return _onParameterQueryErrorCmd; }
        }

        /// <summary>
        /// Every producer assigns a fresh list, so the reference check always passes and notifies.
        /// </summary>
        private IList<Infrastructure.IParameterUriDescription> _parameterPanelUris;
        public IList<Infrastructure.IParameterUriDescription> ParameterPanelUris
        {
            get
            {
                return _parameterPanelUris;
            }
            set
            {
                if (_parameterPanelUris != value)
                {
                    _parameterPanelUris = value;
                    NotifyPropertyChanged("ParameterPanelUris");
                }
            }
        }

        private Style _parameterPanelItemStyle;
        public Style ParameterPanelItemStyle
        {
            get
            {
                return _parameterPanelItemStyle;
            }
            set
            {
                if (_parameterPanelItemStyle != value)
                {
                    _parameterPanelItemStyle = value;
                    NotifyPropertyChanged("ParameterPanelItemStyle");
                }
            }
        }

        /// <summary>
        /// Defaults to true. A list context turns it off. A path navigation context sets it from
        /// CanShowHeader before GenerateHeaderNavigation reads it.
        /// </summary>
        private bool _isNavigationHeaderVisible = true;
        public bool IsNavigationHeaderVisible
        {
            get
            {
                return _isNavigationHeaderVisible;
            }
            set
            {
                if (_isNavigationHeaderVisible != value)
                {
                    _isNavigationHeaderVisible = value;
                    NotifyPropertyChanged("IsNavigationHeaderVisible");
                }
            }
        }

        /// <summary>
        /// Set to false while a table is open in OpenTable, and back to true by
        /// OnCloseParameterTable. Folder selection sets it from whether the folder has URIs.
        /// </summary>
        private bool _isParameterPanelVisible = true;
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

        /// <summary>
        /// The embedded table view. OnCloseParameterTable disposes it if it implements IDisposable.
        /// </summary>
        private UIElement _parameterTableControlContent = null;
        public UIElement ParameterTableControlContent
        {
            get
            {
                return _parameterTableControlContent;
            }
            set
            {
                if (_parameterTableControlContent != value)
                {
                    _parameterTableControlContent = value;
                    NotifyPropertyChanged("ParameterTableControlContent");
                }
            }
        }

        private IDevice _device;
        public IDevice Device
        {
            get
            {
                return _device;
            }
            set
            {
                if (value != _device)
                {
                    _device = value;
                    this.NotifyPropertyChanged("Device");
                }
            }
        }

        /// <summary>
        /// Replaced on each context change, and the previous instance is disposed first.
        /// </summary>
        private DeviceAppExtension _deviceAppExt;
        public DeviceAppExtension DeviceAppExt
        {
            get { return _deviceAppExt; }
            set
            {
                if (_deviceAppExt != value)
                {
                    _deviceAppExt = value;
                    NotifyPropertyChanged("DeviceAppExt");
                }
            }
        }
        #endregion

        private bool _disposed = false;

        /// <summary>
        /// Commands are created before anything else. A failed lookup of the default style is
        /// swallowed and leaves the style null.
        /// </summary>
        public ParameterControlViewModel()
        {
            _openParameterTableCommand = new DelegateCommand<object>(OnOpenTable);
            _onParameterQueryErrorCmd = new DelegateCommand<object>(OnParameterQueryError);

            if (System.Windows.Application.Current != null && System.Windows.Application.Current.Resources != null)
            {
                try
                {
                    ParameterPanelItemStyle = Application.Current.Resources[typeof(ParameterPanelItem)] as Style;
                }
                catch
                {

                }
            }

            // Both collections are created here, so later code can use the folder lists and
            // _subfolders without checking for null until Dispose.
            InitializeGroupInformation();
            InitializeNavigationInformation();
        }

        private void OnContextChanged(IParameterControlViewContext context)
        {
            // A null context is ignored and the previous device, extension and content stay in
            // place.
            if (context != null)
            {
                Device = context.Device;

                if (DeviceAppExt != null)
                {
                    DeviceAppExt.Dispose();
                }
                DeviceAppExt = new DeviceAppExtension(Device);
                DeviceAppExt.PropertyChanged += DeviceAppExt_PropertyChanged;

                // The editing and favorites flags are set from the new extension before any
                // content is loaded.
                SetFavoritesControlEnabled();

                // A list context is checked first, so a context that implements both interfaces is
                // handled as a list. Any other context kind only updates the device and the flags.
                if (context is IParameterControlViewListContext)
                {
                    OnReceiveListContext(context as IParameterControlViewListContext);
                }
                else if (context is IParameterControlViewPathContext)
                {
                    OnReceivePathContext(context as IParameterControlViewPathContext);
                }
            }
        }

        private void DeviceAppExt_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetFavoritesControlEnabled();
        }

       
        /// <summary>
        /// Full-access mode always turns favorites off. Otherwise favorites need both editing
        /// enabled and an administrator user.
        /// </summary>
        private void SetFavoritesControlEnabled()
        {
            if (DeviceAppExt == null)
            {
                return;
            }

            IsParameterControlEnabled = DeviceAppExt.IsEditingEnabled;

            if (IsFullAccessNoFavoritesModeEnabled)
            {
                IsFavoritesControlEnabled = false;
            }
            else
            {
                IsFavoritesControlEnabled = (GetParameterControlEnabled() && DeviceAppExt.IsEditingEnabled);
            }
        }

        /// <summary>
        /// Returns false when there is no current user or profile. Otherwise it returns true in
        /// full-access mode and, outside it, only for the Administrator group. The result is also
        /// passed to table contexts as IsParameterControlEnabled.
        /// </summary>
        private bool GetParameterControlEnabled()
        {
            var user = CurrentUserRetriever.Instance.CurrentUser;

            if (user != null && user.Profile != null)
            {
                if (IsFullAccessNoFavoritesModeEnabled)
                {
                    return true;
                }

                return (user.Profile.Group == UserGroup.Administrator);
            }
            return false;
        }

        private void OnReceiveListContext(IParameterControlViewListContext listcontext)
        {
           // List contexts have no folder navigation, so the header is hidden and the panel is
           // shown directly.
           IsNavigationHeaderVisible = false;
           IsParameterPanelVisible = true;

            if (listcontext != null)
            {
                // This replaces any custom style that ParameterControlViewFactory applied before
                // Context was set.
                SetParameterPanelItemStyle("ParameterPanelItemPathStyle");

                this.OnParameterQueryErrorAction = listcontext.OnParameterQueryError;

                IList<Infrastructure.IParameterUriDescription> uris = new List<Infrastructure.IParameterUriDescription>();

                foreach (string uri in listcontext.ParameterUris)
                {
                    // Each URI is wrapped without a second description value.
                    uris.Add(new ParameterUriDescription(uri, null));
                }

                ParameterPanelUris = uris;
            }
        }

        public void SetParameterPanelItemStyle(string parameterPanelItemStyleName)
        {
            // A null or empty name leaves the current style unchanged. A lookup that throws is
            // swallowed and also leaves it unchanged.
            if (string.IsNullOrEmpty(parameterPanelItemStyleName))
            {
                return;
            }

            if (System.Windows.Application.Current != null && System.Windows.Application.Current.Resources != null)
            {
                try
                {
                    ParameterPanelItemStyle = Application.Current.Resources[parameterPanelItemStyleName] as Style;
                }
                catch
                {
                    
                }
            }
        }

        private void OnReceivePathContext(IParameterControlViewPathContext pathcontext)
        {
            if (pathcontext != null)
            {
                if (pathcontext.ParameterLocation is ITableParameterInfo)
                {
                    var tblLocation = pathcontext.ParameterLocation as ITableParameterInfo;
                    if (tblLocation != null)
                    {
                        // Builds the table URI as "{device URI}.0.{table ID}", so device URI
                        // "dev1" and table ID "12" give "dev1.0.12". this.Device equals
                        // pathcontext.Device here, because OnContextChanged has just copied it.
                        var tblUri = string.Format("{0}.0.{1}", this.Device.Uri, tblLocation.TableID);
                        ParameterTableContext ptContext = new ParameterTableContext(pathcontext.Device, tblUri, pathcontext.Device.DisplayName,
                            tblLocation.Key, tblLocation.GroupName, GetParameterControlEnabled(), IsFullAccessNoFavoritesModeEnabled, OnCloseParameterTable, true, true, true);

                        // A table marked SingleRow is shown in the row-group view, and any other
                        // table in the full table view.
                        if (tblLocation.SingleRow)
                        {
                            ParameterTableControlContent = ParameterTableRowGroupViewFactory.Create(ptContext);
                        }
                        else
                        {
                            ParameterTableControlContent = ParameterTableViewFactory.Create(ptContext);
                        }
                    }
                }
                else if (pathcontext.ParameterLocation is IBranchParameterInfo)
                {
                    var pathNavigationContext = pathcontext as IParameterControlViewPathNavigationContext;
                    if (pathNavigationContext != null)
                    {
                        // Must run before GenerateHeaderNavigation, which decides how to build the
                        // folder lists from this flag.
                        IsNavigationHeaderVisible = pathNavigationContext.CanShowHeader;
                    }

                    var branchInfo = pathcontext.ParameterLocation as IBranchParameterInfo;
                    if (branchInfo != null)
                    {
                        GenerateHeaderNavigation(branchInfo);
                    }

                    if (pathNavigationContext != null && !string.IsNullOrEmpty(pathNavigationContext.TablePath))
                    {
                        if (string.IsNullOrEmpty(pathNavigationContext.TablePath))
                        {
                            return;
                        }

                        // TablePath is parsed with '&' as the separator. If parsing fails, or the
                        // result is not a table location, the method stops silently after the
                        // navigation has been built.
                        IDeviceParameterLocationInfo deviceParameterLocatorInfo = ParameterLocatorStringParser.Parse(pathNavigationContext.TablePath, '&');
                        if (deviceParameterLocatorInfo == null)
                        {
                            return;
                        }

                        var tableControlViewModel = ParameterLocatorInfoProcessor.Process(deviceParameterLocatorInfo, null) as ITableParameterInfo;
                        if (tableControlViewModel == null)
                        {
                            return;
                        }

                        var tableId = tableControlViewModel.TableID;
                        var key = tableControlViewModel.Key;
                        var group = tableControlViewModel.GroupName;

                        string tableUri = pathNavigationContext.Device.Uri + ".0." + tableId;

                        // The table opens after the folders are built. OpenTable hides the
                        // parameter panel, so the table replaces the view of the folder just
                        // selected.
                        OpenTable(tableUri, key, group);
                    }
                }
            }
        }

        public void Dispose()
        {
            // Repeated calls do nothing after the first.
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            if (DeviceAppExt != null)
            {
                DeviceAppExt.Dispose();
            }

            // Disposes any open table view and clears the table content.
            OnCloseParameterTable();

            if (_visibleParameterFolderList != null)
            {
                _visibleParameterFolderList.Clear();
                _visibleParameterFolderList = null;
            }

            // Runs after the visible list is nulled. It only touches the flat list, so it still
            // works.
            RemovePropertyChangedEventListeners();
        }

        private void OnOpenTable(object parameter)
        {
            // The command parameter is cast to ParameterAppExtension of IParameter. The
            // parameter's own URI opens with no key or group, and SingleParameterTable is passed
            // as the view-only flag.
            var dp = parameter as ParameterAppExtension<Framework.DeviceManagement.IParameter>;
            OpenTable(dp.ParameterModel.Uri, null, null, dp.SingleParameterTable);
        }

        /// <summary>
        /// Opens the table.
        /// </summary>
        /// <param name="tableUri">The table URI.</param>
        /// <param name="rowKey">The key used to filter within tables. The filter will only be applied if the table supports it.</param>
        /// <param name="groupName">The group name that the table view will default to.</param>
        /// <param name="isTableViewOnly">Specifies if the table is view only</param>
        private void OpenTable(string tableUri, IList<string> rowKey = null, string groupName = null, bool isTableViewOnly = false)
        {
            // Closes and disposes any open table first, so at most one table view exists at a
            // time.
            if (ParameterTableControlContent != null)
            {
                OnCloseParameterTable();
            }

            // An empty URI leaves the view with no table and the parameter panel visible.
            if (!string.IsNullOrEmpty(tableUri))
            {
                var tableContext = new ParameterTableContext(this.Context.Device, tableUri, this.Context.Device.DisplayName,
                    rowKey, groupName, GetParameterControlEnabled(), IsFullAccessNoFavoritesModeEnabled, OnCloseParameterTable, true, true, isTableViewOnly);
                ParameterTableControlContent = ParameterTableViewFactory.Create(tableContext);
                IsParameterPanelVisible = false;
            }
        }

        /// <summary>
        /// Also handed to each ParameterTableContext as its close callback, so a table view can
        /// close itself through CloseTable.
        /// </summary>
        private void OnCloseParameterTable()
        {
            var asDispose = ParameterTableControlContent as IDisposable;
            if (asDispose != null)
            {
                asDispose.Dispose();
            }

            ParameterTableControlContent = null;
            IsParameterPanelVisible = true;
        }

        private void OnParameterQueryError(object parameter)
        {
            // Only a non-empty string is forwarded to the list context's callback; any other
            // parameter is ignored.
            var errorType = parameter as string;

            if (string.IsNullOrEmpty(errorType))
            {
                return;
            }

            if (this.OnParameterQueryErrorAction != null)
            {
                this.OnParameterQueryErrorAction(errorType);
            }
        }


        /// <summary>
        /// Rebuilt on each folder selection from the selected node's direct children.
        /// </summary>
        private ObservableCollection<IParameterControlViewFolder> _subfolders;
        /// <summary>
        /// Collection of ParameterControlViewFolder objects that represent 
        /// the immediate subfolders of the current selected folder.
        /// </summary>
        public ICollection<IParameterControlViewFolder> SubFolders
        {
            get { return _subfolders; }
        }

        #region New Navigation API

        private bool _isNavigationInformationVisible;

        /// <summary>
        /// Gets and sets whether the navigation information section
        /// should be visible. If a subfolder has no parameters, then
        /// the navigation section can be shown with links to its subfolders.
        /// </summary>
        public bool IsNavigationInformationVisible
        {
            get
            {
                return _isNavigationInformationVisible;
            }
            set
            {
                if (_isNavigationInformationVisible != value)
                {
                    _isNavigationInformationVisible = value;
                    this.NotifyPropertyChanged("IsNavigationInformationVisible");
                }
            }
        }

        private void InitializeNavigationInformation()
        {
            _isNavigationInformationVisible = false;
            _subfolders = new ObservableCollection<IParameterControlViewFolder>();
        }

        /// <summary>
        /// Records the last selected folder whose tree node has a value.
        /// </summary>
        ParameterControlViewFolder _selectedParameterFolder;

        /// <summary>
        /// Handles the selection of the parameter folder and loads the appropriate menu items into the collection
        /// </summary>
        /// <param name="selectedFolder"></param>
        private void OnSelectedFolderChanged(IParameterControlViewFolder selectedFolder)
        {
            var folder = selectedFolder as ParameterControlViewFolder;
            // A folder without a tree node changes nothing. A node with a null value keeps the
            // previous ParameterPanelUris but still updates the path and subfolders.
            if (folder != null && folder.Folder != null)
            {
                var parameterFolder = folder.Folder.Value;
                if (parameterFolder != null)
                {
                    _selectedParameterFolder = folder;

                    IList<Infrastructure.IParameterUriDescription> uris = new List<Infrastructure.IParameterUriDescription>();

                    foreach (string uri in parameterFolder.UriList)
                    {
                        uris.Add(new ParameterUriDescription(uri, null));
                    }

                    ParameterPanelUris = uris;
                }

                ParameterFolderPath = this.GetPath(folder.Folder);

                //When folder is selected, populate its subfolders and update what is visible
                //  based on whether it contains parameters
                _subfolders.Clear();
                foreach (var subfolder in folder.Folder.Children)
                {
                    var subParameterFolder = subfolder.Value;
                    if (subParameterFolder != null)
                    {
                        // Subfolder items always get level 0 and no PropertyChanged handler,
                        // unlike the items in the folder lists.
                        ParameterControlViewFolder item = new ParameterControlViewFolder(subParameterFolder.Name, 0, subfolder);
                        _subfolders.Add(item);
                    }
                }

                // A folder without URIs shows the navigation section with links to its subfolders
                // instead of an empty parameter panel.
                if (ParameterPanelUris == null || ParameterPanelUris.Count == 0)
                {
                    this.IsParameterPanelVisible = false;
                    this.IsNavigationInformationVisible = true;
                }
                else
                {
                    this.IsParameterPanelVisible = true;
                    this.IsNavigationInformationVisible = false;
                        
                }
            }
        }

        /// <summary>
        /// Builds the path of the given folder, prefixed with the device name.
        /// </summary>
        /// <param name="currentFolderTree">The tree node of the folder.</param>
        /// <returns>The folder path.</returns>
        private string GetPath(TreeNode<ParameterFolder> currentFolderTree)
        {
            // Walks up to the root and prepends each name, leaving out the root's own name. For
            // root > A > B on device "Dev", B gives "B\", then "A\B\", and the device prefix makes
            // "Dev\A\B\", trailing backslash included.
            string path = string.Empty;
            while (currentFolderTree.Parent != null)
            {
                ParameterFolder parameterFolder = currentFolderTree.Value;
                if (parameterFolder != null)
                {
                    path = string.Format("{0}\\{1}", parameterFolder.Name, path);
                }
                currentFolderTree = currentFolderTree.Parent;
            }

            if (Device != null)
            {
                path = string.Format("{0}\\{1}", Device.DisplayName, path);
            }
            return path;
        }
        #endregion

        #region ParameterControlViewFolder

        /// <summary>
        /// One entry in the header list or SubFolders. It pairs a display name and indentation
        /// level with the tree node and that node's folder.
        /// </summary>
        public class ParameterControlViewFolder : NotifyPropertyChangedBase, IParameterControlViewFolder
        {
            public string _name;

            /// <summary>
            /// Gets and sets the Entity Object name
            /// </summary>
            public string Name
            {
                get { return this._name; }
                set
                {
                    this._name = value;
                    NotifyPropertyChanged("Name");
                }
            }

            public int _level;

            /// <summary>
            /// Gets and sets the group level
            /// </summary>
            public int Level
            {
                get { return this._level; }
                set
                {
                    this._level = value;
                    NotifyPropertyChanged("Level");
                }
            }

            ParameterFolder _parameterFolder;

            /// <summary>
            /// Gets the parent object
            /// </summary>
            public ParameterFolder ParameterFolder
            {
                get
                {
                    return _parameterFolder;
                }
                set
                {
                    if (_parameterFolder != value)
                    {
                        _parameterFolder = value;
                        this.NotifyPropertyChanged("ParameterFolder");
                    }
                }
            } 

            /// <summary>
            /// The tree node of the parameter folder corresponding to this UI view
            /// </summary>
            internal TreeNode<ParameterFolder> Folder { get; set; }

            /// <summary>
            /// ParameterFolder is taken from the node's value. A null node leaves it null, and the
            /// list loops skip such items.
            /// </summary>
            public ParameterControlViewFolder(string name, int level, TreeNode<ParameterFolder> folder)
            {
                Name = name;
                Level = level;
                Folder = folder;
                if (Folder != null)
                {
                    this.ParameterFolder = Folder.Value;
                }
            }
        }
        #endregion
    }
}
