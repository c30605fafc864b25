/*
 * Shows device parameters as rows, fed either with ready parameter objects through Parameters or
 * with URIs through ParameterUris, which it requests from the device manager and fills in as
 * replies arrive. Both paths rebuild one wrapper collection used as ItemsSource, and _lockUpdates
 * stops each path's reset of the other property from starting a second rebuild.
 * PrepareContainerForItemOverride picks each editor from the parameter's type, preferred control,
 * read-only flag and user access, and records undo steps that run on the next rebuild or Dispose.
 * Weak listeners route parameter changes back for visibility, visual state and a busy dialog, and
 * a polling service calls in to refresh noisy parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services;
using Jalvelin.VALRETEC.Toolkit.Silverlight.Controls;
using Jalvelin.VALRETEC.Toolkit.Silverlight.Core.Converters;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls
{
    #region Enum Visual states
    // Declares the three states of the PanelStates group that the control template must define;
    // SetPanelVisualState and the other state helpers switch between them by these names. The
    // no-visible-parameters case reuses the NoParameters state and differs only in the Message
    // text.
    [TemplateVisualState(GroupName = TemplateVisualStateGroupPanelStates, Name = TemplateVisualStateNoParameters)]
    [TemplateVisualState(GroupName = TemplateVisualStateGroupPanelStates, Name = TemplateVisualStateQueryParameters)]
    [TemplateVisualState(GroupName = TemplateVisualStateGroupPanelStates, Name = TemplateVisualStateShowParameters)]
    #endregion 

    /// <summary>
    /// Shared control for displaying parameter panels
    /// </summary>
    public class ParameterPanel : ItemsControl, INotifyPropertyChanged, IParameterPanel, IDisposable
    {
        #region Properties
        /// <summary>
        /// Gets or sets the parameter panel item style.
        /// </summary>
        /// <value>
        /// The parameter panel item style.
        /// </value>
        public Style ParameterPanelItemStyle
        {
            // Returns null while no style is set; OnApplyTemplate then fills it from the
            // application resource keyed by the ParameterPanelItem type, and every item container
            // binds its Style to this property.
            get { return GetValue(ParameterPanelItemStyleProperty) as Style; }
            set { SetValue(ParameterPanelItemStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        public IList<IParameterObjectDescription> Parameters
        {
            // Either assigned directly with ready parameter objects, or replaced by
            // OnParameterUrisChanged with an empty ObservableCollection whose null placeholders
            // are filled as queries complete. A list that raises CollectionChanged lets later Add
            // and Replace edits reach the displayed items.
            get { return GetValue(ParametersProperty) as IList<IParameterObjectDescription>; }
            set { SetValue(ParametersProperty, value); }
        }

        /// <summary>
        /// Gets or sets the parameter uris.
        /// </summary>
        /// <value>
        /// The parameter uris.
        /// </value>
        public IList<IParameterUriDescription> ParameterUris
        {
            // Setting a list starts one request per URI. When Parameters is assigned instead,
            // OnParametersChanged replaces this with a fresh collection rebuilt from the shown
            // parameters' URIs.
            get { return GetValue(ParameterUrisProperty) as IList<IParameterUriDescription>; }
            set { SetValue(ParameterUrisProperty, value); }
        }
        
        /// <summary>
        /// Message to display when there are no parameters.
        /// </summary>
        /// <value>
        /// The no parameters message.
        /// </value>
        public string NoParametersMessage
        {
            // Copied into Message by SetNoParametersVisualState; changing it does not update
            // Message until that state is entered again.
            get { return GetValue(NoParametersMessageProperty) as string; }
            set { SetValue(NoParametersMessageProperty, value); }
        }

        /// <summary>
        /// Gets or sets the no visible parameters message.
        /// </summary>
        /// <value>
        /// The no visible parameters message.
        /// </value>
        public string NoVisibleParametersMessage
        {
            // Shown through Message when parameters exist but none has IsVisible set; like
            // NoParametersMessage, a new value reaches the screen only when that state is next
            // entered.
            get
            {
                return GetValue(NoVisibleParametersMessageProperty) as string;
            }

            set
            {
                SetValue(NoVisibleParametersMessageProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets whether the paramter panel is currently querying for its parameters.
        /// </summary>
        /// <value>
        /// Is querying.
        /// </value>
        public bool IsQuerying
        {
            // True from the start of a URI-driven rebuild until the first query result arrives,
            // not until all of them have; SetPanelVisualState shows the loading state while it is
            // set. The protected setter limits changes to the panel and derived classes.
            get { return (bool)GetValue(IsQueryingProperty); }
            protected set { SetValue(IsQueryingProperty, value); }
        }

        /// <summary>
        /// Gets or sets the parameter control enabled status.
        /// </summary>
        /// <value>
        /// The IsParameterControlEnabled.
        /// </value>
        public bool IsParameterControlEnabled
        {
            // When false, every non-table parameter is built with a read-only control. Its change
            // callback rebuilds all items, unless URI queries are still outstanding.
            get { return (bool)GetValue(IsParameterControlEnabledProperty); }
            set { SetValue(IsParameterControlEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Favorites control status.
        /// </summary>
        /// <value>
        /// The Favorites.
        /// </value>
        public bool IsFavoritesControlEnabled
        {
            // Drives the visibility of each item's favorite option through a binding to the panel,
            // so changes apply at once to items already built.
            get { return (bool)GetValue(IsFavoritesControlEnabledProperty); }
            set { SetValue(IsFavoritesControlEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Full Access Mode.
        /// </summary>
        /// <value>
        /// Full Access Mode
        /// </value>
        public bool IsFullAccessModeEnabled
        {
            // Read only while containers are prepared, where it lets non-favorite parameters be
            // editable for users who are not administrators. It has no change callback, so items
            // already built keep their control until the next rebuild.
            get { return (bool)GetValue(IsFullAccessModeEnabledProperty); }
            set { SetValue(IsFullAccessModeEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets the command that is executed when a table button is clicked.
        /// </summary>
        /// <value>
        /// The OpenTableCommand.
        /// </value>
        public ICommand OpenTableCommand
        {
            // Executed with an item's wrapper as parameter, both from the table button and from
            // VerifyIfOpenTable, and each time only when CanExecute returns true.
            get { return GetValue(OpenTableCommandProperty) as ICommand; }
            set { SetValue(OpenTableCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the command that is executed when an error occurs querying for a parameter.
        /// </summary>
        /// <value>
        /// The OnParameterQueryErrorCommand.
        /// </value>
        public ICommand OnParameterQueryErrorCommand
        {
            // Executed with the requested URI when a query completes without an IParameter and
            // CanExecute allows it; the slot in Parameters is still filled with a description
            // holding a null parameter.
            get { return GetValue(OnParameterQueryErrorCommandProperty) as ICommand; }
            set { SetValue(OnParameterQueryErrorCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Message displayed by the UI.
        /// </summary>
        /// <value>
        /// The Message.
        /// </value>
        public string Message
        {
            // Text the template shows with the current panel state; the state helpers overwrite it
            // with the loading, no-parameters or no-visible-parameters text.
            get { return GetValue(MessageProperty) as string; }
            set { SetValue(MessageProperty, value); }
        }
        #endregion

        #region Events
        /// <summary>
        /// This event is raised when a table is opened
        /// </summary>
        public event EventHandler<ParameterPanelOpenTableEventArgs> OpenTableRequested;
        /// <summary>
        /// Raised only through NotifyPropertyChanged; the dependency properties notify their
        /// bindings on their own.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        
        #region Dependency Properties
        /// <summary>
        /// Registered with a null default so OnApplyTemplate can tell that no style was given and
        /// fall back to the application resource.
        /// </summary>
        public static readonly DependencyProperty ParameterPanelItemStyleProperty = DependencyProperty.Register(
            "ParameterPanelItemStyle",
            typeof(Style),
            typeof(ParameterPanel),
            new PropertyMetadata(null));

        /// <summary>
        /// Its change callback hands over the old list so OnParametersChanged can unhook that
        /// list's CollectionChanged handler before rebuilding.
        /// </summary>
        public static readonly DependencyProperty ParametersProperty = DependencyProperty.Register(
            "Parameters",
            typeof(IList<IParameterObjectDescription>),
            typeof(ParameterPanel),
            new PropertyMetadata(null, OnParametersPropertyChanged));

        /// <summary>
        /// Every change, including the panel's own SetCurrentValue, starts OnParameterUrisChanged,
        /// which does nothing while _lockUpdates is set.
        /// </summary>
        public static readonly DependencyProperty ParameterUrisProperty = DependencyProperty.Register(
            "ParameterUris",
            typeof(IList<IParameterUriDescription>),
            typeof(ParameterPanel),
            new PropertyMetadata(null, OnParameterUrisPropertyChanged));

        public static readonly DependencyProperty NoParametersMessageProperty = DependencyProperty.Register(
            "NoParametersMessage",
            typeof(string),
            typeof(ParameterPanel),
            new PropertyMetadata(DefaultNoParametersMessage, OnNoParametersMessagePropertyChanged));

        public static readonly DependencyProperty NoVisibleParametersMessageProperty = DependencyProperty.Register(
            "NoVisibleParametersMessage",
            typeof(string),
            typeof(ParameterPanel),
            new PropertyMetadata(DefaultNoVisibleParametersMessage, OnNoVisibleParametersMessagePropertyChanged));

        public static readonly DependencyProperty IsQueryingProperty = DependencyProperty.Register(
            "IsQuerying",
            typeof(bool),
            typeof(ParameterPanel),
            new PropertyMetadata(false));

        /// <summary>
        /// Defaults to true, so parameters are editable unless the access checks in
        /// PrepareContainerForItemOverride choose a read-only control.
        /// </summary>
        public static readonly DependencyProperty IsParameterControlEnabledProperty = DependencyProperty.Register(
            "IsParameterControlEnabled",
            typeof(bool),
            typeof(ParameterPanel),
            new PropertyMetadata(true, OnIsParameterControlEnabledPropertyChanged));

        public static readonly DependencyProperty IsFavoritesControlEnabledProperty = DependencyProperty.Register(
            "IsFavoritesControlEnabled",
            typeof(bool),
            typeof(ParameterPanel),
            new PropertyMetadata(true));

        public static readonly DependencyProperty IsFullAccessModeEnabledProperty = DependencyProperty.Register(
            "IsFullAccessModeEnabled",
            typeof(bool),
            typeof(ParameterPanel),
            new PropertyMetadata(false));

        public static readonly DependencyProperty OpenTableCommandProperty = DependencyProperty.Register(
            "OpenTableCommand",
            typeof(ICommand),
            typeof(ParameterPanel),
            new PropertyMetadata(null));

        public static readonly DependencyProperty OnParameterQueryErrorCommandProperty = DependencyProperty.Register(
            "OnParameterQueryErrorCommand",
            typeof(ICommand),
            typeof(ParameterPanel),
            new PropertyMetadata(null));

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            "Message",
            typeof(string),
            typeof(ParameterPanel),
            new PropertyMetadata(null));
        #endregion

        #region Constants
        /// <summary>
        /// Names of the template state group and its states; they must match both the class
        /// attributes and the state names in the control template.
        /// </summary>
        private const string TemplateVisualStateGroupPanelStates = "PanelStates";
        private const string TemplateVisualStateNoParameters = "NoParameters";
        private const string TemplateVisualStateQueryParameters = "QueryParameters";
        private const string TemplateVisualStateShowParameters = "ShowParameters";

        /// <summary>
        /// Placed in Message while URI queries are outstanding and the QueryParameters state is
        /// shown.
        /// </summary>
        private const string QueryMessage = "Loading...";
        private const string DefaultNoVisibleParametersMessage = "There are no visible parameters at this level. Please select a subgroup from the dropdown menu.";
        private const string DefaultNoParametersMessage = "There are no parameters at this level.";
        #endregion

        #region Fields
        /// <summary>
        /// Items source of the control: one wrapper per shown parameter, or a null placeholder for
        /// a URI whose query has not produced one yet. Enumeration and changes of this list are
        /// done inside lock(_appExtendedParametersSync), and CreateItemsSource replaces the whole
        /// collection rather than reusing it.
        /// </summary>
        protected IList<ParameterAppExtension<IParameter>> _appExtendedParameters;
        /// <summary>
        /// Lock object for _appExtendedParameters, shared with derived classes through protected
        /// access.
        /// </summary>
        protected object _appExtendedParametersSync = new object();
        /// <summary>
        /// Maps each requested URI to its slot index in Parameters, so a completed query writes its
        /// result to the right position. Rebuilt empty by CreateItemsSource; adding the same URI
        /// twice throws, because Dictionary.Add rejects duplicate keys.
        /// </summary>
        private Dictionary<string, int> _uriMap;
        /// <summary>
        /// Maps each requested URI to its description, whose custom change command is carried into
        /// the ParameterObjectDescription built when the query completes.
        /// </summary>
        private Dictionary<string, IParameterUriDescription> _uriDescriptionMap;
        /// <summary>
        /// Parameters whose IsVisible is true, kept in step by CreateApplicationExtensionParameter
        /// and OnParameterPropertyChanged; its count decides between the no-visible and show
        /// states.
        /// </summary>
        private ObservableCollection<IParameter> _visibleParameters;
        /// <summary>
        /// Weak bridges from each parameter's PropertyChanged to this panel; detached and replaced
        /// on every rebuild and on Dispose so old parameters stop calling in.
        /// </summary>
        private Collection<WeakEventListener<ParameterPanel, object, PropertyChangedEventArgs>> _eventListeners;
        // we lock all updates to the parameters when we're in the middle of changing the parameters so that
        // we dont act on events in that window
        protected bool _lockUpdates;
        // tracks whether the parameter panel is currently registered to receive polling time elapsed events
        protected bool _isRegisteredForPolling;
        // handler invoked when the dialog for parameters with errors is closed
        private EventHandler _paramWithErrorDialogClosed;
        /// <summary>
        /// Undo steps for handlers and commands attached while building item controls; each runs
        /// once and the list is cleared on the next rebuild or on Dispose.
        /// </summary>
        private List<Action> _controlsEventCleanupActionList = new List<Action>();
        /// <summary>
        /// Handler given to the busy dialog; when the dialog closes, focus goes back to the editor
        /// of _currentSyncSetParameter.
        /// </summary>
        private EventHandler _syncSetProgressDialogClosed;
        /// <summary>
        /// Last parameter whose IsSyncSetInProgress changed, read when the busy dialog closes to
        /// decide which editor gets focus.
        /// </summary>
        private IParameter _currentSyncSetParameter;
        /// <summary>
        /// Counts constructed panels minus disposed ones, shared across all instances.
        /// </summary>
        private static int instanceCount = 0;
        /// <summary>
        /// Maps a range parameter's URI to the slider built for it, so a RangeChanged notification
        /// can find the control to reset. Cleared on rebuild and on Dispose; a second slider for a
        /// URI already present is not added.
        /// </summary>
        private Dictionary<string, VelranexFeedbackSlider> _sliderBindingResetOnRangeChangeMap = new Dictionary<string, VelranexFeedbackSlider>();
        #endregion

        #region Constructors
        /// <summary>
        /// Sets the default style key so the theme template for this type applies, prepares
        /// visibility tracking, and subscribes to the favorites singleton. That subscription keeps
        /// the panel reachable from the service until Dispose removes it.
        /// </summary>
        public ParameterPanel()
        {
            this.DefaultStyleKey = typeof(ParameterPanel);

            _lockUpdates = false;
            _isRegisteredForPolling = false;
            _visibleParameters = new ObservableCollection<IParameter>();
            if (_visibleParameters != null)
            {
                _visibleParameters.CollectionChanged += OnVisibleParametersCollectionChanged;
            }

            // Both dialog-closed handlers are created once here and handed to the dialogs each
            // time one is shown.
            _paramWithErrorDialogClosed = OnParamWithErrorDialogClosed;
            _syncSetProgressDialogClosed = OnSyncSetProgressDialogClosed;

            FavoritesService.Instance.OnFavoritesChanged += OnFavoritesChanged;
            instanceCount++;
        }
        #endregion

        #region Favorites Support
        /// <summary>
        /// Refreshes the IsFavorite flag of every wrapper from the favorites service, by parameter
        /// URI; null placeholders from pending queries are skipped. Only the flag changes, so each
        /// item keeps the editable or read-only control it was built with until the next rebuild.
        /// </summary>
        private void OnFavoritesChanged()
        {
            if (_appExtendedParameters == null)
            {
                return;
            }

            lock (_appExtendedParametersSync)
            {
                foreach (var appExtendedParameter in _appExtendedParameters)
                {
                    if (appExtendedParameter != null)
                    {
                        appExtendedParameter.IsFavorite = FavoritesService.Instance.IsFavorite(appExtendedParameter.ParameterModel.Uri);
                    }
                }
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a
        /// rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>.
        /// In simplest terms, this means the method is called just before a UI element
        /// displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Fills the style only when none was set, so a style given by the page is kept; the
            // resource is looked up with the ParameterPanelItem type as key.
            if (ParameterPanelItemStyle == null && Application.Current != null && Application.Current.Resources != null)
            {
                ParameterPanelItemStyle = Application.Current.Resources[typeof(ParameterPanelItem)] as Style;
            }

            // set the visual state
            SetPanelVisualState();

            // set the callback our parameter panel will be called back on when it's polling time
            if (!_isRegisteredForPolling)
            {
                // Registers once per panel, guarded by _isRegisteredForPolling, with a weak
                // delegate that holds the panel as target and calls the static TimeToPollCallback
                // with it. Dispose does not remove this registration, so a later tick reaches
                // PollNoisyParameters, which throws ObjectDisposedException.
                ParameterPollingService.Instance.RegisterForTimeToPollNotifications(new WeakTimeUpDelegate(
                    this,
                    2,
                    TimeToPollCallback));
                _isRegisteredForPolling = true;
            }
        }

        /// <summary>
        /// Static callback we provide on polling time elapsed that we subscribe to in order to refresh noisy parameters.
        /// </summary>
        /// <param name="target">The target instance that must have the callback invoked on it</param>
        private static void TimeToPollCallback(object target)
        {
            // Being static, the method has no instance of its own; the panel arrives as target,
            // and anything other than a ParameterPanel, null included, is reported by throwing
            // ObjectDisposedException.
            ParameterPanel panel = target as ParameterPanel;
            if (panel != null)
            {
                panel.PollNoisyParameters();
            }
            else
            {
                throw new ObjectDisposedException("ParameterPanel");
            }
        }
        #region Polling Support
        /// <summary>
        /// Invoke refreshes on all noisy parameters.
        /// </summary>
        private void PollNoisyParameters()
        {
            // After Dispose the call throws instead of polling, so a late tick surfaces to the
            // polling service as ObjectDisposedException.
            if (_disposed)
            {
                throw new ObjectDisposedException("ParameterPanel");
            }
            lock (_appExtendedParametersSync)
            {
                if (_appExtendedParameters == null)
                {
                    return;
                }
                // Only parameters flagged IsNoisy are handed to the polling service, one call each
                // per tick; placeholders and wrappers without a model are skipped.
                foreach (var appParam in _appExtendedParameters)
                {
                    if (appParam != null)
                    {
                        IParameter parameter = appParam.ParameterModel;
                        if (parameter != null && parameter.IsNoisy)
                        {
                            ParameterPollingService.Instance.Poll(parameter);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs on every add, remove or clear of the visible list. An empty list shows the
        /// NoParameters state with NoParametersMessage rather than the no-visible text; a non-empty
        /// list shows the parameters. CreateItemsSource clearing the list also lands here.
        /// </summary>
        private void OnVisibleParametersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_disposed) return;
            if (_visibleParameters.Count == 0)
            {
                SetNoParametersVisualState();
            }
            else
            {
                VisualStateManager.GoToState(this, TemplateVisualStateShowParameters, true);
            }
        }
        /// <summary>
        /// Rebuilds every item so each editor is picked again under the new setting; nothing
        /// happens while URI queries are outstanding. Passing the current Parameters as the old
        /// list unhooks and then rehooks its handler, leaving one subscription. After a URI load
        /// Parameters is a non-null collection, so the rebuild reuses the loaded parameters instead
        /// of querying again.
        /// </summary>
        private static void OnIsParameterControlEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ParameterPanel panel = (ParameterPanel)d;
            if (panel != null)
            {
                if (panel.IsDiscoveringParameters())
                {
                    return;
                }
                if (panel.Parameters != null)
                {
                    panel.OnParametersChanged(panel.Parameters);
                }
                else
                {
                    panel.OnParameterUrisChanged();
                }
            }
        }

        /// <summary>
        /// Called when any parameter in this panel has a property value changed.  Used to
        /// look for changes to IsVisible and IsSyncSetInProgress.
        /// </summary>
        /// <param name="sender">Parameter that sent the event.</param>
        /// <param name="e">Property that changed.</param>
        private void OnParameterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_disposed) return;
            IParameter param = sender as IParameter;
            if (param == null) return;

            // IsVisible changes keep _visibleParameters in step; the Contains check keeps a
            // parameter from being listed twice, and each add or remove moves the visual state
            // through OnVisibleParametersCollectionChanged.
            if (string.Equals(e.PropertyName, BindingDictionary.Parameter.IsVisible))
            {
                if (param.IsVisible && !_visibleParameters.Contains(param))
                {
                    _visibleParameters.Add(param);
                }
                else if (!param.IsVisible)
                {
                    _visibleParameters.Remove(param);
                }
            }
            else if (string.Equals(e.PropertyName, BindingDictionary.Parameter.IsSyncSetInProgress))
            {
                // Recorded on both start and end so the dialog-closed handler can refocus this
                // parameter's editor; the dialog names the parameter and is closed when the flag
                // turns false.
                _currentSyncSetParameter = param;
                if (param.IsSyncSetInProgress)
                {
                    BusyIndicatorDialog.Show(_syncSetProgressDialogClosed, "Validating parameter value ...", param.Name);
                }
                else
                {
                    BusyIndicatorDialog.Close();
                }
            }
        }

        /// <summary>
        /// Called when the Parameters property is changed, or ParameterUris is changed (and we convert to Parameters)
        /// </summary>
        /// <param name="oldParameters">Parameters previously attached to this panel.</param>
        protected virtual void OnParametersChanged(IList<IParameterObjectDescription> oldParameters)
        {
            // remove the event handler when detached
            if (oldParameters != null)
            {
                // check whether the source list is modified
                INotifyCollectionChanged parametersNotifier = oldParameters as INotifyCollectionChanged;
                // The old list's handler is removed before the disposed and lock checks, so a
                // replaced list stops calling into this panel in every case.
                if (parametersNotifier != null)
                {
                    parametersNotifier.CollectionChanged -= OnParametersCollectionChanged;
                }
            }

            if (_disposed) return;
            // Skipped while _lockUpdates is set, as when OnParameterUrisChanged installs an empty
            // Parameters collection; then only the handler hook-up at the end runs.
            if (!_lockUpdates)
            {
                // Runs before the rebuild, using the new list's count and the visible parameters
                // still recorded from the previous build; CreateItemsSource then clears the
                // visible list and each visible parameter added back moves the state again.
                SetPanelVisualState();
                _lockUpdates = true;
                // re-create these collections so that any bindings on them will update
                SetCurrentValue(ParameterUrisProperty, new ObservableCollection<IParameterUriDescription>());
                CreateItemsSource();

                // create the new parameters
                if (Parameters != null)
                {
                    lock (_appExtendedParametersSync)
                    {
                        // Entries that are null or hold a null Parameter are skipped and get
                        // neither an item nor a URI description. Example: [A, null, B] yields two
                        // items, A then B, and ParameterUris holds the URIs of A and B.
                        foreach (IParameterObjectDescription kvp in this.Parameters)
                        {
                            if (kvp != null && kvp.Parameter != null)
                            {
                                var param = CreateApplicationExtensionParameter(kvp.Parameter, kvp.CustomChangeValueCommand);
                                ParameterUris.Add(new ParameterUriDescription(kvp.Parameter.Uri, kvp.CustomChangeValueCommand));
                                _appExtendedParameters.Add(param);
                            }
                        }
                    }
                }
                
                // Verify if we need to open a Table
                VerifyIfOpenTable();                
                // Released before the handler below is hooked, so collection edits after this
                // point are mirrored by OnParametersCollectionChanged.
                _lockUpdates = false;
            }

            // set up to listen to the event when there a change to the object collection
            INotifyCollectionChanged newNotifier = Parameters as INotifyCollectionChanged;
            // Hooked even when updates were locked, so the empty collection from
            // OnParameterUrisChanged reports the placeholders and query results that later fill
            // it.
            if (newNotifier != null)
            {
                newNotifier.CollectionChanged += OnParametersCollectionChanged;
            }
        }

        /// <summary>
        /// Reports whether the element FocusManager gives as focused for this panel is the panel or
        /// one of its visual descendants, by walking visual parents until this exact instance is
        /// reached. A parent lookup that throws ends the walk and counts as outside.
        /// </summary>
        private bool FocusIsInside()
        {
            bool isFocused = false;
            DependencyObject focusedElement = FocusManager.GetFocusedElement(this) as DependencyObject;
            if (focusedElement == null)
                return isFocused;

            //If the focused element is ComboBoxItem, then we need to get its parent first
            if (focusedElement is ComboBoxItem)
            {
                // A combo box item sits in the drop-down's own visual tree, so the walk starts
                // from the combo box that owns it instead.
                focusedElement = ItemsControl.ItemsControlFromItemContainer(focusedElement);
            }

            while (focusedElement != null)
            {
                try
                {
                    // The type check only narrows the candidates; the match that counts is this
                    // very instance.
                    if (focusedElement.GetType() == this.GetType())
                    {
                        if (focusedElement.Equals(this))
                        {
                            isFocused = true;
                            break;
                        }
                    }
                    focusedElement = VisualTreeHelper.GetParent(focusedElement);
                }
                catch
                {
                    break;
                }
            }
            return isFocused;
        }
        /// <summary>
        /// When overridden in a derived class, is invoked whenever an unhandled <see cref="E:System.Windows.UIElement.LostFocus"/>
        /// event reaches this element in its route.
        /// </summary>
        /// <param name="e">The event data associated with the event.</param>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Validation runs only when focus has left the panel, because of the short-circuit; if
            // a parameter has errors the dialog from ValidateData is shown and the base handling
            // is skipped. Moving focus between controls inside the panel never triggers
            // validation.
            if (!FocusIsInside() && !ValidateData())
                return;

            base.OnLostFocus(e);
        }

        /// <summary>
        /// Returns true when Parameters is null or no entry reports HasErrors; otherwise opens the
        /// confirmation dialog for the first failing entry and returns false at once. Each call
        /// that finds errors opens a new dialog, whose answer OnParamWithErrorDialogClosed handles.
        /// </summary>
        public bool ValidateData()
        {
            // If there's any error that needs user input, pop up a message and return false
            if (Parameters != null)
            {
                foreach (IParameterObjectDescription paraObj in Parameters)
                {
                    // A parameter that keeps no error information (INotifyDataErrorInfo) has none.
                    // The first parameter with errors opens one dialog and returns false. The
                    // answer is handled later in OnParamWithErrorDialogClosed.
                    if (paraObj != null && paraObj.Parameter is INotifyDataErrorInfo && ((INotifyDataErrorInfo)paraObj.Parameter).HasErrors)
                    {
                        YesNoMessageBox.Show(_paramWithErrorDialogClosed, "There are errors in setting parameter value(s) on this page.\nWould you like to drop the changes?", "Configuration");

                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Focuses the editor of the item whose wrapper holds param, or, with param null, the first
        /// item whose editor is visible, enabled and a tab stop. Only generated containers in the
        /// items host are searched, and each child there is cast to ParameterPanelItem.
        /// </summary>
        private void SetFocusOnParameter(IParameter param = null)
        {
            Panel itemsHost = GetItemsHost();
            if (itemsHost == null)
                return;

            foreach (ParameterPanelItem item in itemsHost.Children)
            {
                if (param == null || (item.DataContext as ParameterAppExtension<IParameter>).ParameterModel == param)
                {
                    // The editor is the last grid child: PrepareContainerForItemOverride adds the
                    // error textbox first, and a table's button alone.
                    Control control = (item.Content as System.Windows.Controls.Grid).Children.OfType<Control>().Last();
                    if ((control.Visibility == Visibility.Visible) && (control.IsEnabled) && (control.IsTabStop))
                    {
                        control.Focus();
                        break;
                    }
                }
            }
        }
        private Panel GetItemsHost()
        {
            // The first generated container's visual parent is the panel that hosts all items.
            // With no container yet, the ItemsPresenter is found through the logical tree and its
            // first visual child is returned when it is a Panel, otherwise null.
            var itemContainer = this.ItemContainerGenerator.ContainerFromIndex(0);
            if (itemContainer != null)
                return VisualTreeHelper.GetParent(itemContainer) as Panel;

            if (this.VisualChildrenCount > 0)
            {
                var child = this.GetVisualChild(0);

                var itemsHost = this.GetLogicalDescendant<System.Windows.Controls.ItemsPresenter>(this) as DependencyObject;
                if (itemsHost != null && VisualTreeHelper.GetChildrenCount(itemsHost) > 0)
                    return VisualTreeHelper.GetChild(itemsHost, 0) as Panel;
            }

            return null;
        }
        /// <summary>
        /// Depth-first search through logical children for the first element whose runtime type is
        /// exactly T, returned as an ItemsPresenter; derived types do not match, and null comes
        /// back when nothing matches.
        /// </summary>
        private ItemsPresenter GetLogicalDescendant<T>(FrameworkElement control)
            where T : System.Windows.Media.Visual
        {
            if (control.GetType() == typeof(T))
                return control as ItemsPresenter;

            var children = LogicalTreeHelper.GetChildren(control) as IEnumerable<object>;
            foreach (var child in children)
            {
                var childControl = this.GetLogicalDescendant<T>(child as FrameworkElement);
                if (childControl != null)
                    return childControl;
            }

            return null;
        }
        /// <summary>
        /// Handles the answer to ValidateData's dialog. The LINQ query is deferred, so it reflects
        /// errors at the moment it is enumerated. Yes assigns each erroring parameter's current
        /// Value to its URI through the device manager; No focuses the first erroring parameter's
        /// editor; a dialog closed without a result changes nothing.
        /// </summary>
        private void OnParamWithErrorDialogClosed(object sender, EventArgs e)
        {
            ChildWindow dlg = (ChildWindow)sender;
            if (dlg != null)
            {
                IEnumerable<IParameterObjectDescription> paramsWithErrors = this.Parameters.Where(p => p != null && p.Parameter is INotifyDataErrorInfo && ((INotifyDataErrorInfo)p.Parameter).HasErrors);

                if (dlg.DialogResult == true)  // User wants to drop the changes
                {
                    foreach (var para in paramsWithErrors)
                    {
                        DeviceManager.Instance.Assign(para.Parameter.Uri, para.Parameter.Value);
                    }
                }
                else if (dlg.DialogResult == false)
                {
                    if (paramsWithErrors != null && paramsWithErrors.Count() > 0)
                    {
                        this.SetFocusOnParameter(paramsWithErrors.ElementAt(0).Parameter);
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the sync-set busy dialog closes and returns focus to the parameter recorded in
        /// OnParameterPropertyChanged; with none recorded, the first focusable item gets focus.
        /// </summary>
        private void OnSyncSetProgressDialogClosed(object sender, EventArgs e)
        {
            this.SetFocusOnParameter(_currentSyncSetParameter);
        }

        /// <summary>
        /// Determines whether this instance is its own container.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// True if this instance is its own container; otherwise, false.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that already are ParameterPanelItem instances are shown as given; any other
            // item gets a container from GetContainerForItemOverride, filled by
            // PrepareContainerForItemOverride.
            return item is ParameterPanelItem;
        }

        /// <summary>
        /// Gets the container for item override.
        /// </summary>
        /// <returns>Container for item</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // The style is bound rather than copied, so setting ParameterPanelItemStyle later, as
            // OnApplyTemplate may do, restyles containers already created.
            ParameterPanelItem control = new ParameterPanelItem();

            // bind the style
            control.SetBinding(FrameworkElement.StyleProperty, new Binding("ParameterPanelItemStyle") { Source = this });

            return control;
        }

        /// <summary>
        /// Clears the container for item override.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="item">The item.</param>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
        }

        /// <summary>
        /// Prepares the container for item override.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="item">The item.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // Builds the row for one wrapper: a grid holding an optional error overlay and one
            // editor chosen by parameter type, preferred control type, read-only state and access
            // rights. Controls that hook events or commands register an undo step in
            // _controlsEventCleanupActionList. Items that are not wrappers, or containers that are
            // not ParameterPanelItem, are collapsed.
            ParameterAppExtension<IParameter> param = item as ParameterAppExtension<IParameter>;
            ParameterPanelItem item_element = element as ParameterPanelItem;

            Grid grid = new Grid();

            Control control = null;
            TextBox textBox = null;

            // do the binding for the parameter
            if (param != null && item_element != null)
            {
                // create the control for the parameter
                if (param.ParameterModel is IParameterTable)
                {
                    // Table parameters get only a button and no error overlay, since textBox stays
                    // null on this path. Its Tag carries the wrapper, which
                    // OnOpenTableButtonClicked passes to OpenTableCommand.
                    IParameterTable tableParam = param.ParameterModel as IParameterTable;
                    Button btn = new Button();
                    btn.DataContext = tableParam;
                    if (string.IsNullOrEmpty(tableParam.FunctionName))
                    {
                        btn.Content = "Show Table";
                    }
                    else
                    {
                        btn.Content = tableParam.FunctionName;
                    }
                    btn.Tag = param;
                    btn.Click += OnOpenTableButtonClicked;
                    control = btn;
                    Action cleanupAction = () =>
                    {
                        btn.Click -= OnOpenTableButtonClicked;
                    };
                    _controlsEventCleanupActionList.Add(cleanupAction);
                }
                else
                {
                    // This text box is not the editor: it becomes the error overlay added behind
                    // the editor further down, with the parameter model as DataContext so its
                    // ErrorData bindings resolve there.
                    textBox = new TextBox();
                    textBox.DataContext = param.ParameterModel;
                    bool isAdmin = false;
                    // Administrator rights come from the current user's profile group; with no
                    // user or no profile the user counts as non-administrator.
                    ICurrentUser currUser = CurrentUserRetriever.Instance.CurrentUser;
                    if (currUser != null && currUser.Profile != null)
                    {
                        isAdmin = currUser.Profile.Group == UserGroup.Administrator;
                    }
                    // && binds tighter than ||, so this reads: controls disabled, or (neither full
                    // access nor administrator, and not a favorite). Example: controls enabled, a
                    // non-administrator without full access, and a parameter marked favorite give
                    // false, so the editable branches below apply; the same parameter not marked
                    // favorite gets a read-only control.
                    if (!IsParameterControlEnabled || !(IsFullAccessModeEnabled || isAdmin) && !param.IsFavorite)
                    {
                        IParameterString paramAsString = param.ParameterModel as IParameterString;
                        // Password-type strings get a disabled PasswordBox with only its
                        // DataContext and mask character set; no binding or assignment here puts
                        // the value text into it.
                        if (paramAsString != null && paramAsString.PreferControlType == ControlType.PasswordBox)
                        {
                            // create readonly password box instead of the regular textbox, to display as ***** only
                            control = new PasswordBox { DataContext = paramAsString, PasswordChar = '*', IsEnabled = false };
                        }
                        else
                        {
                            // Other read-only parameters show DisplayValue in an edit control
                            // fixed as read-only, with enablement still following the model's
                            // IsEnabled.
                            var editControl = new VelranexEditControl
                            {
                                DataContext = param.ParameterModel,
                                IsReadOnly = true,
                            };
                            editControl.SetBinding(VelranexEditControl.FeedbackValueProperty, new Binding(BindingDictionary.Parameter.DisplayValue));
                            editControl.SetBinding(VelranexEditControl.IsEnabledProperty, new Binding(BindingDictionary.Parameter.IsEnabled));
                            control = editControl;
                        }
                    }
                    else if (param.ParameterModel.IsReadOnly)
                    {
                        // Reached only when access allows editing but the model itself is
                        // read-only; hyperlink strings get a button, everything else a display
                        // control.
                        IParameterString paramAsString = param.ParameterModel as IParameterString;
                        if (paramAsString != null
                            && paramAsString.PreferControlType == ControlType.HyperlinkButton)
                        {
                            // Uses the application's HyperlinkButtonStyle resource when present,
                            // else the default button look. The tooltip is set once from Value and
                            // not bound, so later value changes leave it as it was; the click runs
                            // the model's hyperlink command, which the undo step clears.
                            var hyperLinkButton = new Button();

                            var style = Application.Current.Resources["HyperlinkButtonStyle"] as Style;
                            if (style != null)
                            {
                                hyperLinkButton.Style = style;
                            }
                            hyperLinkButton.DataContext = paramAsString;
                            hyperLinkButton.Content = "Open/Download";
                            ToolTipService.SetToolTip(hyperLinkButton, paramAsString.Value as string);
                            hyperLinkButton.Command = paramAsString.ClickHyperlinkButtonCommand;

                            hyperLinkButton.SetBinding(IsEnabledProperty, new Binding(BindingDictionary.Parameter.IsEnabled));
                            control = hyperLinkButton;
                            Action cleanupAction = () =>
                            {
                                hyperLinkButton.Command = null;
                            };
                            _controlsEventCleanupActionList.Add(cleanupAction);
                        }
                        else
                        {
                            // IsReadOnly is bound OneTime, so the edit control takes the model's
                            // read-only flag when the binding first resolves and does not follow
                            // later changes. Range models also show their units on the item
                            // through the converter.
                            var editControl = new VelranexEditControl
                            {
                                DataContext = param.ParameterModel,
                            };
                            editControl.SetBinding(VelranexEditControl.FeedbackValueProperty, new Binding(BindingDictionary.Parameter.DisplayValue));
                            editControl.SetBinding(VelranexEditControl.IsReadOnlyProperty, new Binding(BindingDictionary.Parameter.IsReadOnly) { Mode = BindingMode.OneTime });
                            editControl.SetBinding(VelranexEditControl.IsEnabledProperty, new Binding(BindingDictionary.Parameter.IsEnabled));

                            if (param.ParameterModel is IParameterRange)
                            {
                                item_element.SetBinding(ParameterPanelItem.UnitsProperty,
                                new Binding
                                {
                                    Path = new PropertyPath(BindingDictionary.ParameterAppExtension.ParameterModel + "." + BindingDictionary.ParameterRange.Units),
                                    Converter = new UnitsStringConverter()
                                });
                            }
                            control = editControl;
                        }
                    }
                    else if (param.ParameterModel is IParameterRange)
                    {
                        // Writable range parameters always show units on the item; the EditBox
                        // preference gives a numeric spinner and any other preference a feedback
                        // slider.
                        IParameterRange rangedParam = param.ParameterModel as IParameterRange;
                        item_element.SetBinding(ParameterPanelItem.UnitsProperty,
                                                new Binding
                                                {
                                                    Path = new PropertyPath(
                                                        BindingDictionary.ParameterAppExtension.ParameterModel + "." +
                                                        BindingDictionary.ParameterRange.Units),
                                                    Converter = new UnitsStringConverter()
                                                });
                        switch (rangedParam.PreferControlType)
                        {
                            case ControlType.EditBox:
                            {
                                var spinner = new VelranexNumericSpinner { DetachSpinButtons = false };
                                spinner.DataContext = rangedParam;
                                // Minimum, maximum, decimal places, value and enablement follow
                                // the range model through bindings, while user changes go to the
                                // model's ChangeValueCommand.
                                spinner.SetBinding(VelranexNumericSpinner.MinimumProperty,
                                    new Binding(BindingDictionary.ParameterRange.Minimum));
                                spinner.SetBinding(VelranexNumericSpinner.MaximumProperty,
                                    new Binding(BindingDictionary.ParameterRange.Maximum));
                                spinner.SetBinding(VelranexNumericSpinner.DecimalPlacesProperty,
                                    new Binding(BindingDictionary.ParameterRange.Decimal));
                                spinner.SetBinding(VelranexNumericSpinner.FeedbackValueProperty,
                                    new Binding(BindingDictionary.Parameter.Value));
                                spinner.SetBinding(IsEnabledProperty,
                                    new Binding(BindingDictionary.Parameter.IsEnabled));
                                spinner.ValueChangedCommand = rangedParam.ChangeValueCommand;
                                item_element.SetBinding(ParameterPanelItem.RangeProperty,
                                    new Binding
                                    {
                                        Path = new PropertyPath(
                                            BindingDictionary.ParameterAppExtension.ParameterModel + "." +
                                            BindingDictionary.ParameterRange.Minimum),
                                        Converter = new RangeStringConverter(),
                                        ConverterParameter = rangedParam
                                    });
                                item_element.SetBinding(ParameterPanelItem.RangeProperty,
                                    new Binding
                                    {
                                        Path = new PropertyPath(
                                            BindingDictionary.ParameterAppExtension.ParameterModel + "." +
                                            BindingDictionary.ParameterRange.Maximum),
                                        Converter = new RangeStringConverter(),
                                        ConverterParameter = rangedParam
                                    });
                                control = spinner;
                                Action cleanupAction = () =>
                                {
                                    // Replacing the commands with DummyCommandHandler instances
                                    // stops the spinner from driving the old model's commands
                                    // after a rebuild.
                                    spinner.ValueChangedCommand = new DummyCommandHandler();
                                    spinner.AdjustChangedCommand = new DummyCommandHandler();
                                };
                                _controlsEventCleanupActionList.Add(cleanupAction);
                            }
                                break;
                            default:
                            {
                                var slider = new VelranexFeedbackSlider() { SpinnerWidth = 70 };
                                slider.DataContext = rangedParam;
                                slider.SetBinding(VelranexFeedbackSlider.MinimumProperty,
                                    new Binding(BindingDictionary.ParameterRange.Minimum));
                                slider.SetBinding(VelranexFeedbackSlider.MaximumProperty,
                                    new Binding(BindingDictionary.ParameterRange.Maximum));
                                slider.SetBinding(VelranexFeedbackSlider.DecimalPlacesProperty,
                                    new Binding(BindingDictionary.ParameterRange.Decimal));
                                slider.SetBinding(VelranexFeedbackSlider.FeedbackValueProperty,
                                    new Binding(BindingDictionary.Parameter.Value));
                                slider.SetBinding(IsEnabledProperty,
                                    new Binding(BindingDictionary.Parameter.IsEnabled));
                                slider.ValueChangedCommand = rangedParam.ChangeValueCommand;
                                slider.AdjustChangedCommand = rangedParam.AdjustValueCommand;
                                control = slider;
                                try
                                {
                                    // Registers the slider by URI and listens for RangeChanged on
                                    // the model. Dictionary.Add throws on a URI already present,
                                    // and the empty catch then skips the PropertyChanged
                                    // subscription as well, so only the first slider for a URI is
                                    // reset on range changes.
                                    _sliderBindingResetOnRangeChangeMap.Add(rangedParam.Uri, slider);
                                    rangedParam.PropertyChanged += rangeParameter_PropertyChanged;
                                }
                                catch { }
                                Action cleanupAction = () =>
                                {
                                    // Removes the range listener and replaces both commands, so a
                                    // slider from an old build no longer reacts to or drives its
                                    // model.
                                    rangedParam.PropertyChanged -= rangeParameter_PropertyChanged;
                                    slider.ValueChangedCommand = new DummyCommandHandler();
                                    slider.AdjustChangedCommand = new DummyCommandHandler();
                                };
                                _controlsEventCleanupActionList.Add(cleanupAction);
                            }
                                break;
                        }
                    }
                    else if (param.ParameterModel is IParameterEnum)
                    {
                        IParameterEnum enumParam = param.ParameterModel as IParameterEnum;
                        switch (enumParam.PreferControlType)
                        {
                            // The RadioButton preference renders one button labelled with the last
                            // enum item's Str; with no items, or a null last item, it reads
                            // "(N/A)" and stays disabled instead of binding IsEnabled.
                            case ControlType.RadioButton:
                                Button button = new Button();
                                button.DataContext = enumParam;
                                string content = "(N/A)";
                                bool disableButton = true;
                                if (enumParam.Items != null)
                                {
                                    var lastParamItem = enumParam.Items.LastOrDefault();
                                    if (lastParamItem != null)
                                    {
                                        content = lastParamItem.Str;
                                        disableButton = false;
                                    }
                                }
                                button.Content = content;
                                if (disableButton)
                                {
                                    button.IsEnabled = false;
                                }
                                else
                                {
                                    button.SetBinding(IsEnabledProperty, new Binding(BindingDictionary.Parameter.IsEnabled));
                                }

                                // A custom change command takes precedence and receives the enum
                                // model as parameter; otherwise Click invokes the model's
                                // ChangeValueCommand through an attached behavior, for which no
                                // undo step is registered.
                                if (param.CustomChangeValueCommand != null)
                                {
                                    button.Command = param.CustomChangeValueCommand;
                                    button.CommandParameter = enumParam;

                                    Action cleanupAction = () =>
                                    {
                                        button.Command = null;
                                    };
                                    _controlsEventCleanupActionList.Add(cleanupAction);
                                }
                                else
                                {
                                    Utility.AddInvokeCommandBehavior(button, "Click",
                                                                     enumParam.ChangeValueCommand,
                                                                     string.Empty, null);
                                }
                                control = button;
                                break;
                            default:
                                // The combo box works on the wrapper, not the model: items come
                                // from the model's Items, and the selected item is two-way bound
                                // to the wrapper's Value.
                                var comboBox = new ComboBox { DataContext = param };
                                comboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(BindingDictionary.ParameterAppExtension.ParameterModel + "." + BindingDictionary.ParameterEnum.Items));
                                comboBox.SetBinding(Selector.SelectedItemProperty, new Binding(BindingDictionary.ParameterAppExtension.Value) { Mode = BindingMode.TwoWay });
                                comboBox.SetBinding(IsEnabledProperty, new Binding(BindingDictionary.ParameterAppExtension.ParameterModel + "." + BindingDictionary.Parameter.IsEnabled));
                                control = comboBox;
                                break;
                        }
                    }
                    else if (param.ParameterModel is IParameterDynamicStringList)
                    {
                        // EditableListNoButton gives the edit list control; any other preference
                        // gives the dynamic string list control, which also receives
                        // QueryItemsCommand as its QueryValueListCommand. Both bind value,
                        // enablement and items to the model and route their ValueChanged event to
                        // ChangeValueCommand.
                        IParameterDynamicStringList dynamicStringListParam = param.ParameterModel as IParameterDynamicStringList;
                        switch (dynamicStringListParam.PreferControlType)
                        {
                            case ControlType.EditableListNoButton:
                                var autoUpdateTextBox = new VelranexEditListControl { DataContext = dynamicStringListParam };
                                autoUpdateTextBox.SetBinding(VelranexEditListControl.FeedbackValueProperty, new Binding(BindingDictionary.Parameter.Value));
                                autoUpdateTextBox.SetBinding(IsEnabledProperty, new Binding(BindingDictionary.Parameter.IsEnabled));
                                autoUpdateTextBox.SetBinding(AutoCompleteBox.ItemsSourceProperty, new Binding(BindingDictionary.ParameterDynamicStringList.Items));
                                Utility.AddInvokeCommandBehavior(autoUpdateTextBox, "ValueChanged",
                                   dynamicStringListParam.ChangeValueCommand,
                                   BindingDictionary.Parameter.Value, null);
                               control = autoUpdateTextBox;
                                break;
                            default:
                                var autoUpdateTextBoxAndDropDown = new VelranexDynamicStringListControl
                                {
                                    DataContext = dynamicStringListParam,
                                    QueryValueListCommand = dynamicStringListParam.QueryItemsCommand
                                };
                                autoUpdateTextBoxAndDropDown.SetBinding(VelranexDynamicStringListControl.FeedbackValueProperty, new Binding(BindingDictionary.Parameter.Value));
                                autoUpdateTextBoxAndDropDown.SetBinding(IsEnabledProperty, new Binding(BindingDictionary.Parameter.IsEnabled));
                                autoUpdateTextBoxAndDropDown.SetBinding(VelranexDynamicStringListControl.ItemsSourceProperty, new Binding(BindingDictionary.ParameterDynamicStringList.Items));
                                Utility.AddInvokeCommandBehavior(autoUpdateTextBoxAndDropDown, "ValueChanged",
                                    dynamicStringListParam.ChangeValueCommand,
                                    BindingDictionary.Parameter.Value, null);
                                control = autoUpdateTextBoxAndDropDown;
                                break;
                        }
                    }
                    else if (param.ParameterModel is IParameterString)
                    {
                        // Plain strings bind the model's Value to both FeedbackValue and Value,
                        // the latter one-way, and route the control's ValueChanged event to
                        // ChangeValueCommand.
                        IParameterString paramAsString = param.ParameterModel as IParameterString;
                        var textBoxAndCC = new VelranexEditControl { DataContext = paramAsString };
                        textBoxAndCC.SetBinding(VelranexEditControl.FeedbackValueProperty, new Binding(BindingDictionary.Parameter.Value));
                        textBoxAndCC.SetBinding(VelranexEditControl.ValueProperty,
                            new Binding(BindingDictionary.Parameter.Value) { Mode = BindingMode.OneWay });
                        textBoxAndCC.SetBinding(IsEnabledProperty, new Binding(BindingDictionary.Parameter.IsEnabled));
                      Utility.AddInvokeCommandBehavior(textBoxAndCC, "ValueChanged", paramAsString.ChangeValueCommand, BindingDictionary.Parameter.Value, null);
                        control = textBoxAndCC;
                    }                    
                }

                // Relies on one of the branches above having assigned control; it is made a tab
                // stop so SetFocusOnParameter can focus it.
                control.IsTabStop = true;
                // Create the underlying textbox to hold the Validation error info
                if (textBox != null)
                {
                    // The overlay reaches 2 units past the cell on every side and is added to the
                    // grid before the editor, so the editor draws on top and the overlay's
                    // validation error look frames it. Its text is transparent, and it is visible
                    // only when the converter maps ErrorData to visible.
                    textBox.Margin = new Thickness(-2, -2, -2, -2);
                    textBox.SetBinding(VisibilityProperty, new Binding(BindingDictionary.Parameter.ErrorData) { Mode = BindingMode.OneWay, Converter = new Modules.Infrastructure.VisibilityConverter() });
                    // The validation flags let errors reported through INotifyDataErrorInfo,
                    // IDataErrorInfo or exceptions on ErrorData show on this text box.
                    textBox.SetBinding(TextBox.TextProperty, new Binding(BindingDictionary.Parameter.ErrorData) { Mode = BindingMode.OneWay, ValidatesOnNotifyDataErrors = true, ValidatesOnDataErrors = true, ValidatesOnExceptions = true, NotifyOnValidationError = true });
                    textBox.Foreground = new SolidColorBrush(Colors.Transparent);
                    textBox.IsEnabled = true;
                    textBox.IsHitTestVisible = true;
                    textBox.IsReadOnly = true;
                    grid.Children.Add(textBox);
                }
                grid.Children.Add(control);

                // add the control as the content
                item_element.Content = grid;

                // do the binding for the header
                item_element.SetBinding(ParameterPanelItem.ParameterNameProperty,
                                        new Binding
                                        {
                                            Path = new PropertyPath(
                                                BindingDictionary.ParameterAppExtension.ParameterModel + "." +
                                                BindingDictionary.Parameter.Name)
                                        });
                // do the binding for the description
                item_element.SetBinding(ParameterPanelItem.ParameterDescriptionProperty,
                                        new Binding
                                        {
                                            Path = new PropertyPath(
                                                BindingDictionary.ParameterAppExtension.ParameterModel + "." +
                                                BindingDictionary.Parameter.Description)
                                        });

                // do the binding for visible
                item_element.SetBinding(VisibilityProperty,
                                        new Binding
                                        {
                                            Path = new PropertyPath(
                                                BindingDictionary.ParameterAppExtension.ParameterModel + "." +
                                                BindingDictionary.Parameter.IsVisible),
                                            Converter = new Modules.Infrastructure.VisibilityConverter()
                                        });

                // Path comes from the wrapper, filled by SetPath when
                // CreateApplicationExtensionParameter made it, and flows one way to the item.
                item_element.SetBinding(ParameterPanelItem.PathProperty,
                                        new Binding(BindingDictionary.ParameterAppExtension.Path)
                                        {
                                            Mode = BindingMode.OneWay,
                                        });

                // do the binding for URL
                item_element.SetBinding(ParameterPanelItem.UriProperty,
                                        new Binding
                                        {
                                            Path = new PropertyPath(
                                                BindingDictionary.ParameterAppExtension.ParameterModel + "." +
                                                BindingDictionary.Parameter.Uri)
                                        });

                // binding for the favorite checkbox
                item_element.SetBinding(ParameterPanelItem.FavoriteCheckProperty,
                                        new Binding(BindingDictionary.ParameterAppExtension.IsFavorite)
                                        {
                                            Mode = BindingMode.TwoWay,
                                        });

                // Bound to the panel itself, so toggling IsFavoritesControlEnabled shows or hides
                // the favorite option on every existing item; the favorite check above is two-way
                // with the wrapper's IsFavorite.
                item_element.SetBinding(ParameterPanelItem.FavoriteOptionProperty,
                                        new Binding("IsFavoritesControlEnabled") { Source = this, Converter = new Modules.Infrastructure.VisibilityConverter() }
                    );

                // set alignment
                item_element.HorizontalAlignment = HorizontalAlignment.Left;

                // setting the data context
                item_element.DataContext = param;
            }
            else
            {
                // Anything that is not a wrapper in a ParameterPanelItem, including the null
                // placeholders of pending queries, is collapsed rather than given an editor.
                element.SetValue(VisibilityProperty, Visibility.Collapsed);
            }
        }
        /// <summary>
        /// Reacts only to RangeChanged from a range model; the slider is looked up by the model's
        /// URI, and a URI with no registered slider is ignored.
        /// </summary>
        private void rangeParameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IParameterRange range = sender as IParameterRange;
            if (range == null)
            {
                return;
            }
            if (e.PropertyName == BindingDictionary.ParameterRange.RangeChanged)
            {
                // Need to reset the ccsfeedback slider value
                VelranexFeedbackSlider slider = null;
                _sliderBindingResetOnRangeChangeMap.TryGetValue(range.Uri, out slider);
                if (slider!=null)
                {
                    ResetSliderBinding(slider);
                }
            }
        }
        /// <summary>
        /// Queues two dispatcher actions that run in the order queued: the first moves
        /// FeedbackValue to the other end of the range, to Maximum when it equals Minimum and else
        /// to Minimum, and the second sets all five bindings afresh. Example: range 0..100 with
        /// value 40 goes to 0, then the rebind takes the model's Minimum, Maximum and Value again.
        /// </summary>
        private void ResetSliderBinding(VelranexFeedbackSlider slider)
        {
            Action resetValue = () =>
                {
                    if (slider.FeedbackValue == slider.Minimum)
                    {
                        slider.FeedbackValue = slider.Maximum;
                    }
                    else
                    {
                        slider.FeedbackValue = slider.Minimum;
                    }                    
                };

            Action rebindSpinner = () =>
            {
                slider.SetBinding(VelranexFeedbackSlider.MinimumProperty,
                    new Binding(BindingDictionary.ParameterRange.Minimum));
                slider.SetBinding(VelranexFeedbackSlider.MaximumProperty,
                    new Binding(BindingDictionary.ParameterRange.Maximum));
                slider.SetBinding(VelranexFeedbackSlider.DecimalPlacesProperty,
                    new Binding(BindingDictionary.ParameterRange.Decimal));
                slider.SetBinding(VelranexFeedbackSlider.FeedbackValueProperty,
                    new Binding(BindingDictionary.Parameter.Value));
                slider.SetBinding(IsEnabledProperty,
                    new Binding(BindingDictionary.Parameter.IsEnabled));
            };
            Application.Current.Dispatcher.BeginInvoke(resetValue);
            Application.Current.Dispatcher.BeginInvoke(rebindSpinner);
        }
        /// <summary>
        /// Blocks opening a table while any parameter has errors, leaving ValidateData's dialog to
        /// the user. Otherwise runs OpenTableCommand with the wrapper from the button's Tag when
        /// allowed, and raises OpenTableRequested independently of whether the command ran.
        /// </summary>
        private void OnOpenTableButtonClicked(object sender, RoutedEventArgs e)
        {
            // If there's any error that needs user input, pop up a message and return
            if (!ValidateData())
            {                
                return;
            }

            Button button = sender as Button;
            if (button != null)
            {
                // execute table commands
                if (OpenTableCommand != null
                    && OpenTableCommand.CanExecute(button.Tag))
                {
                    OpenTableCommand.Execute(button.Tag);
                }

                if (OpenTableRequested != null)
                {
                    // The event carries the URI of the wrapped table, taken from the Tag set when
                    // the button was built.
                    OpenTableRequested(this, new ParameterPanelOpenTableEventArgs(((ParameterAppExtension<IParameter>)button.Tag).ParameterModel.Uri));
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised when any elements are added or removed from the set of parameters we're binding to.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void OnParametersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Mirrors edits of the bound Parameters list into the wrappers: Add appends, keeping a
            // null for each null entry so positions stay aligned with the URI slots, and Replace
            // overwrites wrappers from NewStartingIndex on. Remove, Move and Reset change nothing
            // here.
            if (_disposed) return;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                lock (_appExtendedParametersSync)
                {
                    foreach (IParameterObjectDescription param in e.NewItems)
                    {
                        if (param != null)
                        {
                            var appExtendedParam = CreateApplicationExtensionParameter(param.Parameter, param.CustomChangeValueCommand);
                            _appExtendedParameters.Add(appExtendedParam);
                        }
                        else
                        {
                            _appExtendedParameters.Add(null);
                        }
                    }
                }
                break;
                case NotifyCollectionChangedAction.Replace:
                // Example: a query result written to Parameters[2] arrives as Replace with
                // NewStartingIndex 2 and sets wrapper 2, so the collapsed placeholder is swapped
                // for a real editor; a result holding a null parameter leaves the placeholder.
                int index = e.NewStartingIndex;
                lock (_appExtendedParametersSync)
                {
                    foreach (IParameterObjectDescription param in e.NewItems)
                    {
                        if (param.Parameter != null)
                        {
                            var appExtendedParam = CreateApplicationExtensionParameter(param.Parameter, param.CustomChangeValueCommand);
                            _appExtendedParameters[index] = appExtendedParam;
                            index++;
                        }
                    }
                }
                break;
                default:
                break;
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// True while queries started by OnParameterUrisChanged are still outstanding.
        /// </summary>
        public bool IsDiscoveringParameters()
        {
            return _pendingRequests > 0;
        }
       
        /// <summary>
        /// Called when the parameter uris is changed.
        /// </summary>
        protected virtual void OnParameterUrisChanged()
        {
            // Clears everything, gives Parameters a fresh collection, and for each URI adds a null
            // placeholder at the index recorded in _uriMap before sending all requests in one
            // batch. Example: URIs [a, b] give Parameters [null, null] with a mapped to 0 and b to
            // 1; results fill those slots through OnParameterQueryCompleted. Skipped while
            // _lockUpdates is set.
            if (!_lockUpdates)
            {
                _lockUpdates = true;
                IsQuerying = true;
                // Installing the new collection runs OnParametersChanged, which under the lock
                // only hooks this collection, so the placeholders and results below reach
                // OnParametersCollectionChanged.
                SetCurrentValue(ParametersProperty, new ObservableCollection<IParameterObjectDescription>());
                CreateItemsSource();
                _pendingRequests = 0;
                if (ParameterUris != null && ParameterUris.Count > 0)
                {
                    SetPanelVisualState();

                    // Collect requests
                    var requests = new List<RequestContext>();
                    foreach (var parameterUri in this.ParameterUris)
                    {
                        RequestContext context = new RequestContext(new RequestArguments(parameterUri.Uri, RequestType.Parameter),
                            OnParameterQueryCompleted);
                        requests.Add(context);
                        // The index is taken before the placeholder is added, so it is the
                        // placeholder's position. A URI listed twice makes Dictionary.Add throw
                        // here.
                        _uriMap.Add(parameterUri.Uri, this.Parameters.Count);
                        _uriDescriptionMap.Add(parameterUri.Uri, parameterUri);
                        this.Parameters.Add(null);
                    }

                    // Make the requests
                    DeviceManager.Instance.Request(requests);
                    // Set after the batch is sent, from the number of requests made.
                    this._pendingRequests = requests.Count;
                }
                else
                {
                    // With no URIs the querying state ends at once and the panel shows the
                    // no-parameters state.
                    IsQuerying = false;
                    SetPanelVisualState();
                }
                _lockUpdates = false;
            }
        }
        // We need to keep track of how many outstanding GETs we issue so we wait for the last on to complete
        // syncronization of requests
        private int _pendingRequests = 0;
        /// <summary>
        /// Called when a parameter request to a FunctionParameter is completed
        /// and the parameter values requested for the panel parameter model collection are returned 
        /// </summary>
        /// <param name="ra">The request arguments used to call Request() with.</param>
        /// <param name="obj">Parameter created with the input URI (maybe null)</param>
        /// <param name="token">The token.</param>
        private void OnParameterQueryCompleted(RequestArguments ra, object obj, object token)
        {
            // Each completion counts down _pendingRequests, writes a ParameterObjectDescription
            // into the URI's slot even when the parameter is null, and reports a missing parameter
            // through OnParameterQueryErrorCommand. A reply whose URI is in neither map only
            // counts down.
            if (_disposed) return;
            _pendingRequests--;

            int index = -1;
            IParameterUriDescription parameterDescription = null;
            if (_uriMap.TryGetValue(ra.Uri, out index) &&
                _uriDescriptionMap.TryGetValue(ra.Uri, out parameterDescription) && parameterDescription != null)
            {
                var parameter = obj as IParameter;
                if (parameter == null
                    && this.OnParameterQueryErrorCommand != null
                    && this.OnParameterQueryErrorCommand.CanExecute(ra.Uri))
                {
                    this.OnParameterQueryErrorCommand.Execute(ra.Uri);
                }

                // Writing to the slot raises Replace on the Parameters collection, which
                // OnParametersCollectionChanged turns into the item's wrapper.
                this.Parameters[index] = new ParameterObjectDescription(parameter,
                                                                        parameterDescription.CustomChangeValueCommand);
            }

            // The loading state ends with the first completed query; later completions skip this.
            if (IsQuerying)
            {
                IsQuerying = false;
                SetPanelVisualState();
            }
            
            // Check to see if it's time to open a Table once the queries are completed 
            if (_pendingRequests == 0)
            {
                // Runs when the last outstanding query has completed, once all wrappers are in
                // place.
                VerifyIfOpenTable();
            }
        }

        /// <summary>
        /// Method that verifies if we must open a Table.
        /// </summary>
        private void VerifyIfOpenTable()
        {
            // Verify if we need to open a Table
            lock (_appExtendedParametersSync)
            {
                // Counts visible wrappers; when exactly one is visible and the first slot holds a
                // table, marks it SingleParameterTable and runs OpenTableCommand with it if
                // allowed. Example: a visible table followed by a hidden number gives a count of 1
                // and opens the table; both visible give 2 and nothing opens.
                if (_appExtendedParameters == null)
                {
                    return;
                }

                int countParaVisible = 0;
                foreach (var appParam in _appExtendedParameters)
                {
                    if (appParam != null && appParam.ParameterModel.IsVisible)
                    {
                        countParaVisible++;
                    }
                }

                // We only have Table parameter visible
                if (countParaVisible == 1
                    && _appExtendedParameters[0] != null
                    && _appExtendedParameters[0].ParameterModel is IParameterTable)
                {
                    ParameterAppExtension<IParameter> param = _appExtendedParameters[0];

                    if (OpenTableCommand != null
                        && OpenTableCommand.CanExecute(param))
                    {
                        param.SingleParameterTable = true;
                        OpenTableCommand.Execute(param);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the panel's visual state
        /// </summary>
        private void SetPanelVisualState()
        {
            // Checks in order: while querying, loading or, with no URIs, no parameters; otherwise
            // a null or empty Parameters shows no parameters, no visible parameters shows the
            // no-visible text, and anything else shows the parameters.
            if (IsQuerying)
            {
                if (ParameterUris == null || ParameterUris.Count.Equals(0))
                {
                    SetNoParametersVisualState();
                    return;
                }
                Message = QueryMessage;
                VisualStateManager.GoToState(this, TemplateVisualStateQueryParameters, true);                
            }
            else if (Parameters == null || Parameters.Count.Equals(0))
            {
                SetNoParametersVisualState();
            }
            else
            {
                if (_visibleParameters.Count.Equals(0))
                {
                    SetNoVisibleParametersVisualState();
                    return;
                }
                VisualStateManager.GoToState(this, TemplateVisualStateShowParameters, true);
            }
        }

        /// <summary>
        /// Sets the no parameter visual state
        /// </summary>
        private void SetNoParametersVisualState()
        {
            // Both helpers set Message before switching state, so the template shows the matching
            // text on entering NoParameters.
            Message = NoParametersMessage;
            VisualStateManager.GoToState(this, TemplateVisualStateNoParameters, true);
        }

        /// <summary>
        /// Sets the no visible parameter visual state
        /// </summary>
        private void SetNoVisibleParametersVisualState()
        {
            Message = NoVisibleParametersMessage;
            VisualStateManager.GoToState(this, TemplateVisualStateNoParameters, true);
        }

        /// <summary>
        /// Create the item source to the panel.
        /// </summary>
        private void CreateItemsSource()
        {
            // Tears down the previous build in order: detaches weak listeners so old models stop
            // reporting, disposes and drops the old wrappers, clears the slider map, and runs and
            // clears the control undo steps. It then installs an empty wrapper collection as
            // ItemsSource and fresh URI maps; clearing the visible list moves the panel to the
            // NoParameters state until visible parameters are added again.
            if (_eventListeners != null)
            {
                foreach (var listener in _eventListeners)
                {
                    listener.Detach();
                }
                _eventListeners.Clear();            
                _eventListeners = null;
            }
            lock (_appExtendedParametersSync)
            {
                if (this._appExtendedParameters != null)
                {
                    foreach (var param in _appExtendedParameters)
                    {
                        if (param != null)
                        {
                            param.Dispose();
                        }
                    }
                    _appExtendedParameters.Clear();
                    this.ItemsSource = null;
                    _appExtendedParameters = null;
                }
            }

            _sliderBindingResetOnRangeChangeMap.Clear();

            _controlsEventCleanupActionList.ForEach((cleanupAction) => { cleanupAction.Invoke(); });
            _controlsEventCleanupActionList.Clear();
            _eventListeners = new Collection<WeakEventListener<ParameterPanel, object, PropertyChangedEventArgs>>();
            lock (_appExtendedParametersSync)
            {
                // A new ObservableCollection each time, so the items control is told of every
                // wrapper added as the build proceeds or as queries complete.
                _appExtendedParameters = new ObservableCollection<ParameterAppExtension<IParameter>>();
                this.ItemsSource = _appExtendedParameters;
            }
            _visibleParameters.Clear();
            // Fresh maps for the next set of requests, which OnParameterUrisChanged fills.
            _uriMap = new Dictionary<string, int>();
            _uriDescriptionMap = new Dictionary<string, IParameterUriDescription>();
        }
        /// <summary>
        /// Create the ApplicationExecution parameter model to render on the parameter panel and bind
        /// </summary>
        /// <param name="parameter">Parameter model</param>
        /// <param name="customCommand">Custom action to be invoked seperate from change update</param>
        /// <returns>ApplicationExtensionParameter model</returns>
        protected ParameterAppExtension<IParameter> CreateApplicationExtensionParameter(IParameter parameter, ICommand customCommand)
        {
            // Wraps a model with its custom command, fills its path, records it as visible when it
            // is, and hooks its PropertyChanged through a weak listener whose detach step removes
            // that hook. The listener goes into _eventListeners, so this needs CreateItemsSource
            // to have created that collection first.
            var appExtensionParam = new ParameterAppExtension<IParameter>(parameter, customCommand);

            appExtensionParam.SetPath();

            // Keep track of parameters that are visible so we can tell when to show the NoVisibleParameters message.
            if (parameter.IsVisible)
            {
                _visibleParameters.Add(parameter);
            }

            // need to create a weak event bridge from the parameter model to the panel so that the lifetime of the parameters
            // dont keep the panel alive
            var eventBridge = new WeakEventListener<ParameterPanel, object, PropertyChangedEventArgs>(this);
            eventBridge.OnDetachAction = (weakEventListener) =>
            {
                parameter.PropertyChanged -= weakEventListener.OnEvent;
            };
            // Neither lambda refers to this: the panel arrives as an argument from the listener,
            // and the detach step captures only the model.
            eventBridge.OnEventAction = (panel, param, eventArgs) =>
            {
                panel.OnParameterPropertyChanged(param, eventArgs);
            };
            parameter.PropertyChanged += eventBridge.OnEvent;
            _eventListeners.Add(eventBridge);

            return appExtensionParam;
        }

        /// <summary>
        /// Helper to raise the PropertyChanged event
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        protected void NotifyPropertyChanged(string propertyName)
        {
            // Raises PropertyChanged when at least one handler is attached; with none it does
            // nothing.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Called when the dependency property ParameterUris is changed.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnParameterUrisPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Any change of ParameterUris, including the panel's own SetCurrentValue, lands in
            // OnParameterUrisChanged, which ignores its own reentry through _lockUpdates.
            ParameterPanel panel = (ParameterPanel)d;
            if (panel != null)
            {
                panel.OnParameterUrisChanged();
            }
        }

        /// <summary>
        /// Called when the dependency property Parameters is changed.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnParametersPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ParameterPanel panel = (ParameterPanel)d;
            if (panel != null)
            {
                // Passes the old list so its CollectionChanged handler can be removed before the
                // rebuild.
                panel.OnParametersChanged(e.OldValue as IList<IParameterObjectDescription>);
            }
        }
        /// <summary>
        /// Called when the dependency property NoParametersMessage is changed.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnNoParametersMessagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ParameterPanel panel = d as ParameterPanel;
            if (panel != null)
            {
                // Message is not updated here; a new text appears when SetNoParametersVisualState
                // next runs.
                panel.NoParametersMessage = e.NewValue as string;
            }
        }

        /// <summary>
        /// Called when the No visible parameter Message is changed.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnNoVisibleParametersMessagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ParameterPanel panel = d as ParameterPanel;
            if (panel != null)
            {
                // As with the no-parameters text, Message keeps its old text until
                // SetNoVisibleParametersVisualState next runs.
                panel.NoVisibleParametersMessage = e.NewValue as string;
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Set once by Dispose; event handlers check it and return early, and PollNoisyParameters
        /// throws, so late callbacks neither rebuild nor touch cleared state.
        /// </summary>
        protected bool _disposed = false;

        /// <summary>
        /// Publicly callable (via the IDisposable interface) cleanup method.  Releases references to any
        /// outstanding parameters and clears the CollectionChanged handler on the source list.
        /// </summary>
        public void Dispose()
        {
            // Runs once; a second call returns at once. It undoes the outside hooks this panel
            // made, namely the favorites subscription, the weak parameter listeners, the control
            // undo steps and the handlers on the visible list and on Parameters, then disposes the
            // wrappers.
            if (_disposed) return;
            _disposed = true;

            FavoritesService.Instance.OnFavoritesChanged -= OnFavoritesChanged;

            if (_eventListeners != null)
            {
                foreach (var listener in _eventListeners)
                {
                    listener.Detach();
                }
                _eventListeners.Clear();
                _eventListeners = null;
                // The busy dialog is closed only when listeners exist, which is the case after at
                // least one build.
                BusyIndicatorDialog.Close();
            }

            _sliderBindingResetOnRangeChangeMap.Clear();

            _controlsEventCleanupActionList.ForEach((cleanupAction) => { cleanupAction.Invoke(); });
            _controlsEventCleanupActionList.Clear();

            if (this._visibleParameters != null)
            {
                // The handler is removed before clearing, so emptying the list does not change the
                // visual state of a disposed panel.
                _visibleParameters.CollectionChanged -= OnVisibleParametersCollectionChanged;
                _visibleParameters.Clear();
            }

            if (this.Parameters is INotifyCollectionChanged)
            {
                (this.Parameters as INotifyCollectionChanged).CollectionChanged -= OnParametersCollectionChanged;
            }
            lock (_appExtendedParametersSync)
            {
                if (this._appExtendedParameters != null)
                {
                    foreach (var param in _appExtendedParameters)
                    {
                        if (param != null)
                        {
                            param.Dispose();
                        }
                    }
                    _appExtendedParameters.Clear();
                    this.ItemsSource = null;
                    _appExtendedParameters = null;
                }
            }

            // Balances the increment made in the constructor.
            instanceCount--;
        }
        #endregion
    }
}
