namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// The context for query request.
    /// </summary>
    public class RequestContext
    {
        /// <summary>
        /// Request session object
        /// </summary>
        public IRequestSession Rs;

        /// <summary>
        /// Callback of callback query
        /// </summary>
        public ResponseCallback Callback;

        /// <summary>
        /// Query argument
        /// </summary>
        public RequestArguments Argument;

        /// <summary>
        /// Token of callback
        /// </summary>
        public object UserToken;

        /// <summary>
        /// Prepare for callback query context
        /// </summary>
        /// <param name="arg">Query argument</param>
        /// <param name="callback">Query callback</param>
        /// <param name="token">Token of callback</param>
        public RequestContext(RequestArguments arg, ResponseCallback callback, object token = null)
        {
            // Callback form. Rs stays null here, so code that handles the context must check which
            // form it was given.
            Argument = arg;
            Callback = callback;
            UserToken = token;

        }

        /// <summary>
        /// Prepare for request session query context
        /// </summary>
        /// <param name="rs">Request session</param>
        /// <param name="arg">Query argument</param>
        public RequestContext(IRequestSession rs, RequestArguments arg)
        {
            // Session form. Callback and UserToken stay null, so the response goes back through
            // the session's own callbacks instead.
            Rs = rs;
            Argument = arg;
        }
    }
}
