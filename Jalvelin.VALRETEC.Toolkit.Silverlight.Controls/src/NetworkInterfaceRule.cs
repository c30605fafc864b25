namespace Jalvelin.VALRETEC.Toolkit.Silverlight.Controls
{
    /// <summary>
    /// What an IP address control holds, which sets the ranges its octets may take: NONE and
    /// SUBNET allow 0 to 255 in every octet, IP and GATEWAY narrow the first to 1 to 223.
    /// </summary>
    public enum NetworkInterfaceRule
    {
        NONE,
        IP,
        SUBNET,
        GATEWAY
    }
}
