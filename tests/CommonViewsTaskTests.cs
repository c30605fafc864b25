using System.Collections.Generic;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews.Tasks;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Xunit;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    /// <summary>
    /// The views' workflow tasks through DeviceManager against the frame stand-in.
    /// </summary>
    [Collection("CcspFrame")]
    public class CommonViewsTaskTests : CcspFrameTests
    {

        public CommonViewsTaskTests(CcspFrameFixture frame) : base(frame)
        {
        }

        private static void Run(params IWorkflowTask[] tasks)
        {
            bool ended = false;
            var executer = new BasicSequentialWorkflowExecuter();
            executer.Completed += (s, e) => ended = true;
            executer.StartTasks(new List<IWorkflowTask>(tasks));
            CcspJobTests.WaitFor(() => ended);
        }

        [Fact]
        public void QueryDeviceThenItsTopologyCompleteWithTheDeviceAndItsFolders()
        {
            CcspJobTests.Connected();
            var device = new QueryDeviceTask(CcspJobTests.Module);
            var topology = new QueryUiTopologyTask(device);
            Run(device, topology);

            Assert.Equal("Module A", ((IDevice)device.Result).Name);
            Assert.Equal("Settings", ((TreeNode<ParameterFolder>)topology.Result).Children[0].Value.Name);
        }
    }
}
