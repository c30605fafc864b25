namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
	/// <summary>
	/// Where a device's parameters are: a table (ITableParameterInfo) or a folder branch
	/// (IBranchParameterInfo).
	/// </summary>
	public interface IParameterInfo
	{
	}
}
