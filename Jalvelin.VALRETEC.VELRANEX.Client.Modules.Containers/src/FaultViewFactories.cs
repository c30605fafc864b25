using System.ComponentModel.Composition;
using System.Windows.Controls;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Containers
{
    /// <summary>
    /// The FlexShell's Active faults tab: the active alarms. Named as the start argument
    /// Tab=ActiveFaults names it, so the deep link selects it.
    /// </summary>
    [Export(typeof (IShellModuleFactory))]
    public class ActiveFaultsViewFactory : IShellModuleFactory
    {
        public UserControl Create()
        {
            return new ActiveAlarmView();
        }

        public string GetName()
        {
            return FlexInfo.GoToCommand.ActiveFaults;
        }
    }

    /// <summary>
    /// The FlexShell's Fault log tab: the events, by device or all. Named as the start argument
    /// Tab=FaultLog names it.
    /// </summary>
    [Export(typeof (IShellModuleFactory))]
    public class FaultLogViewFactory : IShellModuleFactory
    {
        public UserControl Create()
        {
            return new EventsView();
        }

        public string GetName()
        {
            return FlexInfo.GoToCommand.FaultLog;
        }
    }
}
