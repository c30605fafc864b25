/*
 * Switches the shell's content between a login screen and the main shell, alternating on each call
 * to LoadNextShellContent. It is exported through MEF as IShellManagement. Both factories are
 * imported by contract name and must be composed before the first load.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexApplication
{
    [Export(typeof(IShellManagement))]
    public class ShellManager : IShellManagement
    {
        /// <summary>
        /// Starting at LoginShell means the first load creates the login content.
        /// </summary>
        private string _nextShellContent = "LoginShell";

        [Import("LoginShell", typeof(IShellContentFactory))]
        public IShellContentFactory LoginShellFactory { get; set; }

        [Import("FlexShell", typeof(IShellContentFactory))]
        public IShellContentFactory FlexShellFactory { get; set; }

        public OnLoadShellContent OnLoadNextShellContent { get; set; }

        public string NextShellContent
        {
            get { return _nextShellContent; }
            set
            {
                _nextShellContent = value;
            }
        }

        public bool LoadNextShellContent()
        {
            UserControl shell = null;
            // Each branch also queues the other shell, giving LoginShell, FlexShell, LoginShell
            // and so on. A value matching neither name leaves shell null and the queued name
            // unchanged.
            if (_nextShellContent == "LoginShell")
            {
                shell = LoginShellFactory.Create();
                _nextShellContent = "FlexShell";
            }
            else if (_nextShellContent == "FlexShell")
            {
                shell = FlexShellFactory.Create();
                _nextShellContent = "LoginShell";
            }

            // The callback gets the new content, or null for an unknown name; the method returns
            // true either way.
            if (OnLoadNextShellContent != null)
            { OnLoadNextShellContent(shell); }

            return true;
        }
    }
}
