using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces
{
    /// <summary>
    /// Receives the shell content that LoadNextShellContent created.
    /// </summary>
    public delegate void OnLoadShellContent(UserControl shellContent);

    /// <summary>
    /// Switches the application between its shells (login, main, logout).
    /// </summary>
    public interface IShellManagement
    {
        string NextShellContent { get; set; }
        OnLoadShellContent OnLoadNextShellContent { get; set; }
        bool LoadNextShellContent();
    }

    /// <summary>
    /// Creates the content of one shell.
    /// </summary>
    public interface IShellContentFactory
    {
        UserControl Create();
    }

    /// <summary>
    /// A message sent between shell parts: Command names the target, Data carries its argument.
    /// </summary>
    public interface IShellMessage
    {
        string Command { get; }
        object Data { get; }
    }
}
