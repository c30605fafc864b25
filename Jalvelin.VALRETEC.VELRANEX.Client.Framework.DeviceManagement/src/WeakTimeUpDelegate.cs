using System;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// Non-instance delegate called when the time is up.
    /// </summary>
    /// <param name="target">The target object.</param>
    public delegate void TimeUpDelegateMethod(object target);

    /// <summary>
    /// A time increment based weak delegate class.
    /// Container of a weak delegate designed for time sensitive operation.
    /// The time must passed in through function parameter.
    /// </summary>
    /// <example>
    /// Sample function implementation
    /// <code language="c#">
    /// myWeakTimeUpDelegate.IsReadyToNotify(timeIncrement);
    /// //Delegate is called within Notify.
    /// myWeakTimeUpDelegate.Notify();
    /// </code>
    /// </example>
    public class WeakTimeUpDelegate
    {
        // store an weak reference to the Target of a delegate
        private WeakReference _weakTarget;

        // this is the delegate 
        private TimeUpDelegateMethod _callback;
        // the time interval to call back. (in miliseconds)
        private int _notifyInterval;
        // the time ellapsed since last call back. (in miliseconds)
        private int _ellapsedTime;

        /// <summary>
        /// The target from weak reference.
        /// </summary>
        public object Target
        {
            // Returns null once the target has been garbage collected, so callers must check the
            // result before using it.
            get { return _weakTarget.Target; }
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="target">The target of the destination object.</param>
        /// <param name="notifyInterval">The time interval of the notification in milliseconds.</param>
        /// <param name="callback">The non-instance delegate across class.</param>
        public WeakTimeUpDelegate(object target, int notifyInterval, TimeUpDelegateMethod callback)
        {
            // The null checks run before anything is stored, so a failed construction leaves no
            // half-built instance.
            if (target == null)
            {
                throw new ArgumentNullException("Parameter \"target\" null object reference.");
            }
            if (callback == null)
            {
                throw new ArgumentNullException("Parameter \"callback\" null object reference.");
            }
            // A delegate bound to an instance holds a strong reference to it through _callback,
            // which would keep that object alive and defeat the weak reference. Only static
            // delegates (Target null) are accepted, and the live target is passed in as the
            // argument instead. A lambda that captures variables also has a non-null Target and is
            // rejected here.
            if (callback.Target != null)
            {
                throw new ArgumentException("Parameter \"callback\" must be static or non-instance delegate.");
            }
            // A zero or negative interval is rejected because IsReadyToNotify would then report
            // ready on every call.
            if (notifyInterval <= 0)
            {
                throw new ArgumentException("Parameter \"notifyInterval\" must be a positive number.");
            }

            // The target is held weakly so this object never keeps it alive. A strong reference
            // exists only inside Notify, for the length of the callback.
            _weakTarget = new WeakReference(target);
            _callback = callback;
            _notifyInterval = notifyInterval;
        }


        /// <summary>
        /// Determines whether this instance [is ready to notify] the specified time increment.
        /// </summary>
        /// <param name="timeIncrement">The time increment in milliseconds.</param>
        /// <returns>
        ///   <c>true</c> if this instance [is ready to notify] the specified time increment; otherwise, <c>false</c>.
        /// </returns>
        public bool IsReadyToNotify(int timeIncrement)
        {
            // Elapsed time builds up across calls and only Notify resets it. Example: with an
            // interval of 1000 and increments of 300, the totals are 300, 600, 900 and 1200, so
            // the fourth call returns true.
            _ellapsedTime += timeIncrement;
            // The check is "reached or passed", not an exact match. Any overshoot (200 in the
            // example above) is not carried into the next period, because Notify sets the total
            // back to 0.
            if (_notifyInterval - _ellapsedTime <= 0)
            {
                return true;
            }
            // This method never resets the count, so it keeps returning true on later calls until
            // Notify succeeds.
            return false;
        }

        /// <summary>
        /// Notifies the delegate that the timer is up.
        /// </summary>
        /// <returns>Failed if the target is not valid any more, otherwise, succeeded as expected.</returns>
        public bool Notify()
        {
            // return false if target is dead.
            object target = _weakTarget.Target;
            // The target is copied to a local first so that a collection between the check and the
            // call cannot hand null to the callback. Returning false tells the caller the target
            // is gone, and the elapsed time is left as it was.
            if (target == null)
            {
                return false;
            }

            // The callback runs before the reset. If it throws, _ellapsedTime keeps its value and
            // the next IsReadyToNotify returns true again.
            _callback(target);
            // The reset happens only after a successful callback, which starts the next full
            // interval from zero.
            _ellapsedTime = 0;

            return true;
        }
    }
}
