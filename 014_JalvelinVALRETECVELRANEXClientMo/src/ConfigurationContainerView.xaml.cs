using System.Windows.Controls;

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
        }
    }
}
