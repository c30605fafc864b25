/*
 * Puts the application into an aborted state, shows a popup explaining why, and can shut down the
 * device adapters. Creating an AbortApp sets the shared AbortApplication.State to Desktop, which
 * is the value IsAborted checks. From then on, IsAborted returns true unless other code changes
 * that state.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.CommonShell;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Abort
{
    public class AbortApp
    {
        AbortApplication _abortApplicatioinPopup;
        AbortApplicationViewModel _abortApplicatioinPopupViewModel;
        public AbortApp()
        {
            AbortApplication.State = AppState.Desktop;
            _abortApplicatioinPopupViewModel = new AbortApplicationViewModel();
            _abortApplicatioinPopup = new AbortApplication { DataContext = _abortApplicatioinPopupViewModel };
        }

        public static bool IsAborted()
        {
            return (AbortApplication.State == AppState.Desktop);
        }

        public void Display(string title, string summary, string message)
        {
            _abortApplicatioinPopupViewModel.Title = title;
            _abortApplicatioinPopupViewModel.Summary = summary;
            _abortApplicatioinPopupViewModel.DetailMessage = message;
            // The view model is filled in before Show, so the popup opens with the new title,
            // summary and detail.
            _abortApplicatioinPopup.Show();
        }

        public void TerminateAdapters()
        {
            // Any exception is swallowed; if Terminate throws, Clear is skipped and the adapters
            // stay listed.
            try
            {
                DeviceManager.Instance.Terminate();
                DeviceManager.Instance.Adapters.Clear();
            }
            catch
            { }
        }
    }
}
