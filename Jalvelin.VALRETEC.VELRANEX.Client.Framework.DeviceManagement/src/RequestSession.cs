using System;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// The query session object instantiated by UI.
    /// </summary>
    public class RequestSession : IRequestSession, IDisposable
    {
        /// <summary>
        /// Identifier of a query for a device.
        /// </summary>
        public int SessionId { get; private set; }

        /// <summary>
        ///  A callback method that provides query result of the session.
        /// </summary>
        public ResponseCallback2 OnResponseCompleted { get; private set; }

        /// <summary>
        /// A callback method called when internal processing is failed.
        /// </summary>
        public ResponseErrorCallback OnResponseError { get; private set; }

        /// <summary>
        /// Both callbacks may be set to null later by Dispose, so they should be checked before
        /// they are invoked.
        /// </summary>
        public RequestSession(int sessionId, ResponseCallback2 callback, 
            ResponseErrorCallback onError)
        {
            SessionId = sessionId;
            OnResponseCompleted = callback;
            OnResponseError = onError;
        }

        /// <summary>
        /// Begines a query
        /// </summary>
        /// <param name="ra">Query argument</param>
        public void Request(RequestArguments ra)
        {
            // Each call wraps this session in a new context, so responses can be traced back to
            // SessionId.
            DeviceManager.Instance.Request(new RequestContext(this, ra));
        }

        /// <summary>
        /// Releases any resources or unhocks any events held by this object.
        /// </summary>
        public void Dispose()
        {
            // Setting the callbacks to null drops their references to the UI objects. Requests
            // still running after Dispose then find no callback to call.
            OnResponseCompleted = null;
            OnResponseError = null;
        }
    }
}
