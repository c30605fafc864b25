/*
 * Fetches a URI as a string asynchronously and hands either the text or the error to a callback
 * once. Execute wires up the completion handler and the callback; the handler calls back, then
 * unwires both so the instance can be reused.
 */
using System;
using System.Net;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexApplication
{
	internal class XmlDownload : IDisposable
	{
		private WebClient _webClient = null;
		private Action<XmlDownload, string, Exception> _callback = null;
		private bool _disposed = false;

		public XmlDownload()
		{
			_webClient = new WebClient();
		}

		public bool Execute(string uri, Action<XmlDownload, string, Exception> callback)
		{
			if (_disposed)
				throw new ObjectDisposedException("XmlDownload");

			if (String.IsNullOrEmpty(uri) || String.IsNullOrWhiteSpace(uri) || callback == null)
			{
				return false;
			}

			// Only one download runs at a time, so a busy client rejects the request.
			if (_webClient.IsBusy)
			{
				return false;
			}

			_webClient.DownloadStringCompleted += OnDownloadCompleted;
			_callback = callback;

			// Appending the current time makes each request URL differ.
			uri += "?Cmd=IgnoreCache=" + DateTime.Now;
			var u = new Uri(uri);
			_webClient.DownloadStringAsync(u);
			return true;
		}

		void OnDownloadCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			if (_disposed)
				return;

			var err = e.Error;
			// Result is read only on success, because reading it throws when Error is set.
			var res = (err == null) ? e.Result : null;

			_callback(this, res, err);
			_callback = null;
			_webClient.DownloadStringCompleted -= OnDownloadCompleted;
		}

		public void Dispose()
		{
			if (_disposed)
				return;

			_disposed = true;

			_callback = null;
			_webClient.DownloadStringCompleted -= OnDownloadCompleted;
			_webClient = null;
		}
	}
}
