/*
 * Serves the configure-alarms view. QueryDeviceAlarm runs three tasks in order on a sequential
 * executer. On completion it posts SetAlarms to the dispatcher, which wraps each alarm in an
 * AlarmSetting. Refresh then derives the visible page from that full list by the ShowAll,
 * NameFilter and SortAllByActive settings, clamping the current page. Each of these setters ends
 * in a Refresh (NameFilter by going back to page 1). An AlarmSetting reads from its alarm but
 * writes through DeviceManager, so a change shows only once the alarm's property is updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews.Tasks;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
    /// <summary>
    /// The configure-alarms view's model: queries all alarms of a device, shows them a page at a
    /// time, filtered by name, hidden ones only with ShowAll, active ones first with
    /// SortAllByActive, and writes a changed setting to the frame.
    /// </summary>
    public class ConfigureAlarmViewModel : NotifyPropertyChangedBase, IConfigureAlarms, IDisposable
    {
        /// <summary>
        /// With 10 per page, 23 alarms give pages 1 to 3, the last holding 3.
        /// </summary>
        internal const int PageSize = 10;

        private List<AlarmSetting> _allAlarms = new List<AlarmSetting>();
        private IList<AlarmSetting> _alarms = new List<AlarmSetting>();
        private IList<int> _pages = new List<int>();
        private int _currentPage = 1;
        private bool _showAll;
        private bool _sortAllByActive;
        private string _nameFilter = "";
        private bool _disposed;
        private DelegateCommand<object> _pageCommand;

        public ConfigureAlarmViewModel()
        {
            // The command's parameter has to be a boxed int, since the cast does not convert other
            // types.
            _pageCommand = new DelegateCommand<object>(p => CurrentPage = (int)p);
        }

        /// <summary>
        /// The alarms of the current page.
        /// </summary>
        public IList<AlarmSetting> Alarms
        {
            get { return _alarms; }
            private set { _alarms = value; NotifyPropertyChanged("Alarms"); }
        }

        /// <summary>
        /// The page numbers, from 1.
        /// </summary>
        public IList<int> Pages
        {
            get { return _pages; }
            private set { _pages = value; NotifyPropertyChanged("Pages"); }
        }

        public int CurrentPage
        {
            get { return _currentPage; }
            // No range check here; Refresh lowers a page beyond the last one to the last.
            set { _currentPage = value; NotifyPropertyChanged("CurrentPage"); Refresh(); }
        }

        public System.Windows.Input.ICommand PageCommand
        {
            get { return _pageCommand; }
        }

        public bool ShowAll
        {
            get { return _showAll; }
            set { _showAll = value; NotifyPropertyChanged("ShowAll"); Refresh(); }
        }

        /// <summary>
        /// Hidden alarms are for administrators only.
        /// </summary>
        public bool CanShowAll
        {
            get
            {
                var user = CurrentUserRetriever.Instance.CurrentUser;
                // A user without a profile counts as not an administrator.
                return user.Profile != null && user.Profile.Group == UserGroup.Administrator;
            }
        }

        public bool SortAllByActive
        {
            get { return _sortAllByActive; }
            set { _sortAllByActive = value; NotifyPropertyChanged("SortAllByActive"); Refresh(); }
        }

        public string NameFilter
        {
            get { return _nameFilter; }
            // Null becomes "", which IndexOf finds in every name. Going to page 1 already
            // refreshes, so no separate Refresh is needed.
            set { _nameFilter = value ?? ""; NotifyPropertyChanged("NameFilter"); CurrentPage = 1; }
        }

        public void SetView(ConfigureAlarmView view)
        {
            view.AlarmConfiguration.DataContext = this;
        }

        /// <summary>
        /// The device first (the alarm queries need it in the model), then its alarm topology,
        /// then each alarm.
        /// </summary>
        public void QueryDeviceAlarm(string deviceUri)
        {
            AlarmQueryDescription description = new AlarmQueryDescription(deviceUri, AlarmQueryTask.All, null);
            IObjectIdTreeNode node = AlarmServices.Instance.FindObjectIDTreeNode(deviceUri);
            AlarmQueryTopologyTask topologyTask = new AlarmQueryTopologyTask(description, node);
            AlarmQueryAllTask allTask = new AlarmQueryAllTask(description, topologyTask, node);
            IWorkflowExecuter executer = new BasicSequentialWorkflowExecuter();
            executer.Completed += (sender, e) =>
            {
                // Any result that is not an AlarmQueryResult, null included, shows an empty list.
                AlarmQueryResult result = allTask.Result as AlarmQueryResult;
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() => SetAlarms(result != null ? result.Alarms : new List<IAlarm>()));
            };
            executer.StartTasks(new List<IWorkflowTask> { new QueryDeviceTask(deviceUri), topologyTask, allTask });
        }

        internal void SetAlarms(IEnumerable<IAlarm> alarms)
        {
            // A query result that arrives after Dispose is dropped.
            if (_disposed)
            {
                return;
            }
            _allAlarms = alarms.Select(a => new AlarmSetting(a)).ToList();
            Refresh();
        }

        private void Refresh()
        {
            // The name match is a case-insensitive substring test. A null name counts as "", so it
            // matches only the empty filter.
            IEnumerable<AlarmSetting> shown = _allAlarms.Where(a => (ShowAll || !a.Alarm.Hidden)
                && (a.Alarm.Name ?? "").IndexOf(NameFilter, StringComparison.OrdinalIgnoreCase) >= 0);
            if (SortAllByActive)
            {
                // Descending on a bool puts active alarms first; the ordering is stable, so each
                // group keeps the query's order.
                shown = shown.OrderByDescending(a => a.Alarm.Active);
            }
            List<AlarmSetting> list = shown.ToList();
            // Ceiling division: 23 alarms give (23 + 9) / 10 = 3 pages. An empty list still gives
            // one page, so Pages is never empty.
            int pageCount = Math.Max(1, (list.Count + PageSize - 1) / PageSize);
            if (_currentPage > pageCount)
            {
                // The field is set directly because the CurrentPage setter would call Refresh
                // again.
                _currentPage = pageCount;
            }
            Pages = Enumerable.Range(1, pageCount).ToList();
            // Page 3 of 23 alarms skips 20 and takes the remaining 3.
            Alarms = list.Skip((_currentPage - 1) * PageSize).Take(PageSize).ToList();
        }

        public void Dispose()
        {
            _disposed = true;
        }

        /// <summary>
        /// One alarm of the grid: its editable settings are written to the frame, which answers
        /// with the alarm's changed property.
        /// </summary>
        public class AlarmSetting
        {
            public AlarmSetting(IAlarm alarm)
            {
                Alarm = alarm;
            }

            public IAlarm Alarm { get; private set; }

            public int Priority
            {
                get { return Alarm.Priority; }
                // Sends the new priority to the frame; the getter keeps returning the alarm's old
                // value until the frame answers.
                set { DeviceManager.Instance.Assign(Alarm.Uri, value, false, BindingDictionary.Alarm.Priority); }
            }

            public bool Disable
            {
                get { return Alarm.Disable; }
                // The frame takes Disable as 1 or 0.
                set { DeviceManager.Instance.Assign(Alarm.Uri, value ? 1 : 0, false, BindingDictionary.Alarm.Disable); }
            }
        }
    }
}
