using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    /// <summary>
    /// The frame's view: its configuration and alarms tabs, the lock and help buttons.
    /// </summary>
    public partial class FrameDeviceContainerView : UserControl
    {
        public FrameDeviceContainerView()
        {
            InitializeComponent();
        }

        // The tab control itself is the command's parameter: the alarms tab is built when first shown.
        private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource == sender)
                ((FrameDeviceContainerViewModel)Resources["FrameDeviceContainerViewModel"]).TabSelectedCommand.Execute(sender);
        }
    }
}
