// Stand-in for the Silverlight Toolkit's AccordionItem (System.Windows.Controls.Layout.Toolkit),
// which WPF lacks: a headered item holding one content; it shows its header above its content,
// which fills the space under the header (Themes/Generic.xaml).
namespace System.Windows.Controls
{
    public class AccordionItem : HeaderedContentControl
    {
        static AccordionItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AccordionItem), new FrameworkPropertyMetadata(typeof(AccordionItem)));
        }
    }
}
