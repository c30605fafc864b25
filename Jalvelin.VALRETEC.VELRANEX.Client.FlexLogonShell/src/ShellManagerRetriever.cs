/*
 * Provides one process-wide shell manager, created on first request. The lock stops concurrent
 * first calls from each building their own instance, so every caller shares the same shell stage.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexLogonShell
{
    public class ShellManagerRetriever
    {
        private static readonly object _padlock = new object();
        private static IShellManagement _shellManager = null;

        public static IShellManagement ShellManager
        {
            get
            {
                lock (_padlock)
                {
                    if (_shellManager == null)
                        _shellManager = new ShellManager();
                    return _shellManager;
                }
            }
        }

    }
}
