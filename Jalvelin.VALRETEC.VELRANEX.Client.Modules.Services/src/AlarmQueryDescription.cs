using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Services
{
    /// <summary>
    /// Describes the parameters of Alarm Query
    /// Key1: Device URI
    /// Key2: Task
    /// Key3: Parameter
    /// </summary>
    internal class AlarmQueryDescription : MultiKey<string, AlarmQueryTask, string>
    {
        #region Properties

        #endregion

        #region Constructors / destructors

        /// <summary>
        /// Key1 is the device URI sent with every request and Key3 is the parameter; the group task
        /// parses Key3 as a zero-based page index.
        /// </summary>
        public AlarmQueryDescription(string deviceUri, AlarmQueryTask task, string parameter) 
            : base(deviceUri, task, parameter)
        {
        }

        #endregion

        #region Methods

        #endregion
    }
}
