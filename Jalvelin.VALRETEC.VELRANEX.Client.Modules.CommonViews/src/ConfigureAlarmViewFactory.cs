using System.Windows.Controls;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
    /// <summary>
    /// The ConfigureAlarmView factory class.
    /// </summary>
    public static class ConfigureAlarmViewFactory
    {
        /// <summary>
        /// A ConfigureAlarmView for the context's device, its alarms queried at once.
        /// </summary>
        public static UserControl Create(IDeviceContext context)
        {
            ConfigureAlarmView view = new ConfigureAlarmView();
            IConfigureAlarms configureAlarms = new ConfigureAlarmViewModel();
            configureAlarms.SetView(view);
            configureAlarms.QueryDeviceAlarm(context.Device.Uri);
            return view;
        }
    }
}
