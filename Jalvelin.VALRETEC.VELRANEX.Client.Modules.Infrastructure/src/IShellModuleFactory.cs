using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure
{
    /// <summary>
    /// A module of the FlexShell, exported to MEF: the shell shows each as a tab named GetName().
    /// </summary>
    public interface IShellModuleFactory
    {
        UserControl Create();
        string GetName();
    }
}
