/*
 * Context for a device parameter view whose content is chosen by one IParameterInfo location, such
 * as a branch or a table.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
	public interface IParameterControlViewPathContext : IParameterControlViewContext, IDeviceContext
	{
		IParameterInfo ParameterLocation { get; }
	}
}
