/*
 * Drives the device container view by following a monitored context's selected device and swapping
 * the hosted content between a frame view and a module view. Setting Context reads the current
 * device and subscribes through a weak listener to later selection changes; each change picks a
 * content view by device type and moves State. Shell messages, registered for in the constructor,
 * set one-shot flags or a pre-selected folder URI that the next frame or module display uses. The
 * first frame display requests two parameters and joins them into the device's custom name, which
 * is rewritten whenever the module name parameter's value changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    public class DeviceContainerViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Content hosted by the container: either the cached frame view or a newly built module
        /// view, with change notification so the bound host swaps it.
        /// </summary>
        public UserControl DeviceContainerContentView
        {
            get
            {
                return _deviceContainerContentView;
            }
            set
            {
                _deviceContainerContentView = value;
                NotifyPropertyChanged("DeviceContainerContentView");
            }
        }

        private UserControl _deviceContainerContentView;
        
        /// <summary>
        /// Assigning replaces the tracked device and subscribes to the context's selection changes;
        /// a null context throws in OnContextChanged when it reads Device.
        /// </summary>
        public IMonitoredSelectedDeviceContext Context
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

        public IDevice SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }

            set
            {
                // Only a different reference raises notification, so setting the same device again
                // raises nothing.
                if (_selectedDevice != value)
                {
                    _selectedDevice = value;
                    NotifyPropertyChanged("SelectedDevice");
                }
            }
        }

        /// <summary>
        /// Folder URI from a ConfigurationParameters shell message, used by module displays until a
        /// selection change or context change clears it.
        /// </summary>
        private string PreSelectedFolderUri { get; set; }

        public DeviceContainerViewStates State
        {
            get
            {
                return _state;
            }
            set
            {
                if(_state != value)
                {
                    var old = _state;
                    _state = value;
                    // OnStateChanged runs before notification and may reassign State; for example,
                    // setting None re-enters the setter with Information, which notifies, and then
                    // this outer call notifies again, so listeners see Information twice and never
                    // None.
                    OnStateChanged(old);
                    NotifyPropertyChanged("State");
                }
            }
        }
        
        public DeviceContainerViewModel()
        {
			DeviceCustomNameService caption = DeviceCustomNameService.Instance;
            State = DeviceContainerViewStates.Information;
            ShellMessengerRetriever shell = new ShellMessengerRetriever();
            // Shell messages are received for as long as the messenger keeps this registration;
            // ShellMsgReceiver handles them.
            shell.Messenger.Register<Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces.IShellMessage>(ShellMsgReceiver);
        }

        /// <summary>
        /// None is not kept as a state; it is turned into Information at once.
        /// </summary>
        private void OnStateChanged(DeviceContainerViewStates oldState)
        {
            switch(State)
            {
                case DeviceContainerViewStates.None:
                    State = DeviceContainerViewStates.Information;
                    break;
                default:
                    break;
            }
        }

        private void OnContextChanged(IMonitoredSelectedDeviceContext context)
        {
            // A pending folder preselection belongs to the previous context, so it is discarded.
            PreSelectedFolderUri = null;
            // Only records the context's current device; no content view is chosen until a
            // SelectedDeviceChanged event arrives.
            this.SelectedDevice = context.Device;

            // The listener holds this view model weakly and forwards events to
            // OnSelectedDeviceChanged; detaching it removes its handler from this context's event.
            _selectedDeviceChangedWeakListener = new WeakEventListener<DeviceContainerViewModel, object, SelectedDeviceChangedEventArgs>(this) { OnDetachAction = (weakEventListener) => { context.SelectedDeviceChanged -= _selectedDeviceChangedWeakListener.OnEvent; }, OnEventAction = (instance, source, eventArgs) => instance.OnSelectedDeviceChanged(source, eventArgs) };
            context.SelectedDeviceChanged += _selectedDeviceChangedWeakListener.OnEvent;
        }

        private void QueryPXUCIPCustomNameParameters()
        {
            // Each parameter URI is the host frame URI plus this fixed suffix plus a parameter id
            // from the fields below.
            var frameUriBase = HostFrameInfo.Instance.FrameUri + ":1.0.0.0.";
            var requests = new List<RequestContext>();
            RequestContext request = new RequestContext(new RequestArguments(frameUriBase + _pxucipCustomNameFrameDescriptionId, RequestType.Parameter), OnQueryPXUCIPCustomNameParametersCallback, this);
            requests.Add(request);

            request = new RequestContext(new RequestArguments(frameUriBase + _pxucipCustomNameModuleNameId, RequestType.Parameter), OnQueryPXUCIPCustomNameParametersCallback, this);
            requests.Add(request);

            // Both requests are sent together and share one callback, which tells them apart by
            // the id in the returned URI.
            DeviceManager.Instance.Request(requests);
        }

        private void OnQueryPXUCIPCustomNameParametersCallback(RequestArguments ra, object obj, object token)
        {
            // The description is copied once as a string, while the module name object is kept so
            // its later value changes can be observed.
            if (ra.Uri.Contains(_pxucipCustomNameFrameDescriptionId))
            {
                if (obj is IParameterString)
                {
                    _pxucipCustomNameFrameDescription = (obj as IParameterString).Value as string;
                }
            }
            else if (ra.Uri.Contains(_pxucipCustomNameModuleNameId))
            {
                // Detaches from any earlier module name parameter before replacing it, so the old
                // object no longer triggers renames.
                if (_pxucipCustomNameModuleName != null)
                {
                    _pxucipCustomNameModuleName.PropertyChanged -= OnPXUCIPCustomNameModuleNamePropertyChanged;
                }

                _pxucipCustomNameModuleName = obj as IParameterString;
                if (_pxucipCustomNameModuleName != null)
                {
                    _pxucipCustomNameModuleName.PropertyChanged += OnPXUCIPCustomNameModuleNamePropertyChanged;
                }
            }

            // Runs after each response, so the name is first written with whichever part has
            // arrived and rewritten when the other follows.
            UpdatePXUCIPCustomName();
        }

        private void OnPXUCIPCustomNameModuleNamePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to the parameter's value property trigger a rename; other property
            // notifications are ignored.
            if(e.PropertyName == BindingDictionary.Parameter.Value)
            {
                UpdatePXUCIPCustomName();
            }
        }

        private void UpdatePXUCIPCustomName()
        {
            // Joins description and module name with one space; for example, description "Rack"
            // with no module parameter yields "Rack ", and a null description gives a leading
            // space before the name.
            var s = string.Format("{0} {1}", _pxucipCustomNameFrameDescription, _pxucipCustomNameModuleName == null ? "" : _pxucipCustomNameModuleName.Value as string);
            // Writes onto whichever device is selected when the response or change arrives.
            this.SelectedDevice.UpdateCustomName(s);
        }

        /// <summary>
        /// Called through the weak listener; frames and modules get a content view, other types
        /// only move State to Start and keep the previous content, and a null selection returns to
        /// Information.
        /// </summary>
        public void OnSelectedDeviceChanged(object sender, SelectedDeviceChangedEventArgs e)
        {
            this.SelectedDevice = e.SelectedDevice;
            if (this.SelectedDevice != null)
            {
                switch (this.SelectedDevice.Type())
                {
                    case DeviceType.Frame:
                        DisplayFrameContainerView();
                        State = DeviceContainerViewStates.Start;
                        break;
                    case DeviceType.Module:
                        DisplayModuleContainerView();
                        State = DeviceContainerViewStates.Start;
                        break;
                    default:
                        State = DeviceContainerViewStates.Start;
                        break;
                }
            }
            else
            {
                State = DeviceContainerViewStates.Information;
            }

            // Cleared after the display has used any preselection, so it applies to one selection
            // only.
            PreSelectedFolderUri = null;
        }

        private void DisplayFrameContainerView()
        {
            // The frame view is built once and reused on every later frame selection, so the
            // faults flag and the custom name query only act on this first build.
            if(_frameDeviceContainerView == null)
            {
                // Tab id "2" is passed when a faults request is pending, otherwise "1"; the flag
                // is reset so it applies once.
                IFrameDeviceContext deviceContext = new FrameSelectedDeviceContext(this.SelectedDevice, _gotoFrameFaultsTabOnInit ? "2" : "1");
                _gotoFrameFaultsTabOnInit = false;
                QueryPXUCIPCustomNameParameters();
                _frameDeviceContainerView = FrameDeviceContainerViewFactory.Create(deviceContext);
            }

            this.DeviceContainerContentView = _frameDeviceContainerView;
        }

        private void DisplayModuleContainerView()
        {
            IModuleDeviceContext deviceContext;
            // The context is chosen in this order: pending faults request, pending folder
            // preselection, stored view state from the service, then defaults.
            var viewState = DeviceViewStateService.Instance.GetModuleDeviceViewState();

            if (_gotoModuleFaultsTabOnInit)
            {
                deviceContext = new ModuleSelectedDeviceContext(this.SelectedDevice, "2", "All");
                _gotoModuleFaultsTabOnInit = false;
            }
            else if(!String.IsNullOrEmpty(PreSelectedFolderUri))
            {
                // The preselection is not cleared here, so another module display before the next
                // selection change uses it again.
                deviceContext = new ModuleSelectedDeviceContext(SelectedDevice, "1", "All", PreSelectedFolderUri);
            }
            else if(viewState != null)
            {
                deviceContext = new ModuleSelectedDeviceContext(SelectedDevice, viewState.SelectedTabId, viewState.SelectedViewType);
            }
            else
            {
                deviceContext = new ModuleSelectedDeviceContext(this.SelectedDevice);
            }


            // Unlike the frame view, the module view is rebuilt on every display, and the old one
            // is disposed when it implements IDisposable.
            IDisposable disp = _moduleDeviceContainerView as IDisposable;
            if (disp != null)
            {
                disp.Dispose();
            }
            _moduleDeviceContainerView = null;
            
            // The disposed view is taken out of the content before its replacement is created.
            DeviceContainerContentView = null;
            _moduleDeviceContainerView = ModuleDeviceContainerViewFactory.Create(deviceContext);
            
            DeviceContainerContentView = _moduleDeviceContainerView;
        }

        private void ShellMsgReceiver(Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces.IShellMessage msg)
        {
            // Messages without string data are ignored; the string is matched against device URIs.
            if (msg == null) return;
            string id = msg.Data as String;
            if (id == null) return;

            // A faults request only sets a flag, so the tab opens when the matching view is next
            // built.
            if (msg.Command == FlexInfo.GoToCommand.ConfigurationFaults)
            {
                // Open the card's faults tab by default, based on which
                // card is indicating faults in shelf inventory
                if(id.Contains(HostFrameInfo.Instance.FrameUri + ":1.0.0"))
                    _gotoFrameFaultsTabOnInit = true;
                else
                    _gotoModuleFaultsTabOnInit = true;
            }

            else if (msg.Command == FlexInfo.GoToCommand.ConfigurationParameters)
            {
                // Parameter navigation to the frame itself is ignored; only other URIs are stored.
                if (id.Contains(HostFrameInfo.Instance.FrameUri + ":1.0.0")) return;
                PreSelectedFolderUri = id;
                // If the target belongs to the device already shown, the module view is rebuilt at
                // once; otherwise the URI waits for the next selection.
                if (SelectedDevice != null && id.Contains(SelectedDevice.Uri))
                {
                    DisplayModuleContainerView();
                }
            }
        }

        /// <summary>
        /// Context given to the frame view factory: the device and the tab id to open first.
        /// </summary>
        private class FrameSelectedDeviceContext : IFrameDeviceContext
        {
            public IDevice Device { get; private set; }

            public string TabId { get; private set; }

            public FrameSelectedDeviceContext(IDevice device, string id)
            {
                Device = device;
                TabId = id;
            }
        }
        
        /// <summary>
        /// Context given to the module view factory; the one-argument constructor leaves tab, view
        /// type and folder null, while the other sets the folder to an empty string when none is
        /// given.
        /// </summary>
        private class ModuleSelectedDeviceContext : IModuleDeviceContext
        {
            public IDevice Device { get; private set; }

            public string SelectedTabId { get; private set; }

            public string SelectedViewType { get; private set; }

            public string SelectedParameterFolderUri { get; private set; }

            public ModuleSelectedDeviceContext(IDevice device)
            {
                this.Device = device;
            }

            public ModuleSelectedDeviceContext(IDevice device, string tabId, string viewType, string folderUri = "")
            {
                Device = device;
                SelectedTabId = tabId;
                SelectedViewType = viewType;
                SelectedParameterFolderUri = folderUri;
            }
        }
        
        private IMonitoredSelectedDeviceContext _context;
        private IDevice _selectedDevice;
        private DeviceContainerViewStates _state;
        private WeakEventListener<DeviceContainerViewModel, object, SelectedDeviceChangedEventArgs> _selectedDeviceChangedWeakListener;
        /// <summary>
        /// The frame view is kept for the view model's lifetime; the module view is replaced on
        /// each display.
        /// </summary>
        private UserControl _frameDeviceContainerView;
        private UserControl _moduleDeviceContainerView;

        private IParameterString _pxucipCustomNameModuleName;
        /// <summary>
        /// Empty until the description response arrives.
        /// </summary>
        private string _pxucipCustomNameFrameDescription = "";
        /// <summary>
        /// Appended to the frame URI base when requesting, and matched by substring in the shared
        /// callback.
        /// </summary>
        private string _pxucipCustomNameFrameDescriptionId = "1287";
        private string _pxucipCustomNameModuleNameId = "14";
        /// <summary>
        /// One-shot flags set by faults shell messages and reset when the matching view context is
        /// built.
        /// </summary>
        private bool _gotoFrameFaultsTabOnInit;
        private bool _gotoModuleFaultsTabOnInit;
    }
}
