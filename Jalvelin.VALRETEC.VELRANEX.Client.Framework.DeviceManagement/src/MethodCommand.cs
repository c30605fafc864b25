using System.Linq;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// Method commands available from CCSP specification.
    /// </summary>
    public class MethodCommand
    {
        /// <summary>
        /// Restores default values for all device object parameters.
        /// </summary>
        public readonly static string FactoryRecall = "FactoryRecall";
    }
}
