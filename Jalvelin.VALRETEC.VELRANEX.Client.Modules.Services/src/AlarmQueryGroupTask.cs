/*
 * Second step of an alarm query that fetches one page of alarms. From a prior
 * AlarmQueryTopologyTask result it drops hidden alarms, then picks the slice given by the page
 * index in the description's third key and the page size. Those alarms are requested from
 * DeviceManager in one batch, with pending replies tracked by URI in a map. The callback completes
 * the task with the page's alarms once every requested URI has answered, and a missing topology
 * result cancels the task.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services
{
    internal class AlarmQueryGroupTask : BasicWorkflowTask
    {
        #region Properties

        #endregion

        #region Fields

        private AlarmQueryDescription _description;
        private AlarmQueryTopologyTask _alarmQueryTopologyTask;
        private Dictionary<string, bool> _alarmQueryMap;
        private List<IAlarm> _groupAlarmList;
        /// <summary>
        /// Number of alarms per page; page n covers indices from groupSize*n up to, but not
        /// including, groupSize*(n+1).
        /// </summary>
        private int _groupSize;
        private IObjectIdTreeNode _treeNode;
        #endregion

        #region Constructors / destructors

        public AlarmQueryGroupTask(AlarmQueryDescription description, int groupSize, AlarmQueryTopologyTask previousAlarmQueryTopologyTask, IObjectIdTreeNode treeNode)
            : base(TaskSeverity.Minor)
        {
            _description = description;
            _alarmQueryMap = new Dictionary<string, bool>();
            _groupAlarmList = new List<IAlarm>();
            _groupSize = groupSize;
            _alarmQueryTopologyTask = previousAlarmQueryTopologyTask;
            Message = "Retrieving group alarms.";
            _treeNode = treeNode;
        }

        #endregion

        #region Methods

        public override void Begin()
        {
            List<IAlarm> alarmList = null;

            if (_alarmQueryTopologyTask != null)
            {
                // Hidden alarms are removed before paging, so page boundaries count only visible
                // alarms; inactive alarms stay in.
                alarmList = (_alarmQueryTopologyTask.Result as AlarmQueryResult).Alarms.Where(x => x.Hidden == false).ToList();
            }


            if(alarmList != null)
            {
                // Key3 holds the page index as text, and Int32.Parse throws FormatException if it
                // is not a number.
                int groupIndex = Int32.Parse(_description.Key3);
                // The page end is clamped to the list length, so the last page may be short. For
                // example, groupSize 10, index 2 and 25 visible alarms give start 20 and lastIndex
                // min(30, 25) = 25, so alarms 20 to 24 are requested.
                int lastIndex = _groupSize * (groupIndex + 1) > alarmList.Count ? alarmList.Count : _groupSize * (groupIndex + 1);

                _alarmQueryMap.Clear();
                _groupAlarmList.Clear();

                List<RequestContext> alarmRequestContexts = new List<RequestContext>();

                for(int i = _groupSize * groupIndex; i < lastIndex; i++)
                {
                    string alarmUri = alarmList[i].Uri;
                    // The token passed here is the task itself, but the callback does not read it
                    // and puts _treeNode in the result.
                    RequestContext alarmRequestContext = new RequestContext(
                       new RequestArguments(alarmUri,
                       RequestType.Alarm),
                       OnQueryAlarmCallback, this
                       );

                    alarmRequestContexts.Add(alarmRequestContext);
                    // Dictionary.Add throws on a repeated URI within the page.
                    _alarmQueryMap.Add(alarmUri, false);

                }

                // A page past the end, or groupSize zero, sends no requests, so it completes empty.
                if (alarmRequestContexts.Count == 0)
                {
                    NotifyTaskCompleted(new AlarmQueryResult(_description, _groupAlarmList, _treeNode));
                    return;
                }

                DeviceManager.Instance.Request(alarmRequestContexts);
            }
            else
            {
                NotifyTaskCanceled(new AlarmQueryFail(_description, "Error: No alarms."));
            }
            
        }

        /// <summary>
        /// Completes once every URI on the page has replied; only IAlarm replies are kept, in reply order.
        /// </summary>
        private void OnQueryAlarmCallback(RequestArguments ra, object obj, object token)
        {
            if (_alarmQueryMap.ContainsKey(ra.Uri))
            {
                if (obj is IAlarm)
                    _groupAlarmList.Add(obj as IAlarm);
                _alarmQueryMap.Remove(ra.Uri);
            }

            if (_alarmQueryMap.Count == 0)
            {
                
                    NotifyTaskCompleted(new AlarmQueryResult(_description, _groupAlarmList, _treeNode));
            }
        }

        #endregion
    }
}
