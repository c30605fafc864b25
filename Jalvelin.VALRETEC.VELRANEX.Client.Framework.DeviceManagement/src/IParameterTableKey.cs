namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// A table cell that holds the row's key; its Value is a ParameterTableKeyItemList.
    /// </summary>
    public interface IParameterTableKey : IParameter
    {
    }
}
