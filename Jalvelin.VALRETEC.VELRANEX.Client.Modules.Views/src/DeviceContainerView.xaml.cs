using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    /// <summary>
    /// Shows the frame or module view of the selected device (DeviceContainerViewModel).
    /// </summary>
    public partial class DeviceContainerView : UserControl
    {
        public DeviceContainerView()
        {
            InitializeComponent();
        }
    }
}
