/*
 * Drives the alarm query tasks and AlarmServices through DeviceManager. Each test registers
 * something under the Ccsp device type: either a local adapter that answers at once, or a
 * CcspAdapter on port 4517 against the shared frame fixture. The first two tests chain a topology
 * task with query tasks in a BasicSequentialWorkflowExecuter, then check that Completed was raised
 * and that each result holds no alarms. The third brings AlarmServices up twice, with an
 * ApplicationEnvironment termination in between. Every test clears the adapter table in finally,
 * because DeviceManager.Instance is shared by all tests in the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp;
using Jalvelin.VALRETEC.VELRANEX.Client.FlexApplication;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services;
using Xunit;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    /// <summary>
    /// Test classes in the same xUnit collection never run in parallel with each other, so only one
    /// of them talks to the frame at a time.
    /// </summary>
    [Collection("CcspFrame")]
    public class AlarmServicesTests
    {
        private readonly CcspFrameFixture _frame;

        public AlarmServicesTests(CcspFrameFixture frame)
        {
            _frame = frame;
        }

        // Answers an alarm topology request at once with the alarms given (none by default), and
        // an alarm's query with an error.
        private sealed class AlarmTopologyAdapter : IProtocalAdapter
        {
            /// <summary>
            /// The list every non-Alarm request is answered with, the topology request included;
            /// the second test fills it with one alarm object fetched from the frame.
            /// </summary>
            public readonly List<IAlarm> Alarms = new List<IAlarm>();
            /// <summary>
            /// The callback runs before Request returns, which lets the tests assert right after
            /// StartTasks with no wait. An Alarm request gets an Exception object as its result
            /// instead of a throw.
            /// </summary>
            public void Request(RequestContext rc) { rc.Callback(rc.Argument, rc.Argument.RequestType == RequestType.Alarm ? new Exception("refused") : Alarms, rc.UserToken); }
            public void Request(List<RequestContext> rcList) { rcList.ForEach(Request); }
            public IRequestSession CreateRequestSession(ResponseCallback2 callback, ResponseErrorCallback onError) { return null; }
            public void CancelRequest(object userToken) { }
            /// <summary>
            /// Assign and Poll report false, meaning nothing was written or polled.
            /// </summary>
            public bool Assign(string uri, object value, bool isRelativeValueChange, string propertyName) { return false; }
            public bool Poll(string uri, string propertyName) { return false; }
            public void Terminate() { }
        }

        [Fact]
        public void QueriesOfADeviceWithoutAlarmsComplete()
        {
            // Replaces whatever DeviceManager holds for Ccsp; the finally block clears the table
            // so later tests find it empty.
            DeviceManager.Instance.Adapters[DeviceManager.DeviceType.Ccsp] = new AlarmTopologyAdapter();
            try
            {
                var all = new AlarmQueryDescription("127.0.0.1:1.0.0.0.1", AlarmQueryTask.All, null);
                // Every query task is built with this topology task, and the list given to
                // StartTasks puts it first so it runs before them.
                var topology = new AlarmQueryTopologyTask(all, null);
                var allTask = new AlarmQueryAllTask(all, topology, null);
                // The group description reuses Key1 from the all-alarms description, so both name
                // the same device.
                var group = new AlarmQueryGroupTask(new AlarmQueryDescription(all.Key1, AlarmQueryTask.Group, "1"), 10, topology, null);
                var active = new AlarmQueryActiveTask(all, topology, null);
                bool ended = false;
                var executer = new BasicSequentialWorkflowExecuter();
                // Set only by Completed and read straight after StartTasks, so the assertion fails
                // if any task leaves the sequence unfinished.
                executer.Completed += (s, e) => ended = true;

                executer.StartTasks(new List<IWorkflowTask> { topology, allTask, group, active });

                Assert.True(ended);
                // With the adapter's empty list, each task still yields an AlarmQueryResult,
                // holding no alarms rather than null.
                Assert.Empty(((AlarmQueryResult)allTask.Result).Alarms);
                Assert.Empty(((AlarmQueryResult)group.Result).Alarms);
                Assert.Empty(((AlarmQueryResult)active.Result).Alarms);
            }
            finally
            {
                DeviceManager.Instance.Adapters.Clear();
            }
        }

        [Fact]
        public void ActiveAlarmsQueryEndsThoughAnActiveAlarmIsAnsweredWithAnError()
        {
            // The real adapter is used only to obtain a genuine active alarm object; it is swapped
            // out before the query runs.
            var ccsp = new CcspAdapter(4517);
            DeviceManager.Instance.Adapters[DeviceManager.DeviceType.Ccsp] = ccsp;
            // The alarm is made active on the frame before it is fetched, so the object fetched
            // below reports Active.
            _frame.Frame.Change("1.0.2.1.2", PropType.ALARMACTIVE, 1);
            try
            {
                CcspAlarmPresetTests.Topology(CcspJobTests.Host + ":1.0.2");
                var adapter = new AlarmTopologyAdapter();
                // Fetched through the CcspAdapter still registered, then handed to the local
                // adapter as its topology answer.
                adapter.Alarms.Add(CcspJobTests.Request<IAlarm>(CcspJobTests.Host + ":1.0.2.1.2", RequestType.Alarm));
                Assert.True(adapter.Alarms[0].Active);
                // From here on, the topology request returns the active alarm, while that alarm's
                // own query is answered with an Exception.
                DeviceManager.Instance.Adapters[DeviceManager.DeviceType.Ccsp] = adapter;
                var all = new AlarmQueryDescription(CcspJobTests.Host + ":1.0.2", AlarmQueryTask.All, null);
                var topology = new AlarmQueryTopologyTask(all, null);
                var active = new AlarmQueryActiveTask(all, topology, null);
                bool ended = false;
                var executer = new BasicSequentialWorkflowExecuter();
                executer.Completed += (s, e) => ended = true;

                executer.StartTasks(new List<IWorkflowTask> { topology, active });

                Assert.True(ended);
                // The failed alarm query leaves the active list empty instead of stopping the
                // sequence.
                Assert.Empty(((AlarmQueryResult)active.Result).Alarms);
            }
            finally
            {
                // The frame value goes back to 0 first; only then are the adapter and
                // DeviceManager terminated and the table cleared.
                _frame.Frame.Change("1.0.2.1.2", PropType.ALARMACTIVE, 0);
                ccsp.Terminate();
                DeviceManager.Instance.Terminate();
                DeviceManager.Instance.Adapters.Clear();
            }
        }

        [Fact]
        public void AlarmServicesBecomesReadyAndListsAVisibleAlarmTurningActiveAgainAfterALogout()
        {
            try
            {
                AlarmServices first = ReadyAndFollowingTheFrame();
                // After termination, the second cycle must get a new AlarmServices instance that
                // still becomes ready and follows the frame.
                new ApplicationEnvironment().Terminate();
                Assert.NotSame(first, ReadyAndFollowingTheFrame());
            }
            finally
            {
                DeviceManager.Instance.Terminate();
                DeviceManager.Instance.Adapters.Clear();
            }
        }

        /// <summary>
        /// Registers a fresh CcspAdapter on each call, connects, points HostFrameInfo at the host
        /// and waits until AlarmServices is ready. It then raises two alarms on device 1.0.2 and
        /// expects exactly one new event, named Temperature.
        /// </summary>
        private AlarmServices ReadyAndFollowingTheFrame()
        {
            DeviceManager.Instance.Adapters[DeviceManager.DeviceType.Ccsp] = new CcspAdapter(4517);
            Assert.True(CcspJobTests.Request<IConnection>(CcspJobTests.Host, RequestType.Connect).IsConnected);
            HostFrameInfo.Instance.FrameUri = CcspJobTests.Host;
            AlarmServices services = AlarmServices.Instance;
            CcspJobTests.WaitFor(() => services.IsAlarmServiceReady);
            // Events already present are counted so that only those caused below are checked.
            int events = services.AllEventList.Count;
            ActiveAlarmViewModel model;
            try
            {
                // Both alarms are raised, but the equality check below fails if 1.0.2.1.3 also
                // adds an event.
                _frame.Frame.Change("1.0.2.1.3", PropType.ALARMACTIVE, 1);
                _frame.Frame.Change("1.0.2.1.2", PropType.ALARMACTIVE, 1);
                CcspJobTests.WaitFor(() => services.AllEventList.Count > events && services.AllEventList.Last().Alarm.Name == "Temperature");
                Assert.Equal(events + 1, services.AllEventList.Count);
                // The device's tree node carries MonitorData, whose minor count must be exactly 1
                // after the two changes.
                Assert.Equal(1, ((AlarmServices.MonitorData)services.FindObjectIDTreeNode(CcspJobTests.Host + ":1.0.2").UserData).MinorAlarmCount);
                // With the event list emptied, the new view model must still list Temperature as
                // its single active alarm.
                services.AllEventList.Clear();
                model = new ActiveAlarmViewModel();
                Assert.Equal("Temperature", model.ActiveAlarms.Single().Alarm.Name);
            }
            finally
            {
                // Both alarms are reset in finally, so the frame is back to inactive even when an
                // assertion above fails.
                _frame.Frame.Change("1.0.2.1.3", PropType.ALARMACTIVE, 0);
                _frame.Frame.Change("1.0.2.1.2", PropType.ALARMACTIVE, 0);
            }
            // The list follows the alarm clearing (its refresh runs before the logout).
            CcspJobTests.WaitFor(() => model.ActiveAlarms.Count == 0);
            // Returned so the caller can compare instances across the logout.
            return services;
        }
    }
}
