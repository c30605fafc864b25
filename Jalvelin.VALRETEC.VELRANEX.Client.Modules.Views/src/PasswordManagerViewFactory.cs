using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services;
using System.Windows.Controls;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Views
{
    /// <summary>
    /// Creates a password manager view.
    /// </summary>
    public static class PasswordManagerViewFactory
    {
        /// <summary>
        /// Create a view for password manager.
        /// </summary>
        public static UserControl Create()
        {
            // Every call builds a new view, so each opening of the password panel gets a fresh
            // instance.
            return new PasswordManagerView();
        }
    }
}
