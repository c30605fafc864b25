/*
 * Code-behind for a WPF user control whose constructor only builds its XAML-defined content.
 */
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    public partial class FrameDeviceConfigurationContainerView : UserControl
    {
        public FrameDeviceConfigurationContainerView()
        {
            InitializeComponent();
        }
    }
}
