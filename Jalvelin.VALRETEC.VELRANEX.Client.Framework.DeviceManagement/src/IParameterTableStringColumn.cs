/*
 * A table column that adds a WebLinkInfo string to the base column.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public interface IParameterTableStringColumn : IParameterTableColumn
    {
        string WebLinkInfo { get; }
    }
}
