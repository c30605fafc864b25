/*
 * Puts the application into an abort state and shows a popup describing the failure. Constructing
 * an instance sets the static AbortApplication.State to Abort, so IsAborted reports true for every
 * caller until something sets it back. Display fills the popup's view model before showing it, and
 * TerminateAdapters shuts down the device adapters.
 */
using System;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexShell
{
    public class AbortApp
    {
        private AbortApplication _abortApplicatioinPopup;
        private AbortApplicationViewModel _abortApplicatioinPopupViewModel;

        public AbortApp()
        {
            // This is set before the popup is built, so the abort state holds even if building the
            // window throws.
            AbortApplication.State = AppState.Abort;

            _abortApplicatioinPopupViewModel = new AbortApplicationViewModel();
            _abortApplicatioinPopup = new AbortApplication
            {
                DataContext = _abortApplicatioinPopupViewModel
            };
        }

        public static bool IsAborted()
        {
            if (AbortApplication.State == AppState.Abort)
                return true;

            return false;
        }

        /// <param name="title"></param>
        /// <param name="summary"></param>
        /// <param name="message"></param>
        public void Display(String title, String summary, String message)
        {
            // The view model is filled before Show so the popup opens with the new text; setting
            // DetailMessage also decides whether the details button appears.
            _abortApplicatioinPopupViewModel.Title = title;
            _abortApplicatioinPopupViewModel.Summary = summary;
            _abortApplicatioinPopupViewModel.DetailMessage = message;

            _abortApplicatioinPopup.Show();
        }

        public void TerminateAdapters()
        {
            // Any exception is swallowed, so this method never throws; if Terminate fails, Clear
            // is skipped.
            try
            {
                DeviceManager.Instance.Terminate();
                DeviceManager.Instance.Adapters.Clear();
            }
            catch
            {
            }
        }
    }
}
