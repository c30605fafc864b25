/*
 * Holds one device's identity, state and property map, and raises property-change notifications
 * for bindings. Incoming property sets arrive through Notify. Notify runs Update directly, or
 * queues it on the deployment dispatcher when HasBinding reports true. Update merges the set into
 * PropertyMap and notifies only the fields whose values changed. The Set methods write single
 * identity fields under the same lock and notify the same way. DisplayName is recomputed whenever
 * the object id, name or custom name changes, and every field read or write in the class goes
 * through the shared Access lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Alarms;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Enums;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Parameters;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Devices
{
    public class Device : NotifyPropertyChangedBase, IDevice
    {
        protected string _name;
        protected string _customName;
        /// <summary>
        /// Derived from _objectId, _customName and _name by GetDeviceDisplayName and never set on
        /// its own, so it must be recomputed whenever any of those three changes.
        /// </summary>
        protected string _displayName;
        protected string _uri;
        /// <summary>
        /// Starts at -1, meaning no id assigned yet; 0 marks the frame and other values a slot, as
        /// read by Type and GetDeviceDisplayName.
        /// </summary>
        protected int _objectId;
        protected string _version;
        protected int _productFamily;
        protected int _productId;
        protected DeviceState _state;
        protected string _licenseKey;
        protected string[] _options;
        /// <summary>
        /// Stays null until the first Update, which adopts whatever the incoming
        /// PropertyDictionary's Get returns; later updates merge into that dictionary key by key.
        /// </summary>
        protected IDictionary<string, object> _propertyMap;
        protected DeviceActiveAlarmState _activeAlarmState;
        private TreeNode<ParameterFolder> _parameterFolderTree;
        protected bool _queryCompleted;
        protected bool _queryAlarmTopologyCompleted;
        /// <summary>
        /// Single lock for all state of this instance, exposed through Access so outside code can
        /// hold the same lock across several reads.
        /// </summary>
        protected object _access = new object();

        /// <summary>
        /// These maps have no locks of their own; the methods of this class that touch them, Clear
        /// and UpdateActiveAlarmState, do so while holding _access.
        /// </summary>
        internal Dictionary<string, EnumItems> EnumListMap = new Dictionary<string, EnumItems>();
        internal Dictionary<string, Alarm> AlarmMap = new Dictionary<string, Alarm>();
        internal Dictionary<string, Parameter> ParameterMap = new Dictionary<string, Parameter>();
        internal Dictionary<string, Resource> ResourceMap = new Dictionary<string, Resource>();
        internal Dictionary<string, PresetList> PresetMap = new Dictionary<string, PresetList>();

        /// <summary>
        /// With objectId -1 the display name is just the raw name and Type reports Module until
        /// SetObjectId runs.
        /// </summary>
        internal Device()
        {
            _objectId = -1;
            _state = DeviceState.NotConnected;
            QueryCompleted = false;
        }

        #region IDevice Implementations

        /// <summary>
        /// Each getter below locks Access, so a read waits for any running Set or Update; the lock
        /// is re-entrant, which lets Update read LicenseKey and Options while already holding it.
        /// </summary>
        public object Access { get { return _access; } }
        public string Name { get { lock (Access) { return _name; } } }
        public string CustomName { get { lock (Access) { return _customName; } } }
        public string DisplayName { get { lock (Access) { return _displayName; } } }
        public string Uri { get { lock (Access) { return _uri; } } }
        public int ObjectId { get { lock (Access) { return _objectId; } } }
        public string Version { get { lock (Access) { return _version; } } }
        public int ProductFamily { get { lock (Access) { return _productFamily; } } }
        public int ProductId { get { lock (Access) { return _productId; } } }
        public DeviceState State { get { lock (Access) { return _state; } } }
        public string LicenseKey { get { lock (Access) { return _licenseKey; } } }
        /// <summary>
        /// Returns the stored array reference itself, so callers share the same array this device
        /// holds.
        /// </summary>
        public string[] Options { get { lock (Access) { return _options; } } }
        public IDictionary<string, object> PropertyMap { get { lock (Access) { return _propertyMap; } } }
        public DeviceActiveAlarmState ActiveAlarmState { get { lock (Access) { return _activeAlarmState; } } }

        internal TreeNode<ParameterFolder> ParameterFolderTree
        {
            get { lock (_access) { return _parameterFolderTree; } }
            // Only stores the value; unlike the Set methods it raises no notification.
            set { lock (_access) { if (value != _parameterFolderTree) { _parameterFolderTree = value; } } }
        }

        public bool QueryCompleted
        {
            get { lock (Access) { return _queryCompleted; } }
            set { lock (Access) { if (_queryCompleted != value) { _queryCompleted = value; } } }
        }

        public bool QueryAlarmTopologyCompleted
        {
            get { lock (Access) { return _queryAlarmTopologyCompleted; } }
            set { lock (Access) { if (_queryAlarmTopologyCompleted != value) { _queryAlarmTopologyCompleted = value; } } }
        }

        /// <summary>
        /// Only object id 0 is a frame; every other value, including the initial -1, reports
        /// Module.
        /// </summary>
        public DeviceType Type()
        {
            lock (Access)
            {
                return _objectId == 0 ? DeviceType.Frame : DeviceType.Module;
            }
        }
        #endregion

        /// <summary>
        /// When no dispatcher exists, the action runs at once on the calling thread through
        /// DynamicInvoke, so the fallback is synchronous rather than queued.
        /// </summary>
        internal static void BeginInvoke(Action a)
        {
            if (Deployment.Current != null && Deployment.Current.Dispatcher != null)
                Deployment.Current.Dispatcher.BeginInvoke(a);
            else
                a.DynamicInvoke((object[])null);
        }

        /// <summary>
        /// Same dispatch rule as the Action overload, forwarding args to the delegate either on the
        /// dispatcher or immediately.
        /// </summary>
        internal static void BeginInvoke(Delegate d, params object[] args)
        {
            if (Deployment.Current != null && Deployment.Current.Dispatcher != null)
                Deployment.Current.Dispatcher.BeginInvoke(d, args);
            else
                d.DynamicInvoke(args);
        }

        /// <summary>
        /// Sends a local rename through the same Notify path as server data, so the custom name and
        /// display name change and notify as they would for an incoming update; passing the current
        /// Uri keeps Update's uri check from firing.
        /// </summary>
        public void UpdateCustomName(string customName)
        {
            var properties = new PropertyDictionary();
            properties.Add(BindingDictionary.Device.CustomName, customName);
            Notify(Uri, properties);
        }

        /// <summary>
        /// data is expected to be a PropertyDictionary; when HasBinding reports true, Update runs
        /// later on the dispatcher, so the fields may not have changed yet when Notify returns.
        /// </summary>
        internal void Notify(string uri, object data)
        {
            var dict = data as PropertyDictionary;

            if (HasBinding())
            {
                BeginInvoke(new Action<string, PropertyDictionary>(Update), uri, dict);
            }
            else Update(uri, dict);
        }

        private void Update(string uri, PropertyDictionary properties)
        {
            lock (Access)
            {
                if (PropertyMap == null) _propertyMap = properties.Get();
                else
                {
                    // Removing before adding makes incoming values replace existing ones; the
                    // break is required because continuing to enumerate a Dictionary after Remove
                    // throws.
                    foreach (var prop1 in properties.Get())
                    {
                        foreach (var prop2 in PropertyMap)
                        {
                            if (prop1.Key == prop2.Key)
                            {
                                PropertyMap.Remove(prop2.Key);
                                break;
                            }
                        }
                        PropertyMap.Add(prop1);
                    }
                }

                // The uri comes from the argument, not the property set, and is notified only when
                // it differs.
                if (uri != _uri)
                {
                    _uri = uri;
                    NotifyPropertyChanged(BindingDictionary.Device.Uri);
                }

                DeviceState state;
                // Each known key is applied only when present and different, so sending the same
                // values twice raises no second notification.
                if (properties.TryGetValue(BindingDictionary.Device.State, out state))
                {
                    if (state != _state)
                    {
                        _state = state;
                        NotifyPropertyChanged(BindingDictionary.Device.State);
                    }
                }

                string customName;
                if (properties.TryGetValue(BindingDictionary.Device.CustomName, out customName))
                {
                    if (customName != _customName)
                    {
                        _customName = customName;
                        NotifyPropertyChanged(BindingDictionary.Device.CustomName);
                        _displayName = GetDeviceDisplayName(_objectId, _customName, _name);
                        NotifyPropertyChanged(BindingDictionary.Device.DisplayName);
                    }
                }

                string name;
                if (properties.TryGetValue(BindingDictionary.Device.Name, out name))
                {
                    if (name != _name)
                    {
                        _name = name;
                        NotifyPropertyChanged(BindingDictionary.Device.Name);
                        _displayName = GetDeviceDisplayName(_objectId, _customName, _name);
                        NotifyPropertyChanged(BindingDictionary.Device.DisplayName);
                    }
                }

                string version;
                if (properties.TryGetValue(BindingDictionary.Device.Version, out version))
                {
                    if (version != _version)
                    {
                        _version = version;
                        NotifyPropertyChanged(BindingDictionary.Device.Version);
                    }
                }

                string key;
                if (properties.TryGetValue(BindingDictionary.Device.LicenseKey, out key))
                {
                    if (key != LicenseKey)
                    {
                        _licenseKey = key;
                        NotifyPropertyChanged(BindingDictionary.Device.LicenseKey);
                    }
                }

                string[] options;
                if (properties.TryGetValue(BindingDictionary.Device.Options, out options))
                {
                    // Arrays are compared by reference, so a new array with identical contents
                    // still counts as a change and is notified.
                    if (options != Options)
                    {
                        _options = options;
                        NotifyPropertyChanged(BindingDictionary.Device.Options);
                    }
                }
            }
        }

        /// <summary>
        /// The Set methods write without comparing to the old value and always notify, queuing the
        /// notification on the dispatcher when HasBinding reports true.
        /// </summary>
        internal void SetUri(string uri)
        {
            lock (Access)
            {
                _uri = uri;
                if (HasBinding()) BeginInvoke(new Action<string>(NotifyPropertyChanged), BindingDictionary.Device.Uri);
                else NotifyPropertyChanged(BindingDictionary.Device.Uri);
            }
        }

        internal void SetName(string name)
        {
            lock (Access)
            {
                _name = name;
                // The display name uses the current object id, so SetName and SetObjectId may come
                // in either order: SetName("X") at id -1 gives "X", and a later SetObjectId(2)
                // turns it into "Slot 02 - X".
                _displayName = GetDeviceDisplayName(_objectId, _customName, _name);
                if (HasBinding())
                {
                    BeginInvoke(new Action<string>(NotifyPropertyChanged), BindingDictionary.Device.Name);
                    BeginInvoke(new Action<string>(NotifyPropertyChanged), BindingDictionary.Device.DisplayName);
                }
                else
                {
                    NotifyPropertyChanged(BindingDictionary.Device.Name);
                    NotifyPropertyChanged(BindingDictionary.Device.DisplayName);
                }
            }
        }

        internal void SetVersion(string version)
        {
            lock (Access)
            {
                _version = version;
                if (HasBinding()) BeginInvoke(new Action<string>(NotifyPropertyChanged), BindingDictionary.Device.Version);
                else NotifyPropertyChanged(BindingDictionary.Device.Version);
            }
        }

        internal void SetProductFamily(int productFamily)
        {
            lock (Access)
            {
                _productFamily = productFamily;
                if (HasBinding()) BeginInvoke(new Action<string>(NotifyPropertyChanged), BindingDictionary.Device.ProductFamily);
                else NotifyPropertyChanged(BindingDictionary.Device.ProductFamily);
            }
        }

        internal void SetProductId(int productId)
        {
            lock (Access)
            {
                _productId = productId;
                if (HasBinding()) BeginInvoke(new Action<string>(NotifyPropertyChanged), BindingDictionary.Device.ProductId);
                else NotifyPropertyChanged(BindingDictionary.Device.ProductId);
            }
        }

        internal void SetObjectId(int objectId)
        {
            lock (Access)
            {
                _objectId = objectId;
                _displayName = GetDeviceDisplayName(_objectId, _customName, _name);
                if (HasBinding())
                {
                    BeginInvoke(new Action<string>(NotifyPropertyChanged), BindingDictionary.Device.ObjectId);
                    BeginInvoke(new Action<string>(NotifyPropertyChanged), BindingDictionary.Device.DisplayName);
                }
                else
                {
                    NotifyPropertyChanged(BindingDictionary.Device.ObjectId);
                    NotifyPropertyChanged(BindingDictionary.Device.DisplayName);
                }
            }
        }

        /// <summary>
        /// Clear resets connection-dependent data but keeps identity: name, uri, object id, version
        /// and product ids, and the alarms its alarm topology found. It raises no notifications.
        /// </summary>
        internal void Clear()
        {
            lock (Access)
            {
                _state = DeviceState.NotConnected;
                _licenseKey = null;
                _options = null;
                ParameterFolderTree = null;
                // PropertyMap is emptied rather than set to null, so the next Update merges into
                // the same dictionary instead of adopting a new one.
                if (PropertyMap != null) PropertyMap.Clear();
                ParameterMap.Clear();
                ResourceMap.Clear();
                EnumListMap.Clear();
                PresetMap.Clear();
            }
        }

        /// <summary>
        /// In every formatted branch a null name becomes empty text, but id -1 returns the name
        /// unchanged, which may be null.
        /// </summary>
        private static string GetDeviceDisplayName(int objectId, string customName, string nameFromServer)
        {
            if (objectId == -1) return nameFromServer;

            var str = "";
            // Ids 1 to 9 get a leading zero. Id 3 with custom name Amp and name X gives "Slot 03 -
            // Amp(X)"; id 12 with no custom name gives "Slot 12 - X"; id 0 gives "Frame - X".
            // Negative ids other than -1 fall to the last branch.
            if (objectId == 0) str = string.IsNullOrEmpty(customName) ? string.Format("Frame - {0}", nameFromServer ?? string.Empty) : string.Format("Frame - {0}({1})", customName, nameFromServer ?? string.Empty);
            else if (objectId > 0 && objectId <= 9) str = string.IsNullOrEmpty(customName) ? string.Format("Slot 0{0} - {1}", objectId, nameFromServer ?? string.Empty) : string.Format("Slot 0{0} - {1}({2})", objectId, customName, nameFromServer ?? string.Empty);
            else str = string.IsNullOrEmpty(customName) ? string.Format("Slot {0} - {1}", objectId, nameFromServer ?? string.Empty) : string.Format("Slot {0} - {1}({2})", objectId, customName, nameFromServer ?? string.Empty);

            return str;
        }

        /// <summary>
        /// Recomputes the summary alarm level from AlarmMap, with any active critical alarm
        /// outranking warnings: 1 critical and 3 warnings give Critical, 0 critical and 2 warnings
        /// give Warning, and no counted alarm gives None.
        /// </summary>
        internal void UpdateActiveAlarmState()
        {
            lock (_access)
            {
                var criticals = 0;
                var warnings = 0;
                foreach (var item in AlarmMap)
                {
                    var a = item.Value;
                    // Null entries, inactive alarms and levels other than Critical or Warning
                    // count toward neither total.
                    if (a != null && a.Active)
                    {
                        if (a.ErrorLevel == AlarmLevel.Critical) criticals++;
                        else if (a.ErrorLevel == AlarmLevel.Warning) warnings++;
                    }
                }

                var needNotify = false;

                if (criticals > 0)
                {
                    if (_activeAlarmState != DeviceActiveAlarmState.Critical)
                    {
                        _activeAlarmState = DeviceActiveAlarmState.Critical;
                        needNotify = true;
                    }
                }
                else if (warnings > 0)
                {
                    if (_activeAlarmState != DeviceActiveAlarmState.Warning)
                    {
                        _activeAlarmState = DeviceActiveAlarmState.Warning;
                        needNotify = true;
                    }
                }
                else
                {
                    if (_activeAlarmState != DeviceActiveAlarmState.None)
                    {
                        _activeAlarmState = DeviceActiveAlarmState.None;
                        needNotify = true;
                    }
                }

                // Notifies only when the level actually changed, so repeated calls that leave the
                // summary unchanged raise nothing.
                if (needNotify)
                {
                    if (HasBinding()) BeginInvoke(new Action<string>(NotifyPropertyChanged), BindingDictionary.Device.ActiveAlarmState);
                    else NotifyPropertyChanged(BindingDictionary.Device.ActiveAlarmState);
                }
            }
        }

        /// <summary>
        /// Depth-first search for the folder holding the parameter uri. Only the first matching
        /// child in a sibling list is updated. A recursive descent into a non-matching child does
        /// not end the loop, so later siblings are still searched.
        /// </summary>
        private void UpdateParameterFolderVisibility(TreeNode<ParameterFolder> parameterFolder, string uri, bool visible)
        {
            if (parameterFolder == null) return;

            if (parameterFolder.Value.HasParameterUri(uri))
            {
                // UpdateVisibility returns whether anything changed, and only then is the
                // ParameterTree notification raised.
                if (parameterFolder.Value.UpdateVisibility(uri, visible, parameterFolder))
                    NotifyPropertyChanged(BindingDictionary.Device.ParameterTree);
            }
            else
            {
                foreach (var child in parameterFolder.Children)
                {
                    if (child.Value.HasParameterUri(uri))
                    {
                        if (child.Value.UpdateVisibility(uri, visible, child))
                            NotifyPropertyChanged(BindingDictionary.Device.ParameterTree);
                        break;
                    }
                    else if (child.Children.Count != 0)
                    {
                        UpdateParameterFolderVisibility(child, uri, visible);
                    }
                }
            }
        }

        /// <summary>
        /// Queues the search on the dispatcher, so its tree notifications fire there. The lock
        /// covers only the queuing, and _parameterFolderTree is read when the lambda runs, not when
        /// it is queued.
        /// </summary>
        internal void UpdateParameterTreeVisibility(string uri, bool visible)
        {
            lock (_access)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    UpdateParameterFolderVisibility(_parameterFolderTree,uri, visible);
                });
            }
        }
    }
}
