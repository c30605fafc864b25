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

	/// <summary>
	/// A string parameter edited with a list of suggested values (its Items).
	/// </summary>
	public interface IParameterDynamicStringList : IParameterString
	{
		/// <summary>
		/// Asks the device for the current list of values.
		/// </summary>
		ICommand QueryItemsCommand { get; }
	}
}
