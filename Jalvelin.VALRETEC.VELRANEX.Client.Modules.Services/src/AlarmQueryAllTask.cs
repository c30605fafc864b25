/*
 * Second step of an alarm query that fetches every alarm named in a prior AlarmQueryTopologyTask
 * result, including hidden and inactive ones. Begin sends one DeviceManager request per alarm URI
 * in a single batch and records each URI in a map of pending replies. The shared callback drops
 * URIs as replies arrive and completes the task with the gathered alarms when none remain. Without
 * a topology result the task is canceled.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using System.Collections.Generic;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services
{
    internal class AlarmQueryAllTask : BasicWorkflowTask
    {
        #region Properties

        #endregion

        #region Fields

        private AlarmQueryDescription _description;
        private AlarmQueryTopologyTask _alarmQueryTopologyTask;
        /// <summary>
        /// Acts as a set of pending replies keyed by alarm URI; only the keys are used.
        /// </summary>
        private Dictionary<string, bool> _alarmQueryMap;
        private List<IAlarm> _allAlarmList;
        private IObjectIdTreeNode _treeNode;

        #endregion

        #region Constructors / destructors

        public AlarmQueryAllTask(AlarmQueryDescription description, AlarmQueryTopologyTask previousAlarmQueryTopologyTask,IObjectIdTreeNode treeNode)
            : base(TaskSeverity.Minor)
        {
            _description = description;
            _alarmQueryMap = new Dictionary<string, bool>();
            _allAlarmList = new List<IAlarm>();
            _alarmQueryTopologyTask = previousAlarmQueryTopologyTask;
            Message = "Retrieving all alarms.";
            _treeNode = treeNode;
        }

        #endregion

        #region Methods

        public override void Begin()
        {
            List<IAlarm> alarmList = null;

            if (_alarmQueryTopologyTask != null)
            {
                // Takes the alarm list from the finished topology task; unlike the active-alarm
                // task, it applies no filtering.
                alarmList = (_alarmQueryTopologyTask.Result as AlarmQueryResult).Alarms;
            }

            if (alarmList != null)
            {
                // With no requests sent the callback would never fire to finish the task.
                if (alarmList.Count == 0)
                {
                    NotifyTaskCompleted(new AlarmQueryResult(_description, _allAlarmList, _treeNode));
                    return;
                }

                // Both collections are reset so a repeated Begin starts with no leftover URIs or
                // alarms.
                _alarmQueryMap.Clear();
                _allAlarmList.Clear();

                List<RequestContext> alarmRequestContexts = new List<RequestContext>();

                foreach (IAlarm alarm in alarmList)
                {
                    RequestContext alarmRequestContext = new RequestContext(
                        new RequestArguments(alarm.Uri,
                        RequestType.Alarm),
                        OnQueryAlarmCallback, _treeNode
                        );

                    alarmRequestContexts.Add(alarmRequestContext);
                    // Dictionary.Add throws ArgumentException on a repeated URI, so the topology
                    // list must hold distinct URIs.
                    _alarmQueryMap.Add(alarm.Uri, false);

                }

                DeviceManager.Instance.Request(alarmRequestContexts);
            }
            else
            {
                NotifyTaskCanceled(new AlarmQueryFail(_description, "Error: No alarms."));
            }

        }

        /// <summary>
        /// Each reply removes its URI; the task completes when the map empties, and only IAlarm
        /// replies are kept.
        /// </summary>
        private void OnQueryAlarmCallback(RequestArguments ra, object obj, object token)
        {
            if (_alarmQueryMap.ContainsKey(ra.Uri))
            {
                if (obj is IAlarm)
                    _allAlarmList.Add(obj as IAlarm);
                _alarmQueryMap.Remove(ra.Uri);
            }

            // With three requested URIs the map shrinks 3, 2, 1, 0, and only the reply that
            // empties it completes the task.
            if (_alarmQueryMap.Count == 0)
            {
                // The result's tree node is the token returned with the reply, which Begin set to
                // _treeNode.
                NotifyTaskCompleted(new AlarmQueryResult(_description, _allAlarmList, token as IObjectIdTreeNode));
            }
        }
        #endregion
    }
}
