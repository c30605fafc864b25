/*
 * Extends the path context with a header-visibility flag and a table path string.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
	public interface IParameterControlViewPathNavigationContext : IParameterControlViewPathContext, IParameterControlViewContext
	{
		bool CanShowHeader { get; }
		string TablePath { get; }
	}
}
