/*
 * Exercises alarm topology, single alarm queries, alarm change notifications, presets, client read
 * and write, and factory recall against the frame fixture, with helpers imported statically from
 * CcspJobTests. Command sends one request through a DeviceManager request session and turns both
 * the result callback and the error callback into one returned object, so a test can assert on
 * either. Preset narrows that answer to the single preset in a PresetList. Topology connects the
 * device and then asks for its alarm topology; alarm queries fail with an error until that has
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Xunit;
using static Jalvelin.VALRETEC.VELRANEX.Client.Tests.CcspJobTests;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    /// <summary>
    /// Alarms, presets on the frame and in a file, and factory recall, through
    /// DeviceManager with a new CcspAdapter per test. Each test leaves the frame's values as it
    /// found them.
    /// </summary>
    [Collection("CcspFrame")]
    public class CcspAlarmPresetTests : CcspFrameTests
    {
        /// <summary>
        /// Alarm 1 of the module; the topology test checks it is the first alarm, "Input loss".
        /// </summary>
        private const string Alarm1 = Module + ".1.1";

        public CcspAlarmPresetTests(CcspFrameFixture frame) : base(frame)
        {
        }

        /// <summary>
        /// A command through a request session, as the presets view sends it: the result, or the
        /// exception given to the session's error handler.
        /// </summary>
        private static object Command(string uri, RequestType type, string command, object arg1 = null)
        {
            // TrySetResult keeps the first answer should both callbacks fire.
            var answer = new TaskCompletionSource<object>();
            // The error path stores the exception itself as the result, so callers tell a failure
            // by its type.
            DeviceManager.Instance.CreateRequestSession(type, (ra, res) => answer.TrySetResult(res.Result), (ra, e) => answer.TrySetResult(e))
                .Request(new RequestArguments(uri, type, command, arg1));
            // Five-second limit: a session that never answers fails the test here instead of
            // hanging it.
            Assert.True(answer.Task.Wait(5000), "no answer to " + command + " " + uri);
            return answer.Task.Result;
        }

        private static IPreset Preset(string uri, string command, object arg1 = null)
        {
            object answer = Command(uri, RequestType.Preset, command, arg1);
            // An error answer fails here with a type mismatch rather than with a cast exception.
            Assert.IsType<PresetList>(answer);
            // Single throws unless the list holds exactly one preset.
            return ((PresetList)answer).Single();
        }

        /// <summary>
        /// Internal so AlarmServicesTests can reuse it. Connected runs first, then the topology
        /// request that alarm queries depend on.
        /// </summary>
        internal static List<IAlarm> Topology(string device = Module)
        {
            Connected(device);
            return Request<List<IAlarm>>(device, RequestType.AlarmTopology);
        }

        [Fact]
        public void AlarmTopologyListsTheDevicesAlarms()
        {
            List<IAlarm> alarms = Topology();

            // Only the third alarm, "Service", is hidden.
            Assert.Equal(new[] { "Input loss", "Temperature", "Service" }, alarms.Select(a => a.Name));
            Assert.Equal(new[] { 1, 2, 3 }, alarms.Select(a => a.Id));
            Assert.Equal(new[] { false, false, true }, alarms.Select(a => a.Hidden));
            Assert.Equal(Alarm1, alarms[0].Uri);
            Assert.Equal(Module, alarms[0].Device.Uri);
        }

        [Fact]
        public void OneAlarmIsQueriedWithItsPropertiesAndThenAnsweredOnceFromTheCache()
        {
            Topology();
            var alarm = Request<IAlarm>(Alarm1, RequestType.Alarm);
            var hidden = Request<IAlarm>(Module + ".1.3", RequestType.Alarm);

            Assert.False(alarm.Active);
            Assert.Equal(8, alarm.Priority);
            Assert.Equal(AlarmLevel.Critical, alarm.ErrorLevel);
            Assert.Equal(12.5, alarm.Trigger);
            Assert.Equal(10.0, alarm.Clear);
            Assert.False(alarm.Acknowledge || alarm.Mute || alarm.Disable || alarm.Hidden);
            Assert.True(hidden.Hidden);
            Assert.Equal(AlarmLevel.Warning, hidden.ErrorLevel);
            // An inactive alarm may report priority 0; its other fields still count.
            _frame.Frame.Ccsp.Set("1.0.1.1.2", PropType.EVENTPRIORITY, 0, false);
            try
            {
                // With priority 0, the trigger must still read 12.5.
                Assert.Equal(12.5, Request<IAlarm>(Module + ".1.2", RequestType.Alarm).Trigger);
            }
            finally
            {
                // Priority goes back to 3 even when the trigger assertion fails.
                _frame.Frame.Ccsp.Set("1.0.1.1.2", PropType.EVENTPRIORITY, 3, false);
            }

            // A raw request on Alarm1, which has already been queried above, with a callback that
            // counts its answers.
            int answers = 0;
            DeviceManager.Instance.Request(new RequestContext(new RequestArguments(Alarm1, RequestType.Alarm), (ra, obj, token) => answers++));
            WaitFor(() => answers > 0);
            // A second query after the first was answered; the count staying at 1 shows that the
            // earlier context is not answered again.
            Request(Alarm1, RequestType.Alarm);
            Assert.Equal(1, answers);
        }

        [Fact]
        public void AnAlarmTurningActiveOrClearReachesTheMonitorThoughTheModulesQueryCameAfterItsTopology()
        {
            // The monitor is subscribed before the connect, system and topology requests, so
            // notifications must reach a monitor that existed before the module's alarm query.
            var monitor = Request<AlarmMonitor>(Host + ":1", RequestType.MonitorObject, NotificationType.ActiveAlarmListChanged);
            Assert.True(Request<IConnection>(Host, RequestType.Connect).IsConnected);
            Request<SystemTreeMonitor>(Host + ":1", RequestType.System);
            // A raw topology request followed by Topology's own; together they must still give
            // three alarms.
            Request(Module, RequestType.AlarmTopology);
            Assert.Equal(3, Topology().Count);
            var alarm = Request<IAlarm>(Alarm1, RequestType.Alarm);
            var changes = new List<NotificationArguments>();
            // Only changes to this alarm object are recorded; other notifications are ignored.
            monitor.OnObjectChanged = (na, obj) => { if (obj == alarm) changes.Add(na); };

            _frame.Frame.Change("1.0.1.1.1", PropType.ALARMACTIVE, 1);
            // Waits for both the notification and the device's overall alarm state; Critical
            // matches Alarm1's Critical error level.
            WaitFor(() => changes.Count == 1 && alarm.Device.ActiveAlarmState == DeviceActiveAlarmState.Critical);
            Assert.True(alarm.Active);
            Assert.False(string.IsNullOrEmpty(alarm.TimeIssued));
            // The notification carries the module's uri, not the alarm's.
            Assert.Equal(Module, changes[0].Uri);
            Assert.Equal(NotificationType.ActiveAlarmListChanged, changes[0].NotificationType);

            _frame.Frame.Change("1.0.1.1.1", PropType.ALARMACTIVE, 0);
            WaitFor(() => changes.Count == 2 && alarm.Device.ActiveAlarmState == DeviceActiveAlarmState.None);
            Assert.False(alarm.Active);
            // Clearing sets TimeIssued to the empty string, not null.
            Assert.Equal("", alarm.TimeIssued);
        }

        [Fact]
        public void AlarmPropertiesSetOrChangedOnTheFrameComeBackAsUpdates()
        {
            Topology(Host + ":1.0.2");
            var alarm = Request<IAlarm>(Host + ":1.0.2.1.2", RequestType.Alarm);
            try
            {
                // True means the adapter took the write; the update comes back later, hence the
                // WaitFor.
                Assert.True(DeviceManager.Instance.Assign(alarm.Uri, 1, false, BindingDictionary.Alarm.Acknowledge));
                // Writing 150 reads back as a Trigger of 15.0, and the finally block restores 125
                // for the original 12.5: the frame holds the trigger times ten.
                Assert.True(DeviceManager.Instance.Assign(alarm.Uri, 150, false, BindingDictionary.Alarm.Trigger));
                WaitFor(() => alarm.Acknowledge && alarm.Trigger == 15.0);
                // Checks that the frame itself received the acknowledge, not only the client
                // object.
                Assert.Equal(1, _frame.Frame.Ccsp.Query("1.0.2.1.2")[PropType.ALARMACK]);
                _frame.Frame.Change("1.0.2.1.2", PropType.ALARMFLAGS, (int)AlarmMask.HIDDEN);
                WaitFor(() => alarm.Hidden);
            }
            finally
            {
                // All three properties are restored even if a wait times out.
                _frame.Frame.Ccsp.Set("1.0.2.1.2", PropType.ALARMFLAGS, 0, false);
                _frame.Frame.Ccsp.Set("1.0.2.1.2", PropType.ALARMACK, 0, false);
                _frame.Frame.Ccsp.Set("1.0.2.1.2", PropType.HYSTRIGGER, 125, false);
            }
        }

        [Fact]
        public void PresetSaveThenChangeThenLoadRestoresTheValue()
        {
            Connected();
            var gain = Request<IParameterRange>(Module + ".0.0", RequestType.Parameter);
            object saved = gain.Value;

            // Saving on the ".Device" uri returns the new preset; its Uri is that uri plus "."
            // plus its Id.
            IPreset preset = Preset(Module + ".Device", PresetCommand.Save, "Studio A");
            Assert.Equal("Studio A", preset.Name);
            Assert.Equal(Module + ".Device." + preset.Id, preset.Uri);
            // The gain is changed so that the Load below has something to restore.
            Assert.True(DeviceManager.Instance.Assign(gain.Uri, 5, true));
            WaitFor(() => !Equals(gain.Value, saved));

            // A load answers with the same preset uri; the value itself comes back asynchronously.
            Assert.Equal(preset.Uri, Preset(preset.Uri, PresetCommand.Load).Uri);
            WaitFor(() => Equals(gain.Value, saved));
        }

        [Fact]
        public void PresetsAreListedRenamedDescribedAndDeleted()
        {
            Connected();
            IPreset first = Preset(Module + ".System", PresetCommand.Save, "Evening");
            Preset(Module + ".System", PresetCommand.Save, "Morning");
            var list = (PresetList)Command(Module + ".System", RequestType.Preset, PresetCommand.List);
            Assert.Equal(new[] { "Evening", "Morning" }, list.Select(p => p.Name));
            // A second List returns the very same PresetList object, not an equal copy.
            Assert.Same(list, Command(Module + ".System", RequestType.Preset, PresetCommand.List));

            Assert.Equal("Night", Preset(first.Uri, PresetCommand.Rename, "Night").Name);
            string metadata = Preset(first.Uri, PresetCommand.Metadata).Metadata;
            // Metadata starts with the id and the new name, each followed by ",\n", and ends with
            // ",\n1.0".
            Assert.StartsWith(first.Id + ",\nNight,\n", metadata);
            Assert.EndsWith(",\n1.0", metadata);
            Preset(first.Uri, PresetCommand.Delete);

            // Asked again with true as the argument after the Delete, the list must drop the
            // deleted id and keep Morning.
            list = (PresetList)Command(Module + ".System", RequestType.Preset, PresetCommand.List, true);
            Assert.DoesNotContain(list, p => p.Id == first.Id);
            Assert.Contains(list, p => p.Name == "Morning");
        }

        [Fact]
        public void ClientReadThenWriteRestoresTheValues()
        {
            Connected();
            var label = Request<IParameterString>(Module + ".0.2", RequestType.Parameter);
            // ClientRead answers with the module's values as a byte array, which ClientWrite later
            // sends back.
            byte[] file = Assert.IsType<byte[]>(Command(Module, RequestType.Preset, PresetCommand.ClientRead));
            Assert.True(DeviceManager.Instance.Assign(label.Uri, "Changed"));
            WaitFor(() => Equals(label.Value, "Changed"));

            // A successful ClientWrite answers null; the label then returns to "Module A".
            Assert.Null(Command(Module, RequestType.Preset, PresetCommand.ClientWrite, file));
            WaitFor(() => Equals(label.Value, "Module A"));
        }

        [Fact]
        public void FactoryRecallRestoresTheDefault()
        {
            Connected();
            var mode = Request<IParameterEnum>(Module + ".0.1", RequestType.Parameter);
            // Enum value 2 reads back as "Auto"; after FactoryRecall the value reads "On".
            Assert.True(DeviceManager.Instance.Assign(mode.Uri, 2));
            WaitFor(() => mode.Value.ToString() == "Auto");

            // A successful method call answers null.
            Assert.Null(Command(Module, RequestType.Method, MethodCommand.FactoryRecall));
            WaitFor(() => mode.Value.ToString() == "On");
        }

        [Fact]
        public void PresetAndMethodCallsTheFrameRefusesAreAnsweredWithAnError()
        {
            Connected(Host + ":1.0.0");
            Connected();

            // Refusals come back in three shapes: a message string for loading a missing preset
            // id, a CcspError for bad ClientWrite bytes, and a plain string for a refused method.
            Assert.StartsWith("Failed to load the preset.", Command(Module + ".Device.999", RequestType.Preset, PresetCommand.Load) as string);
            Assert.IsType<CcspError>(Command(Module, RequestType.Preset, PresetCommand.ClientWrite, new byte[] { 1, 2, 3 }));
            Assert.Equal("Method call failed: FactoryRecall.", Command(Host + ":1.0.0", RequestType.Method, MethodCommand.FactoryRecall));
        }

        [Fact]
        public void AlarmRequestsBeforeTheTopologyOrOnAnInactiveDeviceAreAnsweredWithAnError()
        {
            Connected(Host + ":1.0.2");
            // Before any topology request, an alarm query fails with AlarmTopologyNotAvailable;
            // after it, an unknown alarm index gives AlarmNull.
            Assert.Equal(ErrorMessage.AlarmTopologyNotAvailable, Request<CcspError>(Host + ":1.0.2.1.1", RequestType.Alarm).Message);
            Topology(Host + ":1.0.2");
            Assert.Equal(ErrorMessage.AlarmNull, Request<CcspError>(Host + ":1.0.2.1.9", RequestType.Alarm).Message);
            try
            {
                // Marking the device inactive makes alarm queries fail; WaitFor polls because the
                // state change arrives asynchronously.
                _frame.Frame.Change("1.0.2", PropType.DEVSTATE, (int)DeviceState.Inactive);
                WaitFor(() => Request(Host + ":1.0.2.1.1", RequestType.Alarm) is CcspError);
                Assert.Equal(ErrorMessage.DeviceInactive, Request<CcspError>(Host + ":1.0.2", RequestType.AlarmTopology).Message);
            }
            finally
            {
                // Set back to Managed even when an assertion above fails.
                _frame.Frame.Ccsp.Set("1.0.2", PropType.DEVSTATE, (int)DeviceState.Managed, false);
            }
        }
    }
}
