using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    /// <summary>
    /// The frame's general view: its parameter tree and panel, and saving the favourites.
    /// </summary>
    public partial class FrameDeviceGeneralView : UserControl
    {
        public FrameDeviceGeneralView()
        {
            InitializeComponent();
        }
    }
}
