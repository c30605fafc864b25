/*
 * Keeps the in-memory model of devices: a map from device uri to Device, where each Device holds
 * its own parameter, alarm, preset, enum-list and resource maps, plus a single system tree
 * monitor. The generic Add, Remove, Update and Retrieve entry points pick a private per-type
 * method by comparing typeof(TItem). Every child-item lookup first calls FindDevice, which
 * resolves a uri to the device whose uri is its nearest dot-cut prefix. The device map is guarded
 * by the model lock exposed as Access, and each device's maps by that device's own Access lock; no
 * method here holds both at once. Resources are keyed by the part of the uri after the device uri,
 * while every other child item is keyed by its full uri.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Devices;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Parameters;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.AppModel
{
    using Alarms;
    using Enums;
    using DeviceManagement;
    using SystemTree;

    /// <summary>
    /// represent application model which contains all device status etc.
    /// </summary>
    internal class Model
    {
        /// <summary>
        /// lock the object
        /// </summary>
        private object _access = new object();

        /// <summary>
        /// container of devices
        /// </summary>
        private Dictionary<string /*device Uri*/, Device> _deviceMap = new Dictionary<string, Device>();

        /// <summary>
        /// root of component tree
        /// </summary>
        private Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement.SystemTreeMonitor _systemTreeMonitor = new Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement.SystemTreeMonitor();

        /// <summary>
        /// .ctor
        /// </summary>
        internal Model()
        {
        }

        /// <summary>
        /// for multi-thread process lock
        /// </summary>
        internal object Access
        {
            get
            {
                // Returns the same object that FindDevice, AddDevice, RemoveDevice, UpdateResource
                // and DumpData lock on. A caller that locks it is therefore serialized with every
                // read and change of the device map.
                return this._access;
            }
        }

        /// <summary>
        /// Add object
        /// </summary>
        /// <typeparam name="TItem">type of object to add</typeparam>
        /// <param name="uri">uri</param>
        /// <param name="item">item to add</param>
        internal bool Add<TItem>(string uri, TItem item)
        {
            // The repeat check goes through Find. For a Device, Find uses FindDevice's prefix
            // walk, so a new device whose uri lies dot-wise under an existing device uri is
            // refused with false, not only an exact repeat.
            object owner = null;
            if (this.Find<TItem>(uri, out owner) != null)
            {
                // Exist already
                return false;
            }

            // Types are compared exactly. A TItem that Find does not list has already thrown
            // NotSupportedException inside Find. SystemTreeMonitor is always found by Find, so Add
            // returns false for it before reaching this chain.
            Type type = typeof(TItem);
            if (type == typeof(Device))
            {
                return AddDevice(uri, item as Device);
            }
            else if (type == typeof(Parameter))
            {
                return AddParameter(uri, item as Parameter);
            }
            else if (type == typeof(Alarm))
            {
                return AddAlarm(uri, item as Alarm);
            }
            else if (type == typeof(PresetList))
            {
                return AddPresetList(uri, item as PresetList);
            }
            else if (type == typeof(EnumItems))
            {
                return AddEnumItems(uri, item as EnumItems);
            }
            else if (type == typeof(Resource))
            {
                return AddResource(uri, item as Resource);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Remove object
        /// </summary>
        /// <typeparam name="TItem">she type of object to remove</typeparam>
        /// <param name="uri">uri</param>
        internal bool Remove<TItem>(string uri)
        {
            // A miss returns false here. Once the item is found, the per-type remove methods
            // return true even if their map no longer holds the key by the time they lock it.
            object owner = null;
            if (this.Find<TItem>(uri, out owner) == null)
            {
                // not found
                return false;
            }

            Type type = typeof(TItem);
            if (type == typeof(Device))
            {
                return RemoveDevice(uri);
            }
            else if (type == typeof(Parameter))
            {
                return RemoveParameter(uri);
            }
            else if (type == typeof(Alarm))
            {
                return RemoveAlarm(uri);
            }
            else if (type == typeof(PresetList))
            {
                return RemovePresetList(uri);
            }
            else if (type == typeof(EnumItems))
            {
                return RemoveEnumItems(uri);
            }
            else if (type == typeof(Resource))
            {
                return RemoveResource(uri);
            }
            else
            {
                // Remove<SystemTreeMonitor> reaches this branch, because Find always returns the
                // monitor and so passes the check above.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Update data
        /// </summary>
        /// <typeparam name="TItem">type of data</typeparam>
        /// <param name="uri">uri</param>
        /// <param name="newData">the new value</param>
        internal bool Update<TItem>(string uri, object newData)
        {
            object owner = null;
            Type type = typeof(TItem);

            // not data uri, it's a resource uri
            if (type == typeof(Resource))
            {
                // Resource updates bypass Find and the found check. UpdateResource writes to every
                // device whose resource map holds the key, and true is returned even when no
                // device matched.
                this.UpdateResource(uri, newData);
                return true;
            }

            // For Device, targetItem can be the device that owns a longer uri rather than one
            // keyed by the uri itself. Device.Notify still receives the full uri, not the device's
            // own.
            TItem targetItem = this.Find<TItem>(uri, out owner);
            if (targetItem == null)
            {
                // not found
                return false;
            }

            // find target item
            if (type == typeof(SystemTreeMonitor))
            {
                this._systemTreeMonitor.Notify(uri, newData);
                return true;
            }
            else if (type == typeof(Device))
            {
                (targetItem as Device).Notify(uri, newData);
                return true;
            }
            else if (type == typeof(Parameter))
            {
                (targetItem as Parameter).Notify(uri, newData, false /*value: not silent*/);
                return true;
            }
            else if (type == typeof(Alarm))
            {
                (targetItem as Alarm).Notify(uri, newData);
                return true;
            }
            else
            {
                // PresetList and EnumItems are supported by Find. An existing one therefore
                // reaches this branch and throws, while a missing one has already returned false
                // above.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Retrieve object
        /// </summary>
        /// <typeparam name="TItem">type of object</typeparam>
        /// <param name="uri">uri</param>
        internal TItem Retrieve<TItem>(string uri)
        {
            object owner = null;
            // Returns default(TItem), which is null for these reference types, when nothing
            // matches.
            return this.Find<TItem>(uri, out owner);
        }

        /// <summary>
        /// Retrieve object
        /// </summary>
        /// <typeparam name="TItem">type of object</typeparam>
        /// <param name="uri">uri</param>
        /// <param name="owner">owner</param>
        internal TItem Retrieve<TItem>(string uri, out object owner)
        {
            // owner is the Device resolved for the uri, and it is set even when the child item
            // itself is missing. It stays null for Device and SystemTreeMonitor lookups.
            return this.Find<TItem>(uri, out owner);
        }

        /// <summary>
        /// find
        /// </summary>
        /// <typeparam name="TItem">type of data</typeparam>
        /// <param name="uri">uri</param>
        /// <param name="owner">owner</param>
        private TItem Find<TItem>(string uri, out object owner)
        {
            // owner is cleared first because the SystemTreeMonitor and Device branches never
            // assign it.
            owner = null;

            Type type = typeof(TItem);
            if (type == typeof(SystemTreeMonitor))
            {
                // The cast goes through object because C# cannot convert a concrete type straight
                // to an unconstrained type parameter.
                return (TItem)(object)this.FindSystem();
            }
            else if (type == typeof(Device))
            {
                return (TItem)(object)this.FindDevice(uri);
            }
            else if (type == typeof(Parameter))
            {
                return (TItem)(object)this.FindParameter(uri, out owner);
            }
            else if (type == typeof(Alarm))
            {
                return (TItem)(object)this.FindAlarm(uri, out owner);
            }
            else if (type == typeof(PresetList))
            {
                return (TItem)(object)this.FindPresetList(uri, out owner);
            }
            else if (type == typeof(EnumItems))
            {
                return (TItem)(object)FindEnumItems(uri, out owner);
            }
            else if (type == typeof(Resource))
            {
                return (TItem)(object)FindResource(uri, out owner);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// find system.
        /// </summary>
        private SystemTreeMonitor FindSystem()
        {
            // The uri is ignored. There is one monitor per model, created together with the field.
            return this._systemTreeMonitor;
        }

        /// <summary>
        /// find device
        /// <example>
        /// sample:
        ///     ccsp:0001.0001.ccsp104(EC):1.3.4
        /// steps:
        ///     1. remove .3.4 then remove .1.3.4, but stop before "ccsp:0001.0001.ccsp104(EC):"
        /// 
        ///</example>
        /// </summary>
        /// <param name="uri">uri sample: ccsp:0001.0001.ccsp104(EC):1.3.4</param>
        private Device FindDevice(string uri)
        {
            Device target = null;
            // Null or empty input returns null without taking the model lock.
            if (string.IsNullOrEmpty(uri))
            {
                return target;
            }

            // The lock covers both the exact and the prefix lookups, so the map cannot change
            // between steps of the walk.
            lock (this._access)
            {
                //// fast hit - available only for device uri 
                this._deviceMap.TryGetValue(uri, out target);
                // An exact key match covers uris that name a device directly. Anything longer
                // falls through to the prefix walk below.
                if (target != null)
                {
                    return target;
                }

                // slow hit
                string urichain = uri;
                var strArr = urichain.Split(':');
                // A uri with no ':' has no scheme prefix to stop at, so it returns null after the
                // exact lookup fails.
                if (strArr.Count() < 2)
                {
                    return target;
                }
                // The walk stops once the remaining text is no longer than the part up to and
                // including the first ':'. For a uri starting "ccsp:", stopStr is "ccsp:", which
                // is 5 characters.
                string stopStr = strArr[0] + ":";
                while (urichain.Length > stopStr.Length)
                {
                    // try to find in deviceMap
                    // find last "."
                    var index = urichain.LastIndexOf('.');
                    // With no '.' left, the miss is logged and the loop ends with target null. In
                    // the trace below this happens at "ccsp:0001".
                    if (index < 0)
                    {
                        // CanWrite is tested first, so the message is formatted only when the
                        // General category is enabled.
                        if (Log.CanWrite(LogDictionary.Category.General))
                        {
                            Log.Write(LogDictionary.Category.General, string.Format("FindDevice()-> Error: uri = {0} uri in loop = {1} ", uri, urichain));
                        }
                        break;
                    }
                    // Each pass cuts at the last '.'. For ccsp:0001.0001.ccsp104(EC):1.3.4 the
                    // keys tried are ...(EC):1.3, then ...(EC):1, then ccsp:0001.0001, then
                    // ccsp:0001. Cuts happen only at '.', never at ':'.
                    urichain = urichain.Substring(0, index);
                    // TryGetValue sets target to null on a miss, so the null test below is
                    // accurate on every pass.
                    this._deviceMap.TryGetValue(urichain, out target);
                    if (target != null)
                    {
                        return target;
                    }
                }


            }
            // Reached after the walk found nothing, or after the log break, with target null.
            return target;
        }

        /// <summary>
        /// find item in device
        /// </summary>
        /// <param name="uri">item uri</param>
        /// <param name="owner">out device</param>
        private Parameter FindParameter(string uri, out object owner)
        {
            Parameter target = null;
            owner = null;
            if (string.IsNullOrEmpty(uri))
            {
                return target;
            }
            // The owning device comes from the prefix walk. The parameter is then looked up by its
            // full uri in that device's map.
            Device dev = FindDevice(uri);

            // owner is set to the device even when no parameter matches, so Retrieve callers get
            // the device for a miss too.
            owner = dev;
            if (dev != null)
            {
                // The device's own lock guards its maps. FindDevice has already released the model
                // lock before this point.
                lock (dev.Access)
                {
                    // The Count test only skips the lookup on an empty map; target stays null
                    // either way.
                    if (dev.ParameterMap.Count > 0)
                    {
                        dev.ParameterMap.TryGetValue(uri, out target);
                    }
                }
            }
            return target;
        }

        /// <summary>
        /// find alarm
        /// </summary>
        /// <param name="uri">alarm uri</param>
        /// <param name="owner">device</param>
        private Alarm FindAlarm(string uri, out object owner)
        {
            Alarm target = null;
            owner = null;
            if (string.IsNullOrEmpty(uri))
            {
                return target;
            }
            // Same pattern as FindParameter: the device is resolved by prefix, then the alarm is
            // looked up by full uri in AlarmMap.
            Device dev = FindDevice(uri);
            owner = dev;
            if (dev != null)
            {
                lock (dev.Access)
                {
                    if (dev.AlarmMap.Count > 0)
                    {
                        // Presets, enum lists, parameters and alarms all share this full-uri
                        // keying.
                        dev.AlarmMap.TryGetValue(uri, out target);
                    }
                }
            }
            return target;
        }

        /// <summary>
        /// find preset list
        /// </summary>
        /// <param name="uri">uri of preset list</param>
        /// <param name="owner">owner</param>
        private PresetList FindPresetList(string uri, out object owner)
        {
            PresetList target = null;
            owner = null;
            if (string.IsNullOrEmpty(uri))
            {
                return target;
            }
            // The preset list is keyed by full uri within the device resolved from that uri.
            Device dev = FindDevice(uri);
            owner = dev;
            if (dev != null)
            {
                lock (dev.Access)
                {
                    if (dev.PresetMap.Count > 0)
                    {
                        dev.PresetMap.TryGetValue(uri, out target);
                    }
                }
            }

            return target;
        }

        /// <summary>
        /// find enum item list
        /// </summary>
        /// <param name="uri">uri of enum item list</param>
        /// <param name="owner">owner</param>
        private EnumItems FindEnumItems(string uri, out object owner)
        {
            EnumItems target = null;
            owner = null;
            if (string.IsNullOrEmpty(uri))
            {
                return target;
            }
            // The enum item list is keyed by full uri within the device resolved from that uri.
            Device dev = FindDevice(uri);
            owner = dev;
            if (dev != null)
            {
                lock (dev.Access)
                {
                    if (dev.EnumListMap.Count > 0)
                    {
                        dev.EnumListMap.TryGetValue(uri, out target);
                    }
                }
            }

            return target;
        }

        /// <summary>
        /// find resource
        /// </summary>
        /// <param name="uri">resource uri</param>
        /// <param name="owner">device</param>
        private Resource FindResource(string uri, out object owner)
        {
            Resource target = null;
            owner = null;
            if (string.IsNullOrEmpty(uri))
            {
                return target;
            }
            Device dev = this.FindDevice(uri);
            string key;
            owner = dev;
            if (dev != null)
            {
                lock (dev.Access)
                {
                    // The key drops dev.Uri.Length + 1 characters, meaning the device uri and the
                    // one character after it. Example: device ccsp:0001.0001.ccsp104(EC):1 with
                    // uri ...(EC):1.3.4 gives key "3.4". If uri equals the device uri exactly, the
                    // start index lies past the end and Substring throws
                    // ArgumentOutOfRangeException.
                    key = uri.Substring(dev.Uri.Length + 1);
                    if (dev.ResourceMap.Count > 0)
                    {
                        dev.ResourceMap.TryGetValue(key, out target);
                    }
                }
            }
            return target;
        }

        /// <summary>
        /// add device
        /// </summary>
        /// <param name="uri">device uri</param>
        /// <param name="device">device</param>
        private bool AddDevice(string uri, Device device)
        {
            // A null device or empty uri is refused with false instead of being stored.
            if (string.IsNullOrEmpty(uri) || device == null)
            {
                return false;
            }

            lock (this._access)
            {
                // Dictionary.Add throws ArgumentException on a key already present. The Find check
                // in Add is what keeps repeats away from this call.
                this._deviceMap.Add(uri, device);
            }

            return true;
        }

        /// <summary>
        /// add parameter
        /// </summary>
        /// <param name="uri">parameter uri</param>
        /// <param name="parameter">parameter</param>
        private bool AddParameter(string uri, Parameter parameter)
        {
            if (string.IsNullOrEmpty(uri) || parameter == null)
            {
                return false;
            }

            // A parameter can be added only under a device already in the model; otherwise the
            // result is false.
            Device dev = FindDevice(uri);
            if (dev == null)
            {
                return false;
            }

            lock (dev.Access)
            {
                // There is no recheck under the lock here. A repeated uri makes Dictionary.Add
                // throw ArgumentException.
                dev.ParameterMap.Add(uri, parameter);
            }

            return true;
        }

        /// <summary>
        /// add alarm
        /// </summary>
        /// <param name="uri">alarm uri</param>
        /// <param name="alarm">alarm</param>
        private bool AddAlarm(string uri, Alarm alarm)
        {
            if (string.IsNullOrEmpty(uri) || alarm == null)
            {
                return false;
            }

            // The alarm needs an owning device found by prefix, just as a parameter does.
            Device dev = FindDevice(uri);
            if (dev == null)
            {
                return false;
            }

            lock (dev.Access)
            {
                // Like AddParameter, a repeated key makes Dictionary.Add throw rather than return
                // false.
                dev.AlarmMap.Add(uri, alarm);
            }

            return true;
        }

        /// <summary>
        /// add preset list
        /// </summary>
        /// <param name="uri">uri of preset list</param>
        /// <param name="presets">preset list</param>
        private bool AddPresetList(string uri, PresetList presets)
        {
            if (string.IsNullOrEmpty(uri) || presets == null)
            {
                return false;
            }

            Device dev = FindDevice(uri);
            if (dev == null)
            {
                return false;
            }

            PresetList targetPresets = null;
            lock (dev.Access)
            {
                targetPresets = null;
                // Rechecks under the device lock. A list stored since the Find in Add then yields
                // false instead of an ArgumentException from Dictionary.Add.
                dev.PresetMap.TryGetValue(uri, out targetPresets);
                if (targetPresets != null)
                {
                    return false;
                }
                dev.PresetMap.Add(uri, presets);
            }

            return true;
        }

        /// <summary>
        /// add enum item list
        /// </summary>
        /// <param name="uri">uri of enum item list</param>
        /// <param name="newEnumItems">enum item list</param>
        private bool AddEnumItems(string uri, EnumItems newEnumItems)
        {
            if (string.IsNullOrEmpty(uri) || newEnumItems == null)
            {
                return false;
            }

            Device dev = FindDevice(uri);
            if (dev == null)
            {
                return false;
            }

            EnumItems targetEnumList = null;
            lock (dev.Access)
            {
                targetEnumList = null;
                // Same recheck-under-lock as AddPresetList, so a duplicate returns false.
                dev.EnumListMap.TryGetValue(uri, out targetEnumList);
                if (targetEnumList != null)
                {
                    return false;
                }
                dev.EnumListMap.Add(uri, newEnumItems);
            }

            return true;
        }

        /// <summary>
        /// add resource
        /// </summary>
        /// <param name="uri">resource uri</param>
        /// <param name="newResource">resource</param>
        private bool AddResource(string uri, Resource newResource)
        {
            // Only the uri is tested here; newResource is stored as given.
            if (string.IsNullOrEmpty(uri))
            {
                return false;
            }

            Device dev = this.FindDevice(uri);
            if (dev == null)
            {
                return false;
            }

            Resource targetResource = null;
            string key;
            lock (dev.Access)
            {
                targetResource = null;
                // The key is the uri relative to the device, computed as in FindResource, so Find,
                // Add and Remove agree on it.
                key = uri.Substring(dev.Uri.Length + 1);
                dev.ResourceMap.TryGetValue(key, out targetResource);
                if (targetResource != null)
                {
                    return false;
                }
                dev.ResourceMap.Add(key, newResource);
            }

            return true;
        }

        /// <summary>
        /// remove device
        /// </summary>
        /// <param name="uri">uri of device to remove</param>
        private bool RemoveDevice(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return false;
            }

            lock (this._access)
            {
                // Dictionary.Remove on a missing key just returns false, and that result is
                // ignored. The device's child items stop being reachable through the model because
                // they live in the Device's own maps.
                this._deviceMap.Remove(uri);
            }

            // Returns true for any non-empty uri, whether or not a device was removed.
            return true;

        }

        /// <summary>
        /// remove parameter
        /// </summary>
        /// <param name="uri">uri of parameter</param>
        private bool RemoveParameter(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return false;
            }

            Device dev = FindDevice(uri);
            if (dev == null)
            {
                return false;
            }

            lock (dev.Access)
            {
                // Removal happens only when the key is present; either way the method reports
                // success once the device is found.
                if (dev.ParameterMap.ContainsKey(uri))
                {
                    dev.ParameterMap.Remove(uri);
                }
            }

            return true;
        }

        /// <summary>
        /// remove alarm
        /// </summary>
        /// <param name="uri">uri of alarm</param>
        private bool RemoveAlarm(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return false;
            }

            Device dev = FindDevice(uri);
            if (dev == null)
            {
                return false;
            }

            lock (dev.Access)
            {
                // Alarms are removed by full uri under the owning device's lock.
                if (dev.AlarmMap.ContainsKey(uri))
                {
                    dev.AlarmMap.Remove(uri);
                }
            }

            return true;
        }

        /// <summary>
        /// remove a preset list
        /// </summary>
        /// <param name="uri">uri of preset list</param>
        private bool RemovePresetList(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return false;
            }

            Device dev = FindDevice(uri);
            if (dev == null)
            {
                return false;
            }

            lock (dev.Access)
            {
                // A missing preset list is not an error here; true is still returned.
                if (dev.PresetMap.ContainsKey(uri))
                {
                    dev.PresetMap.Remove(uri);
                }
            }

            return true;
        }

        /// <summary>
        /// remove a enum item list
        /// </summary>
        /// <param name="uri">uri of enum item list</param>
        private bool RemoveEnumItems(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return false;
            }

            Device dev = FindDevice(uri);
            if (dev == null)
            {
                return false;
            }

            lock (dev.Access)
            {
                // Mirrors RemovePresetList for enum item lists.
                if (dev.EnumListMap.ContainsKey(uri))
                {
                    dev.EnumListMap.Remove(uri);
                }
            }

            return true;
        }

        /// <summary>
        /// remove resource
        /// </summary>
        /// <param name="uri">uri of resource</param>
        private bool RemoveResource(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return false;
            }

            Device dev = this.FindDevice(uri);
            if (dev == null)
            {
                return false;
            }

            Resource targetResource = null;
            string key;
            lock (dev.Access)
            {
                targetResource = null;
                // The same relative key as AddResource is used; the same exception occurs when the
                // uri equals the device uri.
                key = uri.Substring(dev.Uri.Length + 1);
                if (dev.ResourceMap.TryGetValue(key, out targetResource))
                {
                    dev.ResourceMap.Remove(key);
                }
            }

            return true;
        }

        /// <summary>
        /// update resource data
        /// </summary>
        /// <param name="uri">uri of resource</param>
        /// <param name="newData">new data</param>
        private bool UpdateResource(string uri, object newData)
        {
            // Scans every device instead of calling FindDevice, so each device whose resource map
            // holds the key receives the data. The model lock is held for the whole scan.
            lock (this._access)
            {
                foreach (var pair in this._deviceMap)
                {
                    var dev = pair.Value;
                    if (dev != null)
                    {
                        // Add stored the key relative to its device, so the uri is made relative to
                        // each device it lies under before the lookup.
                        string key = uri.StartsWith(dev.Uri + ".") ? uri.Substring(dev.Uri.Length + 1) : uri;
                        // Example: for device ccsp:1 and uri ccsp:1.7, the key is "7". A uri not
                        // under the device is looked up whole.
                        if (dev.ResourceMap.ContainsKey(key))
                        {
                            // The new data replaces Data on the existing Resource object; no map
                            // entry is added or removed.
                            dev.ResourceMap[key].Data = newData;
                        }
                    }
                }
            }

            // Always true, even when no device held the key.
            return true;
        }

        /// <summary>
        /// output all into
        /// </summary>
        /// <param name="sb"></param>
        internal void DumpData(StringBuilder sb)
        {
            // The model lock is held throughout, so the device map cannot change while it is being
            // enumerated.
            lock (this._access)
            {
                // Writes one header line with the device count, then one line per device, each
                // followed by one line per resource.
                sb.AppendFormat("\n\tDevice map: {0}", this._deviceMap.Count);
                foreach (KeyValuePair<string, Device> keyVal in this._deviceMap)
                {
                    var dev = keyVal.Value;
                    // A null map entry is reported by its key, since there is no Device to read.
                    if (dev == null)
                        sb.AppendFormat("\n\t\t Key: {0}, Map-item: null", keyVal.Key);
                    else
                    {
                        sb.AppendFormat("\n\t\t Uri: {0}, Name({1}), State({2}), QueryCompleted({3})", dev.Uri, dev.Name, dev.State, dev.QueryCompleted);
                        foreach (KeyValuePair<string, Resource> rKeyVal in dev.ResourceMap)
                        {
                            var resource = rKeyVal.Value;
                            // A null resource and a resource with null Data both print NULL.
                            if (resource != null && resource.Data != null)
                                sb.AppendFormat("\n\t\t Resource Uri: ({0})\tData: {1}", rKeyVal.Key, resource.Data.ToString());
                            else
                                sb.AppendFormat("\n\t\t Resource Uri: ({0})\tData: NULL", rKeyVal.Key);
                        }
                    }
                }
            }
        }
    }
}
