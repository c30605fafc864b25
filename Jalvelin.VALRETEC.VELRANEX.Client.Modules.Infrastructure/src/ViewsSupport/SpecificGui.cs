namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure
{
    // The device-specific views' descriptions: the frame configuration view model keeps private
    // implementations of these; nothing reads them through the interfaces yet.
    public interface IParameterDescription
    {
    }

    public interface ISpecifcGuiTableRow
    {
    }

    public interface IParameterGroup
    {
    }

    public interface IFunctionGroup
    {
    }

    public interface ISpecificGuiViewContext
    {
    }

    public enum CustomSpecificGuiType
    {
    }
}
