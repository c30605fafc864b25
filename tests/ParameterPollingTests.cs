/*
 * Registers a WeakTimeUpDelegate over a small Panel with ParameterPollingService. The callback
 * throws ObjectDisposedException on its second call, as a disposed panel does. The test checks
 * that polling comes in, then stops after that exception.
 */
using System;
using System.Threading;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Xunit;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Tests
{
    public class ParameterPollingTests
    {
        private sealed class Panel
        {
            public int Polls;
        }

        // As ParameterPanel's callback: a disposed panel throws ObjectDisposedException (here on the second call).
        private static void TimeToPoll(object target)
        {
            // Counts first and throws exactly on the second call, so any later call would push
            // Polls past 2.
            if (++((Panel)target).Polls == 2)
                throw new ObjectDisposedException("ParameterPanel");
        }

        [Fact]
        public void ADuePanelIsCalledEachIntervalUntilItIsDisposed()
        {
            var panel = new Panel();
            ParameterPollingService.Instance.RegisterForTimeToPollNotifications(new WeakTimeUpDelegate(panel, 1, TimeToPoll));
            Assert.True(SpinWait.SpinUntil(() => panel.Polls == 2, 5000));
            // Gives time for further polls; Polls staying at 2 shows the service dropped the
            // target after the exception.
            Thread.Sleep(2500);
            Assert.Equal(2, panel.Polls);
            // Keeps the weakly held panel alive, so the stop comes from the exception and not from
            // collection.
            GC.KeepAlive(panel);
        }
    }
}
