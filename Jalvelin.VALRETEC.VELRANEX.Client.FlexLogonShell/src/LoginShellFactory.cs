using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexLogonShell
{
    /// <summary>
    /// Builds the sign-in screen; the shell manager calls Create each time the cycle reaches the
    /// login step.
    /// </summary>
    public class LoginShellFactory : IShellContentFactory
    {
        public System.Windows.Controls.UserControl Create()
        {
            return new LoginShellView();
        }
    }
}
