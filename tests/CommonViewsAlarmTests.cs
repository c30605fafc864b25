/*
 * Checks ConfigureAlarmViewModel against 25 in-memory alarms: pages of ten, hiding of hidden
 * alarms unless ShowAll is set, active-first sorting and a case-insensitive name filter. TestAlarm
 * is a plain property bag.
 */
using System.ComponentModel;
using System.Linq;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews;
using Xunit;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    /// <summary>
    /// The configure-alarms view model's filter, sort and paging rules.
    /// </summary>
    public class CommonViewsAlarmTests
    {
        private sealed class TestAlarm : IAlarm
        {
            /// <summary>
            /// Empty add and remove let the model subscribe with no effect; the event never fires.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
            public string Uri { get; set; }
            public string Name { get; set; }
            public bool Active { get; set; }
            public bool Hidden { get; set; }
            public int Id { get; set; }
            public IDevice Device { get; set; }
            public object AlarmRowColor { get; set; }
            public bool PriorityOrErrorLevelChanged { get; set; }
            public AlarmLevel ErrorLevel { get; set; }
            public int Count { get; set; }
            public string Data { get; set; }
            public string TimeIssued { get; set; }
            public int Priority { get; set; }
            public double Trigger { get; set; }
            public double Clear { get; set; }
            public bool Disable { get; set; }
            public int DisableInt { get; set; }
            public bool Acknowledge { get; set; }
            public bool Mute { get; set; }
        }

        private static string[] Names(ConfigureAlarmViewModel model)
        {
            return model.Alarms.Select(a => a.Alarm.Name).ToArray();
        }

        [Fact]
        public void AlarmsArePagedFilteredByNameAndSortedActiveFirst()
        {
            var model = new ConfigureAlarmViewModel();
            // Multiples of 5 are named "Temp n" and all others "Fan n"; only 24 is active and only
            // 2 is hidden.
            model.SetAlarms(Enumerable.Range(1, 25).Select(i => new TestAlarm
            {
                Uri = "a" + i, Name = (i % 5 == 0 ? "Temp " : "Fan ") + i, Active = i == 24, Hidden = i == 2
            }));

            // 24 visible alarms make pages of 10, 10 and 4. Fan 2 is hidden, so page 1 runs 1, 3,
            // …, 11, and Fan 11 is tenth.
            Assert.Equal(new[] { 1, 2, 3 }, model.Pages);
            Assert.Equal("Fan 1", Names(model)[0]);
            Assert.Equal("Fan 11", Names(model)[9]);
            model.CurrentPage = 3;
            Assert.Equal(new[] { "Fan 22", "Fan 23", "Fan 24", "Temp 25" }, Names(model));

            // With ShowAll the hidden Fan 2 counts too; 25 alarms put 21 to 25 on page 3.
            model.ShowAll = true;
            Assert.Equal(new[] { "Fan 21", "Fan 22", "Fan 23", "Fan 24", "Temp 25" }, Names(model));
            // Active-first lifts Fan 24 to the top of page 1, which pushes Temp 20 onto page 3.
            model.SortAllByActive = true;
            Assert.Equal(new[] { "Temp 20", "Fan 21", "Fan 22", "Fan 23", "Temp 25" }, Names(model));
            model.CurrentPage = 1;
            Assert.Equal(new[] { "Fan 24", "Fan 1", "Fan 2" }, Names(model).Take(3));

            model.CurrentPage = 3;
            // Lower-case "temp" matches "Temp". The five matches fit on one page, and the model
            // shows them although page 3 was selected.
            model.NameFilter = "temp";
            Assert.Equal(new[] { 1 }, model.Pages);
            Assert.Equal(new[] { "Temp 5", "Temp 10", "Temp 15", "Temp 20", "Temp 25" }, Names(model));
        }
    }
}
