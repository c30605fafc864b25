/*
 * First step of an alarm query: it asks DeviceManager for the alarm topology of the device whose
 * URI is the description's first key. It completes with that alarm list wrapped in an
 * AlarmQueryResult, which the active, all and group tasks then read. The tree node travels as the
 * request token and comes back in the result.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using System.Collections.Generic;
using System;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services
{
    internal class AlarmQueryTopologyTask : BasicWorkflowTask
    {
        #region Properties

        #endregion

        #region Fields

        private AlarmQueryDescription _description;
        private IObjectIdTreeNode _treeNode;
        #endregion

        #region Constructors / destructors

        public AlarmQueryTopologyTask(AlarmQueryDescription description,IObjectIdTreeNode treeNode)
            : base(TaskSeverity.Minor)
        {
            _treeNode = treeNode;
            _description = description;
            Message = "Retrieving alarm topology information.";
        }

        #endregion

        #region Methods

        public override void Begin()
        {
            // The task sends a single request, and its callback is the only place the task
            // completes or cancels.
            RequestContext alarmTopoplgyRequestContext = new RequestContext(
                new RequestArguments(_description.Key1,
                RequestType.AlarmTopology),
                OnQueryAlarmTopoplgyCallback,_treeNode
                );

            DeviceManager.Instance.Request(alarmTopoplgyRequestContext);
        }

        /// <summary>
        /// Completes only when the reply is an AlarmTopology list for this task's own device URI;
        /// any other reply cancels the task.
        /// </summary>
        private void OnQueryAlarmTopoplgyCallback(RequestArguments ra, object obj, object token)
        {
            if (ra.RequestType == RequestType.AlarmTopology && obj is List<IAlarm> && ra.Uri == _description.Key1)
            {
                NotifyTaskCompleted(new AlarmQueryResult(_description, obj as List<IAlarm>, token as IObjectIdTreeNode));
            }
            else
            {
                // string.Format with no arguments simply yields the literal message.
                NotifyTaskCanceled(new AlarmQueryFail(_description, string.Format("Error: Failed to get alarm topology.")));
            }
        }
        #endregion
    }
}
