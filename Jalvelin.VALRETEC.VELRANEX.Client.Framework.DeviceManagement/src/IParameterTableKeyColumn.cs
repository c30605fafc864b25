namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// A table column whose cells are the row keys.
    /// </summary>
    public interface IParameterTableKeyColumn : IParameterTableColumn
    {
    }
}
