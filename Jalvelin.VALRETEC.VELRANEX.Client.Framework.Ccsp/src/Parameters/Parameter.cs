/*
 * Holds the shared state of one device parameter (uri, name, visibility, enabled and read-only
 * flags, preferred control type, value and display value) behind a single lock, and raises change
 * notifications when incoming data alters that state. Data arrives through Notify, which either
 * runs Update at once or queues it on the UI dispatcher. Update writes only the fields whose
 * dictionary entries are present and differ. User edits come back through ChangeValueCommand,
 * which calls the virtual OnChangeValueCommand that derived parameter types override.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Parameters
{
    public abstract class Parameter : NotifyPropertyChangedBase, IParameter
    {
        /// <summary>
        /// Lock shared by every getter, by Update and by the derived types. Monitor locks are
        /// reentrant, so a derived Update can call base.Update and helpers that take this lock
        /// again on the same thread.
        /// </summary>
        protected object _access = new object();
        protected string _uri;
        protected string _name;
        protected bool _isVisible;
        protected bool _isEnabled;
        protected bool _isReadOnly;
        protected ControlType _preferControlType;
        protected object _value;
        protected object _displayValue;
        protected DelegateCommand<object> _changeValueCommand;

        #region Constructors

        internal Parameter()
        {
            _uri = String.Empty;
            _name = String.Empty;

            _isEnabled = false;
            _isVisible = false;
            _isReadOnly = false;
            _preferControlType = ControlType.ListBox;
            _value = null;
            _displayValue = null;

            // The command is bound to the virtual handler, so a derived type's override receives
            // the argument the UI passes.
            _changeValueCommand = new DelegateCommand<object>(this.OnChangeValueCommand);
        }
        #endregion
        #region Public Properties
        public object Access
        {
            get { return _access; }
        }
        
        public string Uri
        {
            get { lock (Access) { return _uri; } }
        }

        public string Name
        {
            get { lock (Access) { return _name; } }
        }

        public bool IsVisible
        {
            get { lock (Access) { return _isVisible; } }
        }

        public bool IsEnabled
        {
            get { lock (Access) { return _isEnabled; } }
        }

        public bool IsReadOnly
        {
            get { lock (Access) { return _isReadOnly; } }
        }

        public ControlType PreferControlType
        {
            get { lock (Access) { return _preferControlType;  } }
        }

        public object Value
        {
            get { lock (Access) { return _value; } }
        }

        public object DisplayValue
        {
            get { lock (Access) { return _displayValue; } }
        }
        
        public ICommand ChangeValueCommand
        {
            get { return _changeValueCommand; }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Does nothing here; derived types override it to send the requested value to the device.
        /// </summary>
        internal virtual void OnChangeValueCommand(object parameter)
        { }
        #endregion
        #region Internal / Protected

        /// <summary>
        /// Gives the base notifier internal access, so code elsewhere in the assembly can raise
        /// change events on an instance, such as the lambda in ParameterEnum that works on its
        /// argument.
        /// </summary>
        internal void NotifyPropertyChanged(string propertyName)
        {
            base.NotifyPropertyChanged(propertyName);
        }

        /// <summary>
        /// Each optional entry is applied only when the dictionary holds it and it differs from the
        /// stored field. Absent keys keep their old values, unchanged ones raise no event, and
        /// bForceUpdate is not read here.
        /// </summary>
        internal virtual void Update(string uri, PropertyDictionary properties, bool bForceUpdate = false)
        {
            lock (Access)
            {
                // The uri comes from the argument, not from the dictionary, so any differing uri
                // replaces the stored one, including an empty or null one.
                if (uri != _uri)
                {
                    _uri = uri;

                    NotifyPropertyChanged(BindingDictionary.Parameter.Uri);
                }

                string name;
                if (properties.TryGetValue(BindingDictionary.Parameter.Name, out name) && name != _name)
                {
                    _name = name;

                    NotifyPropertyChanged(BindingDictionary.Parameter.Name);
                }

                bool isVisible;
                if (properties.TryGetValue(BindingDictionary.Parameter.IsVisible, out isVisible) && isVisible != _isVisible)
                {
                    _isVisible = isVisible;

                    NotifyPropertyChanged(BindingDictionary.Parameter.IsVisible);
                }

                bool isEnabled;
                if (properties.TryGetValue(BindingDictionary.Parameter.IsEnabled, out isEnabled) && isEnabled != _isEnabled)
                {
                    _isEnabled = isEnabled;

                    NotifyPropertyChanged(BindingDictionary.Parameter.IsEnabled);
                }

                bool isReadOnly;
                if (properties.TryGetValue(BindingDictionary.Parameter.IsReadOnly, out isReadOnly) && isReadOnly != _isReadOnly)
                {
                    _isReadOnly = isReadOnly;

                    NotifyPropertyChanged(BindingDictionary.Parameter.IsReadOnly);
                }

                ControlType preferControlType;
                if (properties.TryGetValue(BindingDictionary.Parameter.PreferControlType, out preferControlType) && preferControlType != _preferControlType)
                {
                    _preferControlType = preferControlType;

                    NotifyPropertyChanged(BindingDictionary.Parameter.PreferControlType);
                }
            }
        }

        /// <summary>
        /// Queues the action on the current deployment's dispatcher when one exists; otherwise the
        /// action runs synchronously on the calling thread before this method returns.
        /// </summary>
        internal static void BeginInvoke(Action a)
        {
            if (Deployment.Current != null && Deployment.Current.Dispatcher != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(a);
            }
            else
            {
                a.DynamicInvoke(null);
            }
        }

        /// <summary>
        /// Makes the same choice for a delegate with arguments, which are passed through unchanged
        /// either way.
        /// </summary>
        internal static void BeginInvoke(Delegate d, params object[] args)
        {
            if (Deployment.Current != null && Deployment.Current.Dispatcher != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(d, args);
            }
            else
            {
                d.DynamicInvoke(args);
            }
        }
        
        /// <summary>
        /// Ignores anything that is not a PropertyDictionary, null included. When HasBinding
        /// reports true, Update is queued on the dispatcher and runs later on that thread;
        /// otherwise it runs at once on the caller's thread.
        /// </summary>
        internal virtual void Notify(string uri, object newData, bool bForceUpdate = false)
        {
            if (newData as PropertyDictionary == null)
            {
                return;
            }
            
            if (HasBinding())
            {
                BeginInvoke(new Action<string, PropertyDictionary, bool>(this.Update), uri, newData as PropertyDictionary, bForceUpdate);
            }
            else
            {
                Update(uri, newData as PropertyDictionary, bForceUpdate);
            }
        }
        #endregion
    }
}
