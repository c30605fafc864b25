/*
 * Supplies the logout screen as shell content: each Create call builds a new LogoutShellView for
 * the shell manager to show.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexLogonShell
{
    public class LogoutShellFactory : IShellContentFactory
    {
        public LogoutShellFactory()
        {
        }

        public System.Windows.Controls.UserControl Create()
        {
            return new LogoutShellView();
        }
    }
}
