/*
 * Exported through MEF as an IShellModuleFactory so the shell can discover it; each Create call
 * returns a new ConfigurationContainerView, and the module is named "Configuration".
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Containers
{
    [Export(typeof (IShellModuleFactory))]
    public class ConfigurationViewFactory : IShellModuleFactory
    {
        public UserControl Create()
        {
            return new ConfigurationContainerView();
        }

        public string GetName()
        {
            return "Configuration";
        }
    }
}
