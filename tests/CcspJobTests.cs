/*
 * Runs the CCSP adapter through the DeviceManager singleton against one FrameStandIn, which is
 * shared by every test class in the CcspFrame collection. Each test registers a new CcspAdapter as
 * the only adapter, and the manager is terminated once the test ends. Request submits a
 * RequestContext whose callback completes a TaskCompletionSource, then blocks for up to five
 * seconds for the first answer. Connected connects, runs system discovery and queries the device,
 * in that order, before any parameter query. Table rows, value changes and polls arrive later, so
 * those results are awaited with WaitFor instead of being read at once.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Frame;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Xunit;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    /// <summary>
    /// The frame stand-in, started once for the CCSP tests.
    /// </summary>
    public sealed class CcspFrameFixture : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format is 32 hex digits with no hyphens, so each fixture instance gets a
        /// folder name of its own under the temp path.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "ccsp-frame-" + Guid.NewGuid().ToString("N"));
        public readonly FrameStandIn Frame;

        public CcspFrameFixture()
        {
            // The folder is created before the frame that is given it is constructed and started.
            Directory.CreateDirectory(Folder);
            Frame = new FrameStandIn(IPAddress.Loopback, Folder, 18093);
            Frame.Start();
        }

        public void Dispose()
        {
            // The frame is disposed first, so it has stopped before the folder and all its
            // contents are deleted recursively.
            Frame.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// xUnit links this name to every [Collection("CcspFrame")] class and creates one
    /// CcspFrameFixture for all of them. Tests in one collection do not run in parallel, and that
    /// matters here because DeviceManager.Instance is shared.
    /// </summary>
    [CollectionDefinition("CcspFrame")]
    public class CcspFrameCollection : ICollectionFixture<CcspFrameFixture> { }

    /// <summary>
    /// The tests on the frame stand-in through DeviceManager with the CcspAdapter registered as the
    /// program does. Each test gets a new adapter, so nothing is cached between tests.
    /// </summary>
    public abstract class CcspFrameTests : IDisposable
    {
        protected readonly CcspFrameFixture _frame;

        protected CcspFrameTests(CcspFrameFixture frame)
        {
            _frame = frame;
            // Clearing first drops any adapter left by another test, so the CCSP adapter is the
            // only one registered, under DeviceType.Ccsp.
            DeviceManager.Instance.Adapters.Clear();
            DeviceManager.Instance.Adapters[DeviceManager.DeviceType.Ccsp] = new CcspAdapter(4517);
        }

        public void Dispose()
        {
            // The manager is terminated while the adapter is still registered, and then the map is
            // emptied so the next constructor starts clean.
            DeviceManager.Instance.Terminate();
            DeviceManager.Instance.Adapters.Clear();
        }
    }

    /// <summary>
    /// Discovery, device and parameter queries, value changes and polls, against the frame.
    /// </summary>
    [Collection("CcspFrame")]
    public class CcspJobTests : CcspFrameTests
    {
        public const string Host = "127.0.0.1";
        /// <summary>
        /// URIs are the host, a colon and a dotted device path. Discovery shows 1.0.0 as the
        /// controller and 1.0.1 and 1.0.2 as the two modules, so Module is the first module.
        /// </summary>
        public const string Module = Host + ":1.0.1";

        public CcspJobTests(CcspFrameFixture frame) : base(frame)
        {
        }

        public static object Request(string uri, RequestType type, object arg1 = null)
        {
            var answer = new TaskCompletionSource<object>();
            // TrySetResult keeps only the first answer. Later callbacks for the same request
            // return false instead of throwing.
            DeviceManager.Instance.Request(new RequestContext(new RequestArguments(uri, type, arg1), (ra, obj, token) => answer.TrySetResult(obj)));
            // Wait returns false on timeout, and the assertion message then names the request type
            // and URI that got no answer.
            Assert.True(answer.Task.Wait(5000), "no answer to " + type + " " + uri);
            return answer.Task.Result;
        }

        public static T Request<T>(string uri, RequestType type, object arg1 = null)
        {
            object result = Request(uri, type, arg1);
            // If the answer has another type, for example a CcspError, the test fails here with an
            // assertion instead of an invalid cast.
            Assert.IsAssignableFrom<T>(result);
            return (T)result;
        }

        /// <summary>
        /// Connects, discovers the system and queries the module, as the program does before it
        /// asks for a device's parameters.
        /// </summary>
        public static IDevice Connected(string device = Module)
        {
            Assert.True(Request<IConnection>(Host, RequestType.Connect).IsConnected);
            // The tree is not inspected here; the call only waits for discovery to finish before
            // the device query.
            Request<SystemTreeMonitor>(Host + ":1", RequestType.System);
            return Request<IDevice>(device, RequestType.Device);
        }

        /// <summary>
        /// Waits until the condition holds, or fails after a few seconds.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            Assert.True(SpinWait(condition), "condition not met in time");
        }

        private static bool SpinWait(Func<bool> condition)
        {
            // SpinUntil returns false if the condition is still false after 5000 ms.
            return System.Threading.SpinWait.SpinUntil(condition, 5000);
        }

        [Fact]
        public void SystemDiscoveryBuildsTheFrameWithControllerAndModules()
        {
            Assert.True(Request<IConnection>(Host, RequestType.Connect).IsConnected);
            // The root of the discovered tree is the frame controller at path 1.0.0 with object id
            // 0. The modules are its children.
            TreeNode<IDevice> frame = Request<SystemTreeMonitor>(Host + ":1", RequestType.System).Tree;

            Assert.Equal(Host + ":1.0.0", frame.Value.Uri);
            Assert.Equal(0, frame.Value.ObjectId);
            Assert.Equal("Frame Controller", frame.Value.Name);
            // Children come in slot order: slot 1 is Module A with product id 7, and slot 2 is
            // Module B with product id 8.
            Assert.Equal(new[] { Host + ":1.0.1", Host + ":1.0.2" }, frame.Children.Select(c => c.Value.Uri));
            Assert.Equal(new[] { "Module A", "Module B" }, frame.Children.Select(c => c.Value.Name));
            Assert.Equal(new[] { 7, 8 }, frame.Children.Select(c => c.Value.ProductId));
        }

        [Fact]
        public void SystemDiscoveryWithoutTopologyIsAnsweredAndTheNextOneRuns()
        {
            // Not connected: the root query cannot be sent.
            Assert.Null(Request<SystemTreeMonitor>(Host + ":1", RequestType.System).Tree);
            // Connecting only after the failed query shows that the failure did not block the
            // queue. The last line shows a valid discovery still runs after two failed ones.
            Assert.True(Request<IConnection>(Host, RequestType.Connect).IsConnected);
            // A module has no system topology: the frame answers with an error.
            Assert.Null(Request<SystemTreeMonitor>(Host + ":1.0.1", RequestType.System).Tree);
            Assert.Equal(Host + ":1.0.0", Request<SystemTreeMonitor>(Host + ":1", RequestType.System).Tree.Value.Uri);
        }

        [Fact]
        public void DeviceQueryAnswersTheDeviceWithItsPropertiesAndState()
        {
            IDevice device = Connected();

            Assert.Equal(DeviceState.Managed, device.State);
            Assert.Equal("Module A", device.Name);
            // DisplayName joins the slot and the name, giving "Slot 01 - Module A" for slot 1.
            Assert.Equal("Slot 01 - Module A", device.DisplayName);
            Assert.Equal("1.4", device.Version);
            Assert.Equal("http://127.0.0.1/help", device.PropertyMap[BindingDictionary.Device.HelpPath]);
            // Asking again gives back the very same IDevice instance, not a copy.
            Assert.Same(device, Request(Module, RequestType.Device));
        }

        [Fact]
        public void ParameterTreeHasTheDevicesFolders()
        {
            IDevice device = Connected();
            // The display name goes in as arg1 and comes back as the root folder's name.
            var tree = Request<TreeNode<ParameterFolder>>(Module, RequestType.ParameterTree, (object)device.DisplayName);

            Assert.Equal(device.DisplayName, tree.Value.Name);
            Assert.Equal(new[] { "Settings", "Inputs" }, tree.Children.Select(c => c.Value.Name));
            // Each folder lists parameter URIs, formed as the module URI plus ".0.n": Settings
            // holds 0.0 to 0.2 and Inputs holds the table at 0.3.
            Assert.Equal(new[] { Module + ".0.0", Module + ".0.1", Module + ".0.2" }, tree.Children[0].Value.UriList);
            Assert.Equal(new[] { Module + ".0.3" }, tree.Children[1].Value.UriList);
            Assert.True(tree.Children.All(c => c.Value.IsVisible));
        }

        [Fact]
        public void RangeEnumAndStringParametersAreRead()
        {
            Connected();
            // The concrete kind of parameter shows in which interface the answer implements:
            // range, enum or string.
            var range = Request<IParameterRange>(Module + ".0.0", RequestType.Parameter);
            var mode = Request<IParameterEnum>(Module + ".0.1", RequestType.Parameter);
            var label = Request<IParameterString>(Module + ".0.2", RequestType.Parameter);

            Assert.Equal("Gain", range.Name);
            // The value 10 lies inside the range from -20 to 100.
            Assert.Equal(10, range.Value);
            Assert.Equal(-20, range.Minimum);
            Assert.Equal(100, range.Maximum);
            Assert.True(range.IsVisible && range.IsEnabled && !range.IsReadOnly);
            Assert.Equal("Mode", mode.Name);
            Assert.Equal(new[] { "Off", "On", "Auto" }, mode.Items.Select(i => i.ToString()));
            Assert.Equal("On", mode.Value.ToString());
            Assert.Equal("Module A", label.Value);
        }

        [Fact]
        public void TableParameterHasColumnsRowsAndCells()
        {
            Connected();
            var table = Request<IParameterTable>(Module + ".0.3", RequestType.Parameter);

            Assert.Equal(new[] { "Input", "Level", "State", "Source" }, table.Columns.Select(c => c.Name));
            Assert.IsAssignableFrom<IParameterTableKeyColumn>(table.Columns.First());
            Assert.Equal(new[] { "Off", "On", "Auto" }, ((IParameterTableEnumColumn)table.Columns.ElementAt(2)).Labels);
            // Rows arrive after the table itself is answered, so the test waits until all three
            // are present before it reads them.
            WaitFor(() => table.Rows.Count() == 3);
            IParameterTableRow row = table.Rows.Single(r => r.RowId == 3);
            // Cells are keyed by column index as a string: "1" is Level, "2" is State and "3" is
            // Source. Row 3 holds 30, "Off" and "Source 3".
            Assert.Equal(30, row.Parameters["1"].Value);
            Assert.Equal("Source 3", row.Parameters["3"].Value);
            Assert.Equal("Off", row.Parameters["2"].Value.ToString());
            Assert.Equal("Input details", table.ChildTableInfoList.Single().Name);
        }

        [Fact]
        public void ATableWithNoRowsCompletesAndCanBeQueriedAgain()
        {
            Connected(Host + ":1.0.2");
            // This edits the frame's own row topology data for table 1.0.2.0.4 in place, and
            // Array.Clear zeroes every byte of it.
            byte[] rows = _frame.Frame.Ccsp.Invoke("1.0.2.0.4", PropType.TABLE_ROW_TOPOLOGY)[0];
            Array.Clear(rows);
            try
            {
                Assert.Empty(Request<IParameterTable>(Host + ":1.0.2.0.4", RequestType.Parameter).Rows);
                // The second query, with true as arg1, must also complete with no rows rather than
                // hang.
                Assert.Empty(Request<IParameterTable>(Host + ":1.0.2.0.4", RequestType.Parameter, true).Rows);
            }
            finally
            {
                // The frame is shared by the whole collection, so the first two bytes are written
                // back to 1 even when an assertion fails.
                rows[0] = rows[1] = 1;
            }
        }

        [Fact]
        public void AParameterTheFrameDoesNotHaveIsAnsweredWithAnError()
        {
            Connected();
            // The error comes back as a CcspError answer, not as an exception. The untyped Request
            // is used so that the error object reaches the assertion.
            Assert.IsType<CcspError>(Request(Module + ".0.9", RequestType.Parameter));
        }

        [Fact]
        public void ADeviceQueryOfAnEmptySlotIsAnsweredWithAnErrorAndLaterQueriesStillAnswer()
        {
            Connected();
            // Slot 7 holds no module. The query that follows, on slot 2, shows the adapter still
            // answers after the error.
            Assert.IsType<CcspError>(Request(Host + ":1.0.7", RequestType.Device));
            Assert.Equal("Module B", Request<IDevice>(Host + ":1.0.2", RequestType.Device).Name);
        }

        [Fact]
        public void ChangeAndAdjustValueCommandsAssignAbsoluteAndRelativeAndComeBackAsUpdates()
        {
            // The values changed here belong to the second module, whose parameters the read tests
            // on Module do not check.
            Connected(Host + ":1.0.2");
            var range = Request<IParameterRange>(Host + ":1.0.2.0.0", RequestType.Parameter);
            var label = Request<IParameterString>(Host + ":1.0.2.0.2", RequestType.Parameter);
            var mode = Request<IParameterEnum>(Host + ":1.0.2.0.1", RequestType.Parameter);

            // Commands only send the change. The local value moves when the frame's update comes
            // back, so each step waits for it.
            mode.ChangeValueCommand.Execute(mode.Items.Single(i => i.ToString() == "Auto"));
            WaitFor(() => mode.Value.ToString() == "Auto");
            range.ChangeValueCommand.Execute(42);
            WaitFor(() => Equals(range.Value, 42));
            range.AdjustValueCommand.Execute(0);
            // From 42, AdjustValueCommand.Execute(0) is expected to leave the value at 43.
            WaitFor(() => Equals(range.Value, 43));
            label.ChangeValueCommand.Execute("Studio");
            WaitFor(() => Equals(label.Value, "Studio"));
            // The frame's own stored INTVALUE is read directly, which shows the change reached the
            // frame and was not only applied locally.
            Assert.Equal(43, _frame.Frame.Ccsp.Query("1.0.2.0.0")[PropType.INTVALUE]);
        }

        [Fact]
        public void PollReadsAValueTheFrameChanged()
        {
            Connected(Host + ":1.0.0");
            var range = Request<IParameterRange>(Host + ":1.0.0.0.0", RequestType.Parameter);
            // The value is changed on the frame side only, so the adapter learns of it only
            // through the poll.
            _frame.Frame.Ccsp.Set("1.0.0.0.0", PropType.INTVALUE, 77, false);

            // Poll returning true means the poll was accepted. The new value 77 arrives
            // afterwards, so the test waits for it.
            Assert.True(DeviceManager.Instance.Poll(range.Uri, null));
            WaitFor(() => Equals(range.Value, 77));
        }
    }
}
