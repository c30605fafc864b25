/*
 * Exposes parsed parameter-location tokens, each key mapped to its list of values.
 */
using System.Collections.Generic;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
	public interface IDeviceParameterLocationInfo
	{
		IDictionary<string, IList<string>> TokenizedData { get; }
	}
}
