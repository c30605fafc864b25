/*
 * Cycles the application's shell content through the login, main and logout screens. Each
 * LoadNextShellContent call builds the control named by NextShellContent from the matching factory
 * and advances the name to the next stage. It then hands the control to the OnLoadNextShellContent
 * callback. The factories are settable, so other content can be swapped in. The cycle starts at
 * LoginShell.
 */
using System.Windows.Controls;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.FlexShell;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexLogonShell
{
    public class ShellManager : IShellManagement
    {
        private string _nextShellContent = "LoginShell";

        public ShellManager()
        {
            LoginShellFactory = new LoginShellFactory();
            FlexShellFactory = new FlexShellFactory();
            LogoutShellFactory = new LogoutShellFactory();

        }

        public IShellContentFactory LoginShellFactory { get; set; }
        public IShellContentFactory FlexShellFactory { get; set; }
        public IShellContentFactory LogoutShellFactory { get; set; }
        public OnLoadShellContent OnLoadNextShellContent { get; set; }

        public string NextShellContent
        {
            get { return _nextShellContent; }
            set { _nextShellContent = value; }
        }

        public bool LoadNextShellContent()
        {
            UserControl shellcontent = null;

            // A name that matches none of the three branches leaves the content null and the name
            // unchanged. For example, after LogoutShell the name returns to LoginShell.
            if (_nextShellContent == "LoginShell")
            {
                shellcontent = LoginShellFactory.Create();
                _nextShellContent = "FlexShell";
            }
            else if (_nextShellContent == "FlexShell")
            {
                shellcontent = FlexShellFactory.Create();
                _nextShellContent = "LogoutShell";
            }
            else if (_nextShellContent == "LogoutShell")
            {
                shellcontent = LogoutShellFactory.Create();
                _nextShellContent = "LoginShell";
            }

            // With no callback registered, the created content is dropped, but the stage has still
            // advanced.
            if (OnLoadNextShellContent != null)
            {
                OnLoadNextShellContent(shellcontent);
            }

            return true;
        }
    }
}
