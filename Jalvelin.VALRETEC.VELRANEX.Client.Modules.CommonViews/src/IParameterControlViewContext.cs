using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
	/// <summary>
	/// What a parameter control view is opened with: the device, and as a list or path context
	/// where its parameters are.
	/// </summary>
	public interface IParameterControlViewContext : IDeviceContext
	{
	}
}
