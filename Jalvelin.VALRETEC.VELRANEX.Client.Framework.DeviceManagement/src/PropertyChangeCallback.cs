using System;
using System.ComponentModel;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// An intermediate object to monitor PropertyChanged event and invoke
    /// client callback method afterwards.
    /// </summary>
    /// <typeparam name="TSender">type of disclosed object</typeparam>
    /// <typeparam name="TTarget">type of registered object</typeparam> 
    public class PropertyChangeCallback<TSender, TTarget> : IDisposable
        where TSender : class
        where TTarget : class
    {
        private TSender _sender;
        private string _propertyName;
        /// <summary>
        /// The target is held weakly, so watching does not keep it alive.
        /// </summary>
        private WeakReference _target;
        private Action<TSender, TTarget> _callback;

        private bool _disposed = false;
        /// <summary>
        /// When true, the first matching change runs the callback once and then unsubscribes.
        /// </summary>
        private bool _monitorOnce = true;

        /// <summary>
        /// Prepate callback object.
        /// </summary>
        /// <param name="sender">object to be monitored.</param>
        /// <param name="propertyName">name of monitored property.</param>
        /// <param name="target">
        /// object to which sender's properyt value is to be set.
        /// </param>
        /// <param name="callback">callback method.</param>
        /// <param name="monitorOnce"> flag to indicate properyt has been changed.</param>
        public PropertyChangeCallback(
            TSender sender,
            string propertyName,
            WeakReference target,
            Action<TSender, TTarget> callback,
            bool monitorOnce = true)
        {
            INotifyPropertyChanged notify = sender as INotifyPropertyChanged;
            if (notify == null)
            {
                throw new ArgumentOutOfRangeException("Parameter \"sender\" doesn't implements INotifyPropertyChanged interface.");
            }
            if (callback == null)
            {
                throw new ArgumentNullException("Parameter \"callback\" action cannot be NULL.");
            }
            // Checked at construction only. The target can still be collected later. A null target
            // reference throws NullReferenceException here.
            if (!(target.Target is TTarget))
            {
                throw new ArgumentOutOfRangeException("Mismatch, parameter \"target\" is not of same type TTarget");
            }
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException("Parameter \"propertyName\" cannot be empty");
            }

            _sender = sender;
            _propertyName = propertyName;
            _target = target;
            _callback = callback;
            _monitorOnce = monitorOnce;

            // Subscribing creates a strong reference from sender to this object until Dispose
            // runs.
            notify.PropertyChanged += OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_disposed)
                return;

            if (e.PropertyName != _propertyName)
                return;

            TTarget target = _target.Target as TTarget;
            if (target != null)
            {
                _callback(_sender, target);
            }

            // Unsubscribes once the target has been collected, even when monitorOnce is false.
            if (target == null || _monitorOnce)
            {
                 Dispose();
            }
        }

        /// <summary>
        /// Dispose this callback.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            // The flag is set before unsubscribing, so a late event arriving in OnPropertyChanged
            // returns early.
            _disposed = true;

            (_sender as INotifyPropertyChanged).PropertyChanged -= OnPropertyChanged;
            _sender = null;
            _target = null;
            _callback = null;
        }
   }
}
