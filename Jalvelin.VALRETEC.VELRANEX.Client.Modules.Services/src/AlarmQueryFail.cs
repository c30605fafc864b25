/*
 * Carries the failure of an alarm query task: the query's description plus a readable message,
 * both set once at construction and passed to NotifyTaskCanceled.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services
{
    internal class AlarmQueryFail
    {
        #region Properties
        public AlarmQueryDescription Description { get; private set; }
        public string Message { get; private set; }

        #endregion

        #region Constructors / destructors

        public AlarmQueryFail(AlarmQueryDescription description, string message)
        {
            Description = description;
            Message = message;
        }

        #endregion
    }
}
