using System.Windows.Input;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
	public interface IParameterString : IParameter
	{
    	/// <summary>
    	/// The command run when the hyperlink button is clicked.
    	/// </summary>
    	ICommand ClickHyperlinkButtonCommand { get; }
	}
}
