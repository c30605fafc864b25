/*
 * Drives a frame device's configuration container. Assigning Context records the device and builds
 * a general view from it. SelectDetailViewCommand maps a panel enum value to a title and a view
 * stored in ControlPanelDetailiew, then raises IsShowDetailView. CloseDetailViewCommand disposes
 * that view when it can and hides the panel. Context must be set before the Tree panel is chosen,
 * since that panel shows the view built on context change. Advanced controls are shown only when
 * the user read at construction belongs to the installer group, and the nested private classes are
 * plain property holders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    /// <summary>
    /// The frame device containt view model.
    /// </summary>
    public class FrameDeviceConfigurationContianerViewModel : NotifyPropertyChangedBase
    {
        IDeviceContext _context;
        IDevice _frameDevice;
        ICommand _selectDetailViewCommand;
        ICommand _closeDetailViewCommand;
        /// <summary>
        /// The element shown in the detail area; set by the select command and set back to null
        /// only by the close command.
        /// </summary>
        UIElement _controlPanelDetailiew = null;
        bool _isShowDetailView = false;
        string _detailViewTitle;
        /// <summary>
        /// Rebuilt on every context change and reused as the Tree panel's content; it is null until
        /// Context is first set, so choosing Tree earlier opens the panel with a null view.
        /// </summary>
        UserControl _generalView = null;
        /// <summary>
        /// Starts Collapsed, so it stays hidden whenever the constructor cannot read a user
        /// profile.
        /// </summary>
        private Visibility _showAdvancedControls = Visibility.Collapsed;

        /// <summary>
        /// Gets or sets the context.
        /// </summary>
        public IDeviceContext Context
        {
            get
            {
                return _context;
            }

            set
            {
                // No equality check: reassigning the same context still rebuilds the general view.
                _context = value;
                OnContextChanged(_context);
            }
        }

        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        public IDevice FrameDevice
        {
            get
            { return _frameDevice; }
            private set
            {
                // Reference comparison; the notification fires only when a different device object
                // is assigned.
                if (_frameDevice != value)
                {
                    _frameDevice = value;
                    NotifyPropertyChanged("FrameDevice");
                }
            }
        }

        /// <summary>
        /// Gets the select detail view command.
        /// </summary>
        public ICommand SelectDetailViewCommand
        {
            get { return _selectDetailViewCommand; }
        }

        /// <summary>
        /// Gets the close detail view command.
        /// </summary>
        public ICommand CloseDetailViewCommand
        {
            get { return _closeDetailViewCommand; }
        }

        /// <summary>
        /// Visibility of the advanced controls for the current user.
        /// </summary>
        public Visibility ShowAdvancedControls
        {
            get { return _showAdvancedControls; }
            set
            {
                if (_showAdvancedControls != value)
                {
                    _showAdvancedControls = value;
                    NotifyPropertyChanged("ShowAdvancedControls");
                }
            }
        }

        /// <summary>
        /// Gets or sets the control panel detailiew.
        /// </summary>
        public UIElement ControlPanelDetailiew
        {
            get { return _controlPanelDetailiew; }
            set
            {
                if (_controlPanelDetailiew != value)
                {
                    _controlPanelDetailiew = value;
                    NotifyPropertyChanged("ControlPanelDetailiew");
                }
            }
        }

        /// <summary>
        /// Gets or sets the is show detail view.
        /// </summary>
        public bool IsShowDetailView
        {
            get { return _isShowDetailView; }
            set
            {
                // Notifies on every set, even when the value is unchanged; DetailViewTitle behaves
                // the same way.
                _isShowDetailView = value;
                NotifyPropertyChanged("IsShowDetailView");
            }
        }

        /// <summary>
        /// Gets or sets the detail view title.
        /// </summary>
        public string DetailViewTitle
        {
            get { return _detailViewTitle; }
            set
            {
                _detailViewTitle = value;
                NotifyPropertyChanged("DetailViewTitle");
            }
        }

        /// <summary>
        /// Gets the Current User
        /// </summary>
        public ICurrentUser CurrentUser
        {
            // Read through the shared retriever on every access, so it reflects whoever is current
            // at that moment, while the constructor reads it only once.
            get { return CurrentUserRetriever.Instance.CurrentUser; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameDeviceConfigurationContianerViewModel" /> class.
        /// </summary>
        public FrameDeviceConfigurationContianerViewModel()
        {
            // Both commands take object parameters; the select handler does its own cast to the
            // panel enum.
            _selectDetailViewCommand = new DelegateCommand<object>(OnSelectOpenDetailView);
            _closeDetailViewCommand = new DelegateCommand<object>(OnCloseDetailView);

            if (CurrentUser != null && CurrentUser.Profile != null)
            {
                // Evaluated once here, so a later change of user or group does not update the
                // visibility; any group other than Installer leaves it Collapsed.
                ShowAdvancedControls = CurrentUser.Profile.Group == UserGroup.Installer ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Handles the ContextChanged event.
        /// </summary>
        private void OnContextChanged(IDeviceContext context)
        {
            // context must be non-null here, because Device is read without a check.
            FrameDevice = context.Device;

            
            // Each change replaces the previous general view in this field; the old one is not
            // disposed here.
            _generalView = FrameDeviceGeneralViewFactory.Create(context);
        }

        /// <summary>
        /// Called when [select open detail view].
        /// </summary>
        private void OnSelectOpenDetailView(object parameter)
        {
            // A null parameter leaves the current title, view and visibility untouched.
            if (parameter == null)
                return;

            try
            {
                // Unboxing cast: a parameter of an incompatible type throws, and the catch below
                // turns that into a debug message with no state change.
                FrameDeviceConfigurationDetailPanel opDetailView = (FrameDeviceConfigurationDetailPanel)parameter;
                switch (opDetailView)
                {
                    case FrameDeviceConfigurationDetailPanel.Password:

                        // The show flag is raised last, after the title and content are assigned.
                        DetailViewTitle = "Password Manager";
                        // A fresh password manager view is created on every selection; closing
                        // disposes it if it implements IDisposable.
                        ControlPanelDetailiew = PasswordManagerViewFactory.Create();

                        IsShowDetailView = true;
                        break;
                    case FrameDeviceConfigurationDetailPanel.Tree:
                        DetailViewTitle = "Tree";
                        // Reuses the view built at the last context change instead of creating
                        // one.
                        ControlPanelDetailiew = _generalView;

                        IsShowDetailView = true;
                    break;
                default:
                    // Any other enum value hides the panel but leaves the title and
                    // ControlPanelDetailiew as they were.
                    IsShowDetailView = false;
                    break;
                }
            }
            catch
            {
                // Catches every exception from the block, including ones thrown while building a
                // view, and only logs it.
                Debug.WriteLine("Invalid parameter");
            }
        }

        /// <summary>
        /// Called when [close detail view].
        /// </summary>
        private void OnCloseDetailView(object parameter)
        {
            // The shown view is disposed only when it implements IDisposable; other views are just
            // released when the reference is cleared.
            if (ControlPanelDetailiew is IDisposable)
            {
                (ControlPanelDetailiew as IDisposable).Dispose();
            }
            ControlPanelDetailiew = null;
            IsShowDetailView = false;
        }

        #region Private classes

        /// <summary>
        /// Plain data holder: a row index plus cells keyed by int, with no validation.
        /// </summary>
        private class SpecifcGuiTableRow : ISpecifcGuiTableRow
        {
            private int _index;
            private Dictionary<int, IParameterDescription> _cells;

            #region SpecificGuiTableRow Members

            /// <summary>
            /// Get or set the row index.
            /// </summary>
            public int Index
            {
                get { return _index; }
                set { _index = value; }
            }

            /// <summary>
            /// Get or set the cells.
            /// </summary>
            public Dictionary<int, IParameterDescription> Cells
            {
                get { return _cells; }
                set { _cells = value; }
            }
            #endregion
        }

        /// <summary>
        /// Settable bag of group metadata; Paths holds parameter descriptions and Command is stored
        /// exactly as given.
        /// </summary>
        private class ParameterGroup : IParameterGroup
        {
            private string _title;
            private string _notes;
            private IList<IParameterDescription> _paths;
            private bool _isParameterIdList;

            public string Title
            {
                get
                {
                    return _title;
                }
                set
                {
                    _title = value;
                }
            }

            public string Notes
            {
                get
                {
                    return _notes;
                }
                set
                {
                    _notes = value;
                }
            }

            public string ChangeConfirmationTxt
            {
                get;
                set;
            }

            public IList<IParameterDescription> Paths
            {
                get
                {
                    return _paths;
                }
                set
                {
                    _paths = value;
                }
            }

            public bool IsParameterIdList
            {
                get
                {
                    return _isParameterIdList;
                }
                set
                {
                    _isParameterIdList = value;
                }
            }

            public ICommand Command
            {
                get;
                set;
            }


        }

        /// <summary>
        /// The field _functionGroupList backs ParameterGroupList and _customViewName backs
        /// CustomViewType; nothing else is computed.
        /// </summary>
        private class FunctionGroup : IFunctionGroup
        {
            private string _name;
            private string _description;
            private IList<IParameterGroup> _functionGroupList;
            private CustomSpecificGuiType _customViewName;
            private object _customViewContext;

            public string Name
            {
                get
                {
                    return _name;
                }
                set
                {
                    _name = value;
                }
            }

            public string Description
            {
                get
                {
                    return _description;
                }
                set
                {
                    _description = value;
                }
            }

            public IList<IParameterGroup> ParameterGroupList
            {
                get
                {
                    return _functionGroupList;
                }
                set
                {
                    _functionGroupList = value;
                }
            }

            public CustomSpecificGuiType CustomViewType
            {
                get
                {
                    return _customViewName;
                }
                set
                {
                    _customViewName = value;
                }
            }


            public object CustomViewContext
            {
                get
                {
                    return _customViewContext;
                }
                set
                {
                    _customViewContext = value;

                }
            }
        }

        /// <summary>
        /// Holds function groups, a device and a parameter-control flag for a specific GUI view,
        /// with storage only.
        /// </summary>
        private class FrameDeviceSpecificGuiViewContext : ISpecificGuiViewContext
        {
            private IList<IFunctionGroup> _customFunctionGroupList;
            private IDevice _device;
            private bool _isParameterControlEnabled;

            public IList<IFunctionGroup> FunctionGroupList
            {
                get
                {
                    return _customFunctionGroupList;
                }
                set
                {
                    _customFunctionGroupList = value;
                }
            }

            public Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement.IDevice Device
            {
                get
                {
                    return _device;
                }
                set
                {
                    _device = value;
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
                    _isParameterControlEnabled = value;
                }
            }
        }
        #endregion
    }
}
