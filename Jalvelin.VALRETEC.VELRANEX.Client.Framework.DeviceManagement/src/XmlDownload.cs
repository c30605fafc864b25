using System;
using System.Net;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// Download the paramters in the version.xml from the device
    /// </summary>
    public class XmlDownload : IDisposable
    {
        /// <summary>
        /// This field is set to null by Dispose, and the _disposed flag guards every later use.
        /// </summary>
        private WebClient _webClient;
        /// <summary>
        /// This holds the caller's callback for the one download in flight. It is cleared after
        /// completion and on Dispose.
        /// </summary>
        private Action<XmlDownload, String, Exception> _callback;
        private Boolean _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlDownload" /> class.
        /// </summary>
        public XmlDownload()
        {
            _webClient = new WebClient();
        }

        /// <summary>
        /// Save the Uri and callback by Async way, and access the device.
        /// </summary>
        /// <param name="uri">URI of the versions.xml document.</param>
        /// <param name="callback">The callback invoked when the download completes.</param>
        /// <returns>True is downloading message is sent, else is fail.</returns>
        public bool Execute(String uri, Action<XmlDownload, String, Exception> callback)
        {
            // After Dispose the WebClient reference is null, so the object cannot be reused and
            // this throws instead.
            if (_disposed)
            {
                throw new ObjectDisposedException("XmlDownload");
            }
            // A null, empty or whitespace URI, or a null callback, returns false without starting
            // a download or subscribing the handler.
            if (String.IsNullOrEmpty(uri) || String.IsNullOrWhiteSpace(uri) || callback == null)
            {
                return false;
            }
            // Only one download runs at a time. A call made while busy returns false and leaves
            // the first caller's callback untouched.
            if (_webClient.IsBusy)
            {
                return false;
            }
            // The handler is subscribed on each call and removed in OnDownloadCompleted. This
            // keeps exactly one subscription per download, as long as each download completes
            // before the next Execute.
            _webClient.DownloadStringCompleted += OnDownloadCompleted;
            _callback = callback;
            // Add the time-info to the URI so that is no cache.
            uri = uri + "?Cmd=IgnoreCache=" + DateTime.Now;
            var address = new Uri(uri);
            // This returns at once. DownloadStringCompleted is raised later on the synchronization
            // context captured when the call was made, such as the WPF dispatcher thread.
            _webClient.DownloadStringAsync(address);
            return true;
        }

        /// <summary>
        /// Called when [download completed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The Argument including the information of the device.</param>
        private void OnDownloadCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // This guards against a completion that arrives after Dispose, when _callback has
            // already been cleared.
            if (_disposed)
            {
                return;
            }
            var err = e.Error;
            // Reading e.Result when Error is set rethrows the error, so the result is read only on
            // success. The callback receives either XML with a null error, or null XML with the
            // error.
            var xml = err == null ? e.Result : null;
            // The callback runs before the cleanup below.
            _callback(this, xml, err);
            // Clearing the callback releases whatever it captured and leaves room for the next
            // Execute to set its own.
            _callback = null;
            // Unsubscribing here means a later Execute adds the handler again instead of stacking
            // a second one.
            _webClient.DownloadStringCompleted -= OnDownloadCompleted;
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            // The flag is set first so that a completion handler firing during or after Dispose
            // returns early.
            _disposed = true;
            // Dropping the callback means a download still in flight can no longer reach the
            // caller.
            _callback = null;
            // unsubscribe the Event
            _webClient.DownloadStringCompleted -= OnDownloadCompleted;
            // From here on, Execute throws ObjectDisposedException rather than using the released
            // client.
            _webClient = null;
        }

        #endregion
    }
}
