/*
 * Second step of an alarm query that reports only alarms currently in effect. It takes the alarm
 * list produced by an AlarmQueryTopologyTask, keeps those that are neither hidden nor inactive,
 * and requests each one's current state from DeviceManager in one batch. A map keyed by alarm URI
 * tracks outstanding replies, and the callback completes the task with the collected alarms once
 * that map is empty. A missing topology result cancels the task instead.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using System.Collections.Generic;
using System.Linq;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services
{
    internal class AlarmQueryActiveTask : BasicWorkflowTask
    {
        #region Properties

        #endregion

        #region Fields

        private AlarmQueryDescription _description;
        private AlarmQueryTopologyTask _alarmQueryTopologyTask;
        /// <summary>
        /// Holds the URIs still awaiting a reply; the bool values are never read, only whether a
        /// key is present.
        /// </summary>
        private Dictionary<string, bool> _alarmQueryMap;
        private List<IAlarm> _activeAlarmList;
        private IObjectIdTreeNode _treeNode;

        #endregion

        #region Constructors / destructors

        public AlarmQueryActiveTask(AlarmQueryDescription description, AlarmQueryTopologyTask previousAlarmQueryTopologyTask,IObjectIdTreeNode treeNode)
            : base(TaskSeverity.Minor)
        {
            _description = description;
            _alarmQueryMap = new Dictionary<string, bool>();
            _activeAlarmList = new List<IAlarm>();
            _alarmQueryTopologyTask = previousAlarmQueryTopologyTask;
            Message = "Retrieving active alarms.";
            _treeNode = treeNode;
        }

        #endregion

        #region Methods

        public override void Begin()
        {
            List<IAlarm> alarmList = null;

            if (_alarmQueryTopologyTask != null)
            {
                // Relies on the topology task having already produced an AlarmQueryResult, whose
                // Alarms list supplies the candidates.
                alarmList = (_alarmQueryTopologyTask.Result as AlarmQueryResult).Alarms;
            }

            if (alarmList != null)
            {
                // This LINQ query is deferred, so it is enumerated once by Count() and again by
                // the foreach. For example, alarms A (active), B (hidden, active) and C (inactive)
                // leave only A to request.
                IEnumerable<IAlarm> realAlarmList =
                alarmList.Where(p =>
                    p.Hidden == false &&
                    p.Active == true);

                // With nothing to request no callback will ever arrive, so the task completes here
                // with the empty list.
                if (realAlarmList.Count() == 0)
                {
                    NotifyTaskCompleted(new AlarmQueryResult(_description, _activeAlarmList, _treeNode));
                    return;
                }

                _alarmQueryMap.Clear();
                _activeAlarmList.Clear();

                List<RequestContext> alarmRequestContexts = new List<RequestContext>();

                foreach (IAlarm alarm in realAlarmList)
                {
                    RequestContext alarmRequestContext = new RequestContext(
                        new RequestArguments(alarm.Uri,
                        RequestType.Alarm),
                        OnQueryAlarmCallback,_treeNode
                        );

                    alarmRequestContexts.Add(alarmRequestContext);
                    // Dictionary.Add throws ArgumentException if two requested alarms share a URI.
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
        /// Runs once per reply. Failed or unexpected replies also clear their URI from the map, so the task
        /// completes once every requested alarm has replied; only IAlarm replies are kept.
        /// </summary>
        private void OnQueryAlarmCallback(RequestArguments ra, object obj, object token)
        {
            if (_alarmQueryMap.ContainsKey(ra.Uri))
            {
                if (obj is IAlarm)
                    _activeAlarmList.Add(obj as IAlarm);
                _alarmQueryMap.Remove(ra.Uri);
            }

            if (_alarmQueryMap.Count == 0)
            {
                // The result's tree node is the reply's token, which Begin set to _treeNode for
                // every request.
                NotifyTaskCompleted(new AlarmQueryResult(_description, _activeAlarmList, token as IObjectIdTreeNode));
            }
        }

        #endregion
    }
}
