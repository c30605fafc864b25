using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Containers
{
    /// <summary>
    /// Interaction logic for ConfigurationContainerView.xaml
    /// </summary>
    public partial class ConfigurationContainerView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigurationContainerView()
        {
            //Call to framework class to initialize controls
            InitializeComponent();
            // The tree highlights the selected device, the frame controller when none is chosen.
            var behavior = new SelectFrameControllerBehavior();
            BindingOperations.SetBinding(behavior, SelectDeviceTreeDeviceBehavior.SelectedDeviceProperty, new Binding("SelectedDevice") { Source = DataContext });
            behavior.Attach(DeviceTree);
        }
    }
}
