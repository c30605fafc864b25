/*
 * Contract that supplies the data templates for nodes, and for inline nodes chosen per node data.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph
{
    public interface IVisualizerSymbolProvider
    {
        DataTemplate GetNodeTemplate();
        DataTemplate GetInlineNodeTemplate(object nodeData);
    }
}
