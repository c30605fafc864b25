/*
 * Declares four named states: a loaded view and three device conditions.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    public enum ModuleDeviceContainerViewStates
    {
        LoadedView,
        DeviceAvailable,
        DeviceUnavailable,
        DeviceFailsafe
    }
}
