using System;
using System.Windows.Browser;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure
{
    /// <summary>
    /// Opens a device's help page in a new browser window; a relative path is served by the frame.
    /// </summary>
    public static class HelpManager
    {
        public static void ShowHelpPopup(string helpPath)
        {
            if (String.IsNullOrEmpty(helpPath))
                return;
            HtmlPage.Window.Navigate(new Uri(new Uri("http://" + HostFrameInfo.Instance.FrameUri + "/"), helpPath), "_blank");
        }
    }
}
