/*
 * Declares nine named detail panels, from Upgrade to Tree, for configuring a frame device.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    public enum FrameDeviceConfigurationDetailPanel
    {
        Upgrade,
        License,
        Password,
        Connections,
        General,
        Status,
        Control,
        Redundancy,
        Tree
    }
}
