/*
 * Declares the alarm configuration contract: a query for the alarm of the device at a given URI,
 * and a method that attaches the ConfigureAlarmView to work with.
 */
using System.Windows.Threading;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.SharedControls;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews.Tasks;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
	public interface IConfigureAlarms
	{
		void QueryDeviceAlarm(string deviceUri);
		void SetView(ConfigureAlarmView view);
	}
}
