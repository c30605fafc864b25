/*
 * Location info for table parameters: table ID, key list, group name, and whether a single row is
 * meant.
 */
using System.Collections.Generic;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
	public interface ITableParameterInfo : IParameterInfo
	{
		string TableID { get; }
		IList<string> Key { get; }
		string GroupName { get; }
		bool SingleRow { get; }
	}
}
