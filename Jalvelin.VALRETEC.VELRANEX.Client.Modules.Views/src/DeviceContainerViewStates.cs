/*
 * Declares four named states for a device container view, the last being None.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    public enum DeviceContainerViewStates
    {
        LoadedView,
        Information,
        Start,
        None
    }
}
