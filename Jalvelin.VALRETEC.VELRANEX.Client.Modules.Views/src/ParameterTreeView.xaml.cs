/*
 * Runs a WPF control that shows a device's parameter folder tree and, beside it, a parameter panel
 * for the selected folder. Its view model lives in the control's own resources under a fixed key.
 * The factory looks the view model up and assigns its settings, with the context last, because
 * setting the context starts the tree query and subscribes to favorites changes. When the query
 * workflow completes, the tree is shown. Each folder selection, and each favorites change,
 * disposes the current panel and builds a new one. Disposing the control disposes the view model,
 * which detaches the favorites listener and disposes the panel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

using Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews.Tasks;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

using System.Windows.Input;

using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    public partial class ParameterTreeView: IDisposable
    {
        /// <summary>
        /// Resource key of the view model; Dispose and the factory both find it this way, so it
        /// must match the key used in the XAML resources.
        /// </summary>
        public const string ModelName = "ParameterTreeViewModel";
        /// <summary>
        /// Set on the first Dispose so later calls return at once.
        /// </summary>
        private bool _disposed;

        public ParameterTreeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marks the control disposed, then disposes the resource under ModelName; if that resource
        /// is missing or not IDisposable, the null-conditional call skips it.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            (this.Resources[ModelName] as IDisposable)?.Dispose();
        }
    }

    public static class ParameterTreeViewFactory
    {
        /// <summary>
        /// The context is assigned last because its setter at once uses Device, starts the tree
        /// query and subscribes to favorites; TablePath and the style are read later, on folder
        /// selection. If the resource is not a ParameterTreeViewModel, the view is returned
        /// unconfigured. A null context makes the setter throw ArgumentNullException.
        /// </summary>
        public static UserControl Create(IFavoriteViewContext context, bool isFullAccessNoFavoritesModeEnabled = false, string tablePath = "", string parameterPanelItemStyle = "")
        {
            var view = new ParameterTreeView();
            if (view.Resources[ParameterTreeView.ModelName] is ParameterTreeViewModel viewModel)
            {
                viewModel.IsFullAccessNoFavoritesModeEnabled = isFullAccessNoFavoritesModeEnabled;
                viewModel.TablePath = tablePath;
                viewModel.ParameterPanelItemStyle = parameterPanelItemStyle;
                viewModel.Context = context;
            }
            return view;
        }
    }

    public class ParameterTreeViewModel : NotifyPropertyChangedBase, IDisposable
    {
        private IFavoriteViewContext _context;
        private bool _isTreeViewVisible;
        /// <summary>
        /// Readonly command built once in the constructor, routing folder selection from the view
        /// to OnSelectParameterFolder.
        /// </summary>
        private readonly DelegateCommand<object> _selectParameterFolderCommand;
        private IDevice _device;
        private UIElement _parameterControlContent;
        private Boolean _isParameterControlEnabled;
        private Boolean _isFavoritesControlEnabled;
        private IList<string> _parameterPanelUris;
        private IWorkflowExecuter _workflowTasksExecuter;

        /// <summary>
        /// Kept so Dispose can detach the favorites subscription made in OnContextChanged.
        /// </summary>
        private WeakEventListener<ParameterTreeViewModel, object, EventArgs> _favoritesChangedWeakListener;

        /// <summary>
        /// Last folder the command accepted; OnFavoritesChanged rebuilds the panel for it.
        /// </summary>
        private TreeNode<ParameterFolder> _previousSelectedFolder;
        private bool _disposed;

        public ParameterTreeViewModel()
        {
            _selectParameterFolderCommand = new DelegateCommand<object>(this.OnSelectParameterFolder);
            this._device = null;
            this._parameterControlContent = null;
            this._workflowTasksExecuter = null;
            _isTreeViewVisible = false;
        }

        #region Properties

        internal bool IsFullAccessNoFavoritesModeEnabled { get; set; }

        internal string TablePath { get; set; }

        internal string ParameterPanelItemStyle { get; set; }

        /// <summary>
        /// The setter has no equality check, so every assignment, even of the same context, reruns
        /// OnContextChanged.
        /// </summary>
        internal IFavoriteViewContext Context
        {
            get { return this._context; }
            set
            {
                _context = value;
                OnContextChanged(this._context);
            }
        }
        
        /// <summary>
        /// Only OnWorkflowCompleted sets this, and only to true, so the tree stays hidden until the
        /// topology query finishes.
        /// </summary>
        public bool IsTreeViewVisible
        {
            get { return _isTreeViewVisible; }
            private set
            {
                if (this._isTreeViewVisible != value)
                {
                    this._isTreeViewVisible = value;
                    this.NotifyPropertyChanged("IsTreeViewVisible");
                }
            }
        }

        public ICommand SelectParameterFolderCommand
        {
            get { return _selectParameterFolderCommand; }
        }

        /// <summary>
        /// Like the other notifying setters here, it raises a change only when the reference
        /// differs.
        /// </summary>
        public IDevice Device
        {
            get
            {
                return this._device;
            }
            set
            {
                if (!ReferenceEquals(this._device, value))
                {
                    this._device = value;
                    this.NotifyPropertyChanged("Device");
                }
            }
        }

        public UIElement ParameterControlContent
        {
            get
            {
                return this._parameterControlContent;
            }
            set
            {
                if (!ReferenceEquals(this._parameterControlContent, value))
                {
                    this._parameterControlContent = value;
                    this.NotifyPropertyChanged("ParameterControlContent");
                }
            }
        }

        /// <summary>
        /// Set on each folder selection from the current user's group, and passed into the panel's
        /// context.
        /// </summary>
        public Boolean IsParameterControlEnabled
        {
            set
            {
                if (this._isParameterControlEnabled != value)
                {
                    this._isParameterControlEnabled = value;
                    this.NotifyPropertyChanged("IsParameterControlEnabled");
                }
            }

            get
            {
                return this._isParameterControlEnabled;
            }
        }

        public Boolean IsFavoritesControlEnabled
        {
            set
            {
                if (this._isFavoritesControlEnabled != value)
                {
                    this._isFavoritesControlEnabled = value;
                    this.NotifyPropertyChanged("IsFavoritesControlEnabled");
                }
            }
            get
            {
                return this._isFavoritesControlEnabled;
            }
        }

        public IList<string> ParameterPanelUris
        {
            get
            {
                return this._parameterPanelUris;
            }
            set
            {
                if (!ReferenceEquals(this._parameterPanelUris, value))
                {
                    this._parameterPanelUris = value;
                    this.NotifyPropertyChanged("ParameterPanelUris");
                }
            }
        }

        public IWorkflowExecuter WorkflowTasksExecuter
        {
            get { return this._workflowTasksExecuter; }
            set
            {
                if (!ReferenceEquals(this._workflowTasksExecuter, value))
                {
                    this._workflowTasksExecuter = value;
                    this.NotifyPropertyChanged("WorkflowTasksExecuter");
                }
            }
        }
        #endregion

        /// <summary>
        /// Read from the singleton on every access; it may be null, so callers check it and its
        /// Profile.
        /// </summary>
        private ICurrentUser CurrentUser
        {
            get { return CurrentUserRetriever.Instance.CurrentUser; }
        }

        #region Hander Methods
        /// <summary>
        /// Throws on null. Otherwise it records the device, starts the topology query, then
        /// subscribes to FavoritesChanged through the weak listener; the detach action unsubscribes
        /// from the context captured here.
        /// </summary>
        private void OnContextChanged(IFavoriteViewContext context)
        {
            if (context != null)
            {
                // set the device
                this.Device = context.Device;
                this.GetTreeInformation(Device);

                // whenever a user favorities a folder, the viewmodel need to refetch parameters status within the folder
                _favoritesChangedWeakListener = new WeakEventListener<ParameterTreeViewModel, object, System.EventArgs>(this)
                {
                    OnEventAction = (instance, source, eventArgs) => instance.OnFavoritesChanged(source, eventArgs),
                    OnDetachAction = listener => context.FavoritesChanged -= listener.OnEvent
                };
                context.FavoritesChanged += _favoritesChangedWeakListener.OnEvent;
            }
            else
            {
                throw new ArgumentNullException("(ParameterTreeViewModel): Context must not be null");
            }
        }

        /// <summary>
        /// Rebuilds the panel for the stored folder. Before any folder is selected the stored value
        /// is null, and OnSelectParameterFolder does nothing.
        /// </summary>
        private void OnFavoritesChanged(object sender, EventArgs e)
        {
            this.OnSelectParameterFolder(this._previousSelectedFolder);
        }

        /// <summary>
        /// Any parameter that is not a TreeNode&lt;ParameterFolder&gt; is ignored. Example: for a
        /// user whose profile group is Administrator, both flags become true; for any other group,
        /// or with no user or profile, both are false.
        /// </summary>
        private void OnSelectParameterFolder(object parameter)
        {
            var selectedFolder = parameter as TreeNode<ParameterFolder>;
            if (selectedFolder != null)
            {
                this._previousSelectedFolder = selectedFolder;
                var isParameterControlEnabled = false;
                if (CurrentUser != null && CurrentUser.Profile != null)
                {
                    isParameterControlEnabled = CurrentUser.Profile.Group == UserGroup.Administrator;
                }
                this.IsParameterControlEnabled = isParameterControlEnabled;
                this.IsFavoritesControlEnabled = isParameterControlEnabled;

                // The old panel is disposed before it is replaced, so each selection leaves only
                // one live panel.
                if (this.ParameterControlContent is IDisposable disposableResource)
                {
                    disposableResource.Dispose();
                }
                // Clearing first raises a change with null, so bindings let go of the disposed
                // panel before the new one is built.
                this.ParameterControlContent = null;
                // The same flag goes in for both the favorites and parameter arguments, matching
                // IsFavoritesControlEnabled, which was just set to the same value.
                var navigationContext = new ParameterControlViewPathNavigationContext(this.Device, this.IsParameterControlEnabled, this.IsParameterControlEnabled, selectedFolder, TablePath);
                this.ParameterControlContent = ParameterControlViewFactory.Create(navigationContext, IsFullAccessNoFavoritesModeEnabled, ParameterPanelItemStyle);
            }
        }
        
        #endregion

        #region IDisposable
        /// <summary>
        /// The first call detaches the favorites listener and disposes the current panel; later
        /// calls return at once. ParameterControlContent itself is left in place, while the stored
        /// folder and context are cleared.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            if (_favoritesChangedWeakListener != null)
            {
                _favoritesChangedWeakListener.Detach();
                _favoritesChangedWeakListener = null;
            }

            if (this.ParameterControlContent is IDisposable disposableResource)
            {
                disposableResource.Dispose();
            }

            this._previousSelectedFolder = null;
            this._context = null;
        }
        #endregion

        /// <summary>
        /// Each call creates a new executor. Completed is subscribed before StartTasks, so
        /// completion is caught even if the executor finishes during StartTasks.
        /// </summary>
        private void GetTreeInformation(IDevice device)
        {
            this.WorkflowTasksExecuter = new BasicSequentialWorkflowExecuter();
            this.WorkflowTasksExecuter.Completed += OnWorkflowCompleted;

            // The workflow holds a single task, the UI topology query for the given device.
            var treeTasks = new List<IWorkflowTask>();
            var queryUiTopologyTask = new QueryUiTopologyTask(device);
            treeTasks.Add(queryUiTopologyTask);
            this.WorkflowTasksExecuter.StartTasks(treeTasks);
        }

        /// <summary>
        /// Unsubscribes from the executor that raised the event, so it holds no handler afterwards,
        /// then shows the tree whatever the workflow's outcome.
        /// </summary>
        private void OnWorkflowCompleted(object sender, EventArgs e)
        {
            var workflow = sender as IWorkflowExecuter;
            if (workflow != null)
            {
                workflow.Completed -= OnWorkflowCompleted;
            }
            this.IsTreeViewVisible = true;
        }

        #region Class ParameterControlViewPathNavigationContext

        /// <summary>
        /// Fixed snapshot of device, flags, folder and table path handed to
        /// ParameterControlViewFactory; its setters are private, so it does not change after
        /// construction.
        /// </summary>
        private class ParameterControlViewPathNavigationContext : IParameterControlViewContext, IParameterControlViewPathContext, IParameterControlViewPathNavigationContext, IDeviceContext
        {
            public ParameterControlViewPathNavigationContext(IDevice device, Boolean isFavoritesControlEnabled, Boolean isParameterControlEnabled, TreeNode<ParameterFolder> selectedFolder, string tablePath)
            {
                TablePath = tablePath;
                Device = device;
                IsFavoritesControlEnabled = isFavoritesControlEnabled;
                IsParameterControlEnabled = isParameterControlEnabled;
                ParameterLocation = new BranchParameterInfo(selectedFolder);
                // Always false here, so the panel built for a tree folder is asked not to show its
                // header.
                CanShowHeader = false;
            }

            #region Properties
            public IDevice Device { get; private set; }

            public Boolean IsFavoritesControlEnabled { get; private set; }

            public Boolean IsParameterControlEnabled { get; private set; }

            public IParameterInfo ParameterLocation { get; private set; }

            public Boolean CanShowHeader { get; private set; }            

            public string TablePath { get; private set; }
            #endregion

            /// <summary>
            /// Wraps the selected tree node as the branch location the parameter panel navigates
            /// to.
            /// </summary>
            private class BranchParameterInfo: IBranchParameterInfo, IParameterInfo
            {
                public BranchParameterInfo(TreeNode<ParameterFolder> folder)
                {
                    Branch = folder;
                }

                public TreeNode<ParameterFolder> Branch { get; private set; }
            }
        }

        #endregion
    }
}
