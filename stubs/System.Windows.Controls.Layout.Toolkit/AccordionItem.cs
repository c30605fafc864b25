// Stand-in for the Silverlight Toolkit's AccordionItem (System.Windows.Controls.Layout.Toolkit),
// which WPF lacks: a headered item holding one content; it shows its header above its content, as
// WPF's HeaderedContentControl does.
namespace System.Windows.Controls
{
    public class AccordionItem : HeaderedContentControl
    {
    }
}
