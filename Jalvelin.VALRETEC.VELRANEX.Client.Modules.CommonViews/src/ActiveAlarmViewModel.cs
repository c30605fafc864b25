/*
 * Builds the alarm list the active-alarm view binds to. Refresh rebuilds it when the service's
 * event list changes, when a watched alarm raises Active, or when the display type is set. Refresh
 * reads the service's active alarms, subscribes once to each alarm it has not seen, filters, keeps
 * one entry per alarm uri and sorts. Both event handlers post Refresh to the dispatcher, so the
 * rebuild and the ActiveAlarms notification run on its thread.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
    /// <summary>
    /// The active-alarm view's model: the devices' alarms that are active now, once each (a
    /// cleared event list leaves them), hidden ones left out; "By Device" orders them by device,
    /// "All Alarms" by severity.
    /// </summary>
    public class ActiveAlarmViewModel : NotifyPropertyChangedBase
    {
        private const int OptionByDevice = 0;
        private IList<string> _displayTypes = new[] { "By Device", "All Alarms" };
        private string _selectedDisplayType;
        private IList<IActiveAlarm> _activeAlarms = new List<IActiveAlarm>();
        /// <summary>
        /// Alarms already subscribed to; Refresh only adds to it, so each alarm gets one handler
        /// however often it is seen.
        /// </summary>
        private HashSet<IAlarm> _watched = new HashSet<IAlarm>();

        public ActiveAlarmViewModel()
        {
            _selectedDisplayType = _displayTypes[OptionByDevice];
            AlarmServices.Instance.AllEventList.CollectionChanged += AllEventList_CollectionChanged;
            Refresh();
        }

        public IList<string> DisplayTypes
        {
            get { return _displayTypes; }
        }

        public string SelectedDisplayType
        {
            get { return _selectedDisplayType; }
            // Any value, even the current one, notifies and refreshes; any value other than "By
            // Device" gives the severity order.
            set { _selectedDisplayType = value; NotifyPropertyChanged("SelectedDisplayType"); Refresh(); }
        }

        public IList<IActiveAlarm> ActiveAlarms
        {
            get { return _activeAlarms; }
            private set { _activeAlarms = value; NotifyPropertyChanged("ActiveAlarms"); }
        }

        private void AllEventList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() => Refresh());
        }

        /// <summary>
        /// An alarm that clears raises Active on itself; the list follows it.
        /// </summary>
        private void Alarm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == BindingDictionary.Alarm.Active)
            {
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() => Refresh());
            }
        }

        internal void Refresh()
        {
            List<IActiveAlarm> events = AlarmServices.Instance.ActiveAlarms().ToList();
            foreach (IActiveAlarm e in events)
            {
                // Add is false for an alarm already watched, so no second handler is attached that
                // would post two refreshes per change.
                if (_watched.Add(e.Alarm))
                {
                    e.Alarm.PropertyChanged += Alarm_PropertyChanged;
                }
            }

            // Filtering comes before grouping. For entries A (uri x), B (uri y), C (uri x), all
            // active, the groups are x: A, C and y: B, so C and B remain.
            IEnumerable<IActiveAlarm> active = events.Where(e => e.Alarm.Active && !e.Alarm.Hidden)
                .GroupBy(e => e.Alarm.Uri).Select(g => g.Last());
            if (SelectedDisplayType == _displayTypes[OptionByDevice])
            {
                active = active.OrderBy(e => e.TreeNode.Name).ThenBy(e => e.Alarm.Name);
            }
            else
            {
                // Highest ErrorLevel first; alarms of equal level are ordered by name.
                active = active.OrderByDescending(e => e.Alarm.ErrorLevel).ThenBy(e => e.Alarm.Name);
            }
            // ToList runs the query now, and assigning a new list raises ActiveAlarms each time.
            ActiveAlarms = active.ToList();
        }
    }
}
