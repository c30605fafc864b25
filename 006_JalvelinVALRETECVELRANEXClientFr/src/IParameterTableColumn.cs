namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public interface IParameterTableColumn
    {
        ControlType PreferControlType { get; }
        string Id { get; }
        string Name { get; }
        string GroupName { get; }
    }
}
