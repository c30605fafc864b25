/*
 * Pairs a read-only name with a WPF UserControl that a caller can show as the view.
 */
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    public interface ISwitchableParameterControlView
    {
        string Name { get; }
        UserControl View { get; }
    }
}
