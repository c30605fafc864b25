/*
 * Describes a folder shown in a parameter view: its name, nesting level and underlying
 * ParameterFolder.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.CommonViews
{
	public interface IParameterControlViewFolder
	{
		string Name { get; }
		int Level { get; }
		ParameterFolder ParameterFolder { get; }
	}
}
