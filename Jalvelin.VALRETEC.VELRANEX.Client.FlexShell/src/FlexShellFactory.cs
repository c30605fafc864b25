/*
 * Exports, under the contract name "FlexShell", a factory that gives each caller a new
 * FlexShellView to use as shell content.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexShell
{
    using System.Windows.Controls;
    using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
    using System.ComponentModel.Composition;

    [Export("FlexShell", typeof(IShellContentFactory))]
    public class FlexShellFactory : IShellContentFactory
    {
        public UserControl Create()
        {
            return new FlexShellView();
        }
    }
}
