/*
 * Contract that filters link data and pairs secondary links with their main link.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph
{
    public interface IVisualizerSecondaryLinkFilter
    {
        bool Test(object linkData);
        bool IsMainLinkForSecondary(object linkData, object secondaryLinkData);
    }
}
