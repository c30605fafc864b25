using System;
using System.Collections.Generic;
using System.Threading;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure
{
    /// <summary>
    /// Keeps the time for views that poll noisy parameters: every second it adds one second to
    /// each registered delegate (their intervals are in seconds, like PollingTime) and notifies
    /// those that are due. A delegate whose target is gone, or disposed (its callback throws
    /// ObjectDisposedException, as a disposed ParameterPanel does), is dropped.
    /// </summary>
    public class ParameterPollingService
    {
        private static readonly ParameterPollingService _instance = new ParameterPollingService();
        private readonly List<WeakTimeUpDelegate> _delegates = new List<WeakTimeUpDelegate>();
        private readonly Timer _timer;

        public static ParameterPollingService Instance
        {
            get { return _instance; }
        }

        private ParameterPollingService()
        {
            _timer = new Timer(state => OnTimeElapsed(1), null, 1000, 1000);
        }

        public void RegisterForTimeToPollNotifications(WeakTimeUpDelegate timeUpDelegate)
        {
            lock (_delegates)
            {
                _delegates.Add(timeUpDelegate);
            }
        }

        /// <summary>
        /// Asks the frame for the parameter again; its answer arrives as a property update.
        /// </summary>
        public bool Poll(IParameter parameter)
        {
            return DeviceManager.Instance.Poll(parameter.Uri, null);
        }

        private void OnTimeElapsed(int seconds)
        {
            List<WeakTimeUpDelegate> due = new List<WeakTimeUpDelegate>();
            lock (_delegates)
            {
                foreach (WeakTimeUpDelegate d in _delegates)
                {
                    if (d.IsReadyToNotify(seconds))
                    {
                        due.Add(d);
                    }
                }
            }
            foreach (WeakTimeUpDelegate d in due)
            {
                bool alive;
                try
                {
                    alive = d.Notify();
                }
                catch (ObjectDisposedException)
                {
                    alive = false;
                }
                if (!alive)
                {
                    lock (_delegates)
                    {
                        _delegates.Remove(d);
                    }
                }
            }
        }
    }
}
