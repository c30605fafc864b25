/*
 * A table column that adds an array of Labels to the base column.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public interface IParameterTableEnumColumn : IParameterTableColumn
    {
        string[] Labels { get; }
    }
}
