namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// The holder of queried object and session information.
    /// </summary>
    public class Response
    {
        /// <summary>
        /// Session identifier
        /// </summary>
        public int SessionId { get; private set; }

        /// <summary>
        /// Queried object
        /// </summary>
        public object Result { get; private set; }

        /// <summary>
        /// Prepare response object.
        /// </summary>
        /// <param name="sessionId">session id</param>
        /// <param name="result">queried result</param>
        public Response(int sessionId, object result)
        {
            SessionId = sessionId;
            Result = result;
        }

     }
}
