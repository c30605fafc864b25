/*
 * Keeps one alarm's fields in step with property dictionaries pushed in through Notify, and raises
 * a change notification for each field whose value differs. Notify ignores data that is not a
 * PropertyDictionary. It then either posts Update to the dispatcher, when HasBinding returns true,
 * or runs Update at once. Update writes every field under the Access lock, maps priority to an
 * error level, and asks UpdateActiveAlarmRowColor to recompute the row brush. That method always
 * posts its work to the dispatcher, and SetAlarmRowColor stores the result. Every getter takes the
 * same lock, so a reader never sees a field half-written.
 */
using System;
using System.Linq;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Alarms {
    public class Alarm : DeviceManagement.NotifyPropertyChangedBase, DeviceManagement.IAlarm {
        /// <summary>
        /// Update overwrites this before it takes the lock and before it checks the dictionary for
        /// null.
        /// </summary>
        protected string _uri;
        protected string _name;
        /// <summary>
        /// Stored as the raw int. Only 0 counts as inactive, so the initial -1 makes Active report
        /// true until an update arrives. Disable, Acknowledge and Mute read their -1 defaults the
        /// same way.
        /// </summary>
        protected int _active;
        protected int _id;
        protected DeviceManagement.IDevice _device;
        /// <summary>
        /// The constructor sets this to false and Update never touches it.
        /// </summary>
        protected bool _queryCompleted;
        protected SolidColorBrush _alarmRowColor;


        /// <summary>
        /// Becomes true only when a nonzero priority replaces one that was not -1. It resets to
        /// false when the same nonzero priority arrives again. A priority of 0, or no priority key,
        /// leaves it as it was.
        /// </summary>
        protected bool _priorityOrErrorLevelChanged;
        /// <summary>
        /// Stays Good until the first nonzero priority. Priorities outside 1 to 10 leave it
        /// unchanged.
        /// </summary>
        protected DeviceManagement.AlarmLevel _errorLevel;

        protected int _priority;
        /// <summary>
        /// Holds the received integer divided by 10, so 255 becomes 25.5. The initial value is -1.
        /// </summary>
        protected double _trigger;
        protected double _clear;
        protected int _disable;
        protected int _acknowledge;
        protected int _mute;
        protected int _count;
        protected bool _hidden;

        protected string _data;
        protected string _timeIssued;

        /// <summary>
        /// Public so that outside code can lock the same object as the getters and Update. Monitor
        /// locks are reentrant, so Update can call properties while already holding it.
        /// </summary>
        protected object _access = new object();
        public object Access {get{return _access;}}

        /// <summary>
        /// The -1 values mark a field that no update has set yet. Update relies on the -1 priority
        /// to tell a first assignment apart from a real change.
        /// </summary>
        internal Alarm() {
            _uri = String.Empty;
            _name = String.Empty;
            _active = -1;
            _id = -1;
            _device = null;
            this.QueryCompleted = false;

            _priorityOrErrorLevelChanged = false;
            _errorLevel = DeviceManagement.AlarmLevel.Good;

            _priority = -1;
            _trigger = -1;
            _clear = -1;
            _disable = -1;
            _acknowledge = -1;
            _mute = -1;
            _count = -1;
        }

        #region Properties
        public string Uri {
            get { lock (Access) { return _uri; } }
        }

        public string Name {
            get { lock (Access) { return _name; } }
        }

        public bool Active {
            get { lock (Access) { return _active != 0; } }
        }

        public int Id {
            get { lock (Access) { return _id; } }
        }

        public DeviceManagement.IDevice Device {
            get { lock (Access) { return _device; } }
        }

        public bool QueryCompleted {
            get { lock (Access) { return _queryCompleted; } }
            set {
                lock (Access) {
                    // The field is written silently, with no change notification raised.
                    if (_queryCompleted != value) {
                        _queryCompleted = value;
                    }
                }
            }
        }

        /// <summary>
        /// Typed as object but holds the SolidColorBrush. It is null until SetAlarmRowColor first
        /// runs.
        /// </summary>
        public object AlarmRowColor {
            get { lock (Access) { return _alarmRowColor; } }
        }

        public bool PriorityOrErrorLevelChanged {
            get { lock (Access) { return _priorityOrErrorLevelChanged; } }
        }

        public Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement.AlarmLevel ErrorLevel {
            get { lock (Access) { return _errorLevel; } }
        }

        public int Priority {
            get { lock (Access) { return _priority; } }
        }

        public double Trigger {
            get { lock (Access) { return _trigger; } }
        }

        public double Clear {
            get { lock (Access) { return _clear; } }
        }

        /// <summary>
        /// Exposes the raw stored value, so the initial -1 can be told apart from an explicit 0,
        /// which Disable cannot do.
        /// </summary>
        public int DisableInt {
            get { lock (Access) { return _disable; } }
        }

        public bool Disable {
            get { lock (Access) { return _disable != 0; } }
        }

        public bool Acknowledge {
            get { lock (Access) { return _acknowledge != 0; } }
        }

        public bool Mute {
            get { lock (Access) { return _mute != 0; } }
        }

        public bool Hidden {
            get { lock (Access) { return _hidden; } }
        }
        public int Count {
            get { lock (Access) { return _count; } }
        }

        public string Data {
            get { lock (Access) { return _data; } }
        }

        public string TimeIssued {
            get { lock (Access) { return _timeIssued; } }
        }
        #endregion

        #region Methods
        /// <summary>
        /// When there is no deployment or dispatcher, the action runs synchronously on the caller's
        /// thread. DynamicInvoke then wraps any exception in a TargetInvocationException.
        /// </summary>
        internal static void BeginInvoke(Action a) {
            if ((Deployment.Current != null) 
                && (Deployment.Current.Dispatcher != null)) {

                Deployment.Current.Dispatcher.BeginInvoke(a);
            } else {
                a.DynamicInvoke();
            }
        }

        /// <summary>
        /// Same fallback as the Action overload, with the arguments passed through to the delegate.
        /// </summary>
        internal static void BeginInvoke(Delegate d, params Object[] args) {
            if ((Deployment.Current != null)
                && (Deployment.Current.Dispatcher != null)) {

                Deployment.Current.Dispatcher.BeginInvoke(d, args);
            } else {
                d.DynamicInvoke(args);
            }
        }

        internal void Notify(string uri, object newData) {
            DeviceManagement.PropertyDictionary properties = newData as DeviceManagement.PropertyDictionary;
            if (properties == null) return;

            // With a binding, Update runs later on the dispatcher thread. Otherwise it runs on the
            // caller's thread and raises its notifications there.
            if (HasBinding()) {
                BeginInvoke(new Action<string, DeviceManagement.PropertyDictionary>(Update), uri, properties);
            } else {
                this.Update(uri, properties);
            }
        }

        private void Update(string uri, DeviceManagement.PropertyDictionary properties) {
            if (uri != _uri) {
                _uri = uri;
            }

            // Never true on the Notify path, which has already returned for a null dictionary.
            if (properties == null) return;

            String s;
            int i;
            DeviceManagement.IDevice dev = null;
            lock (Access) {
                if (properties.TryGetValue(DeviceManagement.BindingDictionary.Alarm.Name, out s)) {
                    if (s != _name) {
                        _name = s;
                        NotifyPropertyChanged(DeviceManagement.BindingDictionary.Alarm.Name);
                    }
                }

                // Compares by reference, so a different object describing the same device still
                // replaces the field and raises a notification.
                if (properties.TryGetValue(DeviceManagement.BindingDictionary.Alarm.Device, out dev)) {
                    if (dev != _device) {
                        _device = dev;
                        NotifyPropertyChanged(DeviceManagement.BindingDictionary.Alarm.Device);
                    }
                }

                if (properties.TryGetValue(DeviceManagement.BindingDictionary.Alarm.Active, out i)) {
                    if (i != _active) {
                        _active = i;
                        NotifyPropertyChanged(DeviceManagement.BindingDictionary.Alarm.Active);
                    }
                }

                if (properties.TryGetValue(DeviceManagement.BindingDictionary.Alarm.Id, out i)) {
                    if (i != _id) {
                        _id = i;
                        NotifyPropertyChanged(DeviceManagement.BindingDictionary.Alarm.Id);
                    }
                }

                if (properties.TryGetValue(DeviceManagement.BindingDictionary.Alarm.Priority, out i)) {
                    // A priority of 0 skips only the priority handling and recomputes the row
                    // colour; every field handled after Priority (trigger, clear, count, disable,
                    // acknowledge, mute, data, time issued) is still applied.
                    if (i == 0) {  //if alarm is inactive; priority value is returned as 0
                        UpdateActiveAlarmRowColor();
                    } else if (i != _priority) {
                        if (_priority != -1) _priorityOrErrorLevelChanged = true;

                        _priority = i;
                        NotifyPropertyChanged(DeviceManagement.BindingDictionary.Alarm.Priority);

                        // priority 1-5: Warning {Yellow}
                        // priority 6-10: Critical {Red}
                        if ((_priority >= 1) && (_priority <= 5)) {
                            _errorLevel = DeviceManagement.AlarmLevel.Warning;
                        } else if ((_priority > 5) && (_priority <= 10)) {
                            _errorLevel = DeviceManagement.AlarmLevel.Critical;
                        }

                        // Raised on every priority change, even when the level itself did not
                        // change.
                        NotifyPropertyChanged(DeviceManagement.BindingDictionary.Alarm.ErrorLevel);

                        UpdateActiveAlarmRowColor();
                    } else {
                        _priorityOrErrorLevelChanged = false;
                    } 
                }

                if (properties.TryGetValue(DeviceManagement.BindingDictionary.Alarm.Trigger, out i)) {
                    // The comparison uses the scaled value, so a received 123 is compared against
                    // 12.3.
                    if ((double)i / 10 != _trigger) {
                        _trigger = (double)i / 10;
                        NotifyPropertyChanged(DeviceManagement.BindingDictionary.Alarm.Trigger);
                    }
                }

                if (properties.TryGetValue(DeviceManagement.BindingDictionary.Alarm.Clear, out i)) {
                    if ((double)i / 10 != _clear) {
                        _clear = (double)i / 10;
                        NotifyPropertyChanged(DeviceManagement.BindingDictionary.Alarm.Clear);
                    }
                }

                if (properties.TryGetValue(DeviceManagement.BindingDictionary.Alarm.Count, out i)) {
                    if (i != _count) {
                        _count = i;
                        NotifyPropertyChanged(DeviceManagement.BindingDictionary.Alarm.Count);
                    }
                }

                if (properties.TryGetValue(DeviceManagement.BindingDictionary.Alarm.Disable, out i)) {
                    if (i != _disable) {
                        _disable = i;
                        NotifyPropertyChanged(DeviceManagement.BindingDictionary.Alarm.Disable);
                    }
                }

                if (properties.TryGetValue(DeviceManagement.BindingDictionary.Alarm.Acknowledge, out i)) {
                    // Unlike the other fields, it is stored, notified and recoloured on every
                    // update that carries the key, even when the value is unchanged.
                    _acknowledge = i;
                    NotifyPropertyChanged(DeviceManagement.BindingDictionary.Alarm.Acknowledge);

                    //update highlight color for the alarm
                    UpdateActiveAlarmRowColor();
                }

                if (properties.TryGetValue(DeviceManagement.BindingDictionary.Alarm.Mute, out i)) {
                    if (i != _mute) {
                        _mute = i;
                        NotifyPropertyChanged(DeviceManagement.BindingDictionary.Alarm.Mute);
                    }
                }

                bool hidden;
                // Only an update that carries the key and differs from the current value (false by
                // default) changes the field.
                if (properties.TryGetValue(DeviceManagement.BindingDictionary.Alarm.Hidden, out hidden) && hidden != _hidden) {
                    _hidden = hidden;
                    NotifyPropertyChanged(DeviceManagement.BindingDictionary.Alarm.Hidden);
                }

                if (properties.TryGetValue(DeviceManagement.BindingDictionary.Alarm.Data, out s)) {
                    if (s != _data) {
                        _data = s;
                        NotifyPropertyChanged(DeviceManagement.BindingDictionary.Alarm.Data);
                    }
                }

                if (properties.TryGetValue(DeviceManagement.BindingDictionary.Alarm.TimeIssued, out s)) {
                    if (s != _timeIssued) {
                        _timeIssued = s;
                        NotifyPropertyChanged(DeviceManagement.BindingDictionary.Alarm.TimeIssued);
                    }
                }
            }
        }

        private void UpdateActiveAlarmRowColor() {
            // The work is always posted, even from the dispatcher thread, so the colour is
            // computed later from whatever state exists then. The lock taken here waits for any
            // Update still holding Access.
            Deployment.Current.Dispatcher.BeginInvoke(new Action(delegate() {
                lock (Access) {
                    if (this.Active) {                  //if alarm is active, visually highlight it
                        if (this.Acknowledge) {         //if active and acknowledged = Orange
                            SetAlarmRowColor(new SolidColorBrush(Colors.Orange));
                        } else {                        //if active and NOT acknowledged = Error level (red, yellow)
                            // An active, unacknowledged alarm still at level Good matches no case,
                            // so it keeps its previous brush.
                            switch (this.ErrorLevel) {
                                case DeviceManagement.AlarmLevel.Critical: SetAlarmRowColor(new SolidColorBrush(Colors.Red)); break;
                                case DeviceManagement.AlarmLevel.Warning: SetAlarmRowColor(new SolidColorBrush(Colors.Yellow)); break;
                            }
                        }
                    } else {                            //if alarm is NOT active, show default 
                        SetAlarmRowColor(new SolidColorBrush(Colors.Transparent));
                    }
                }
            }));
        }

        private void SetAlarmRowColor(SolidColorBrush color) {
            lock (Access) {
                // Compares references, and every caller passes a new brush, so each call stores
                // the brush and notifies. Transparent replacing Transparent still raises the
                // notification.
                if (_alarmRowColor != color) {
                    _alarmRowColor = color;
                    NotifyPropertyChanged(DeviceManagement.BindingDictionary.Alarm.AlarmRowColor);
                }
            }
        }
        #endregion
    }
}
