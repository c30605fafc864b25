namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public interface IParameterTableColumn
    {
        ControlType PreferControlType { get; }
        string Id { get; }
        string Name { get; }
        string GroupName { get; }
        /// <summary>
        /// Whether the column is shown; the CCSP model hides none, so the default is true.
        /// </summary>
        bool IsVisible { get { return true; } }
    }
}
