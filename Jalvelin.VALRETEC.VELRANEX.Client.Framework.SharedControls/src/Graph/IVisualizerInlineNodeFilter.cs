/*
 * Contract deciding, per node data object, whether a node is treated as inline.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph
{
    public interface IVisualizerInlineNodeFilter
    {
        bool Test(object nodeData);
    }
}
