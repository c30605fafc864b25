/*
 * Settings a parameter table view reads: the device, table URI, filter key, default group and path
 * prefix, flags for which regions, columns and controls are shown or enabled, and a way to close
 * the table.
 */
using System.Collections.Generic;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
	public interface IParameterTableViewContext
	{
		Framework.DeviceManagement.IDevice Device { get; }
		string ParameterTableUri { get; }
		IList<string> ParameterTableFilterKey { get; }
		string ParameterTableDefaultGroupName { get; }
		string ParameterTablePathPrefix { get; }
		bool IsShowTitleRegion { get; }
		bool IsShowKeyColumn { get; }
		bool IsTableViewOnly { get; }
		bool IsParameterControlEnabled { get; }
		bool IsFullAccessNoFavoritesModeEnabled { get; }

		void CloseTable();
	}
}
