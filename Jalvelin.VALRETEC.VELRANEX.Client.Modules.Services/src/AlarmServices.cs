using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services
{
    /// <summary>
    /// Watches the alarms of every device of the frame. On first use it discovers the system,
    /// queries each device's alarm topology and active alarms, then follows the frame's active
    /// alarm notifications: each device's tree node carries its MonitorData (UserData), and each
    /// alarm that turns active is added to AllEventList. Hidden alarms are left out.
    /// </summary>
    public class AlarmServices
    {
        /// <summary>
        /// The alarm counts of one device: Major counts its critical active alarms, Minor the
        /// others.
        /// </summary>
        public class MonitorData : NotifyPropertyChangedBase, IMonitoredDevice
        {
            internal List<IAlarm> _activeAlarms = new List<IAlarm>();

            public MonitorData(IDevice device)
            {
                Device = device;
            }

            public IDevice Device { get; private set; }

            public int MajorAlarmCount
            {
                get { return _activeAlarms.Count(a => a.ErrorLevel == AlarmLevel.Critical); }
            }

            public int MinorAlarmCount
            {
                get { return _activeAlarms.Count(a => a.ErrorLevel != AlarmLevel.Critical); }
            }

            internal void Update(IAlarm alarm)
            {
                _activeAlarms.RemoveAll(a => a.Uri == alarm.Uri);
                if (alarm.Active)
                {
                    _activeAlarms.Add(alarm);
                }
                NotifyPropertyChanged("MajorAlarmCount");
                NotifyPropertyChanged("MinorAlarmCount");
            }

            public int CompareTo(IMonitoredDevice other)
            {
                return string.Compare(Device.Uri, other.Device.Uri, StringComparison.Ordinal);
            }

            public int CompareTo(object obj)
            {
                return CompareTo(obj as IMonitoredDevice);
            }
        }

        private static AlarmServices _instance;
        public static AlarmServices Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AlarmServices();
                    _instance.Start();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Drops the service when the adapters it follows are ended (logout), so its next use
        /// starts anew on the adapters registered then.
        /// </summary>
        public static void Reset()
        {
            _instance = null;
        }

        public event EventHandler OnAlarmServiceReady;

        private Dictionary<string, DeviceTreeNode> _nodes = new Dictionary<string, DeviceTreeNode>();
        private int _pendingDevices;

        public bool IsAlarmServiceReady { get; private set; }

        public ObservableCollection<IActiveAlarm> AllEventList { get; private set; }

        private AlarmServices()
        {
            AllEventList = new ObservableCollection<IActiveAlarm>();
        }

        /// <summary>
        /// The tree node of the device with this uri, or null.
        /// </summary>
        public IObjectIdTreeNode FindObjectIDTreeNode(string uri)
        {
            DeviceTreeNode node;
            _nodes.TryGetValue(uri, out node);
            return node;
        }

        /// <summary>
        /// The alarms active now, with their device's tree node; "Clear all" of AllEventList leaves them.
        /// </summary>
        internal IEnumerable<IActiveAlarm> ActiveAlarms()
        {
            return _nodes.Values.SelectMany(n => ((MonitorData)n.UserData)._activeAlarms.Select(a => new ActiveAlarm(a, n, n, a.ErrorLevel.ToString())));
        }

        private void Start()
        {
            DeviceManager.Instance.Request(new RequestContext(new RequestArguments(HostFrameInfo.Instance.FrameUri + ":1", RequestType.System), OnSystemDiscoveryCallback, this));
        }

        private void OnSystemDiscoveryCallback(RequestArguments ra, object obj, object token)
        {
            SystemTreeMonitor stm = obj as SystemTreeMonitor;
            if (stm == null || stm.Tree == null)
            {
                return;
            }

            AddNodes(stm.Tree, null);
            _pendingDevices = _nodes.Count;

            DeviceManager.Instance.Request(new RequestContext(new RequestArguments(ra.Uri, RequestType.MonitorObject, NotificationType.ActiveAlarmListChanged), OnMonitorCallback, this));

            foreach (DeviceTreeNode node in _nodes.Values.ToList())
            {
                AlarmQueryDescription description = new AlarmQueryDescription(node.Device.Uri, AlarmQueryTask.Active, null);
                AlarmQueryTopologyTask topologyTask = new AlarmQueryTopologyTask(description, node);
                IWorkflowExecuter executer = new BasicSequentialWorkflowExecuter();
                AlarmQueryActiveTask activeTask = new AlarmQueryActiveTask(description, topologyTask, node);
                executer.Completed += (sender, e) => OnDeviceQueried(node, activeTask.Result as AlarmQueryResult);
                executer.StartTasks(new List<IWorkflowTask> { topologyTask, activeTask });
            }
        }

        private void AddNodes(TreeNode<IDevice> tree, DeviceTreeNode parent)
        {
            DeviceTreeNode node = parent;
            if (tree.Value != null)
            {
                node = new DeviceTreeNode(tree.Value, parent);
                node.UserData = new MonitorData(tree.Value);
                _nodes[tree.Value.Uri] = node;
            }

            foreach (TreeNode<IDevice> child in tree.Children)
            {
                AddNodes(child, node);
            }
        }

        /// <summary>
        /// A device whose query failed (inactive, no alarms) counts as queried all the same.
        /// </summary>
        private void OnDeviceQueried(DeviceTreeNode node, AlarmQueryResult result)
        {
            if (result != null)
            {
                foreach (IAlarm alarm in result.Alarms)
                {
                    OnAlarmChanged(node, alarm);
                }
            }

            if (--_pendingDevices == 0)
            {
                IsAlarmServiceReady = true;
                if (OnAlarmServiceReady != null)
                {
                    OnAlarmServiceReady(this, EventArgs.Empty);
                }
            }
        }

        private void OnMonitorCallback(RequestArguments ra, object obj, object token)
        {
            AlarmMonitor monitor = obj as AlarmMonitor;
            if (monitor != null)
            {
                monitor.OnObjectChanged = OnActiveAlarmListChanged;
            }
        }

        private void OnActiveAlarmListChanged(NotificationArguments na, object obj)
        {
            DeviceTreeNode node = FindObjectIDTreeNode(na.Uri) as DeviceTreeNode;
            if (node != null && obj is IAlarm && !(obj as IAlarm).Hidden)
            {
                OnAlarmChanged(node, obj as IAlarm);
            }
        }

        private void OnAlarmChanged(DeviceTreeNode node, IAlarm alarm)
        {
            (node.UserData as MonitorData).Update(alarm);
            if (alarm.Active)
            {
                AllEventList.Add(new ActiveAlarm(alarm, node, node, alarm.ErrorLevel.ToString()));
            }
        }
    }
}
