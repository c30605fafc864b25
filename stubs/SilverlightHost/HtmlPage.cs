// Stand-in for the Silverlight plug-in host's HTML bridge (System.Windows.Browser.HtmlPage).
// A WPF program has no hosting page: script calls are written to the trace and answer null;
// Navigate opens the address in the system's browser.
using System.Diagnostics;

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        private static readonly HtmlWindow _window = new HtmlWindow();

        public static HtmlWindow Window
        {
            get { return _window; }
        }
    }

    public sealed class HtmlWindow
    {
        internal HtmlWindow()
        {
        }

        public object Invoke(string name, params object[] args)
        {
            Trace.WriteLine(String.Format("HtmlPage.Window.Invoke({0}): no hosting page", name));
            return null;
        }

        public object Eval(string code)
        {
            Trace.WriteLine(String.Format("HtmlPage.Window.Eval({0}): no hosting page", code));
            return null;
        }

        public void Navigate(Uri navigateToUri, string target)
        {
            Process.Start(new ProcessStartInfo(navigateToUri.ToString()) { UseShellExecute = true });
        }
    }
}
