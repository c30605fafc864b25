/*
 * Contract for a link styling provider. It supplies WPF bindings for link color, text, dash and
 * active state, a text brush and a tooltip template. It also returns, for each link, a hint object
 * whose Highlight call switches that link's emphasis on or off.
 */
using System.Windows.Data;
using System.Windows.Media;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Graph
{
    public interface IVisualizerLinkBindingProvider
    {
        Binding GetLinkColorBinding();
        Binding GetLinkTextBinding();
        Binding GetLinkDashBinding();
        Binding GetLinkActiveBinding();
        Brush GetLinkTextBrush();
        System.Windows.DataTemplate GetLinkToolTipTemplate();
        IVisulaizerLinkBrushHint GetLinkBrushHint(VisualizerNodeLinkData vizLink);
    }

    public interface IVisulaizerLinkBrushHint
    {
        void Highlight(bool value);
    }
}
