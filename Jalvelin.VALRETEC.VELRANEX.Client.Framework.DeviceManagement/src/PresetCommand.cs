using System.Collections.Generic;
using System.Linq;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// Preset commands available from CCSP specification.
    /// </summary>
    public class PresetCommand
    {
        /// <summary>
        /// Lists the presets in the specified object.
        /// </summary>
        public readonly static string List = "List";

        /// <summary>
        /// Saves the specified preset to the specified object.
        /// </summary>
        public readonly static string Save = "Save";

        /// <summary>
        /// Loads the specified preset to the specified object.
        /// </summary>
        public readonly static string Load = "Load";

        /// <summary>
        /// Renames the specified preset on the specified object to the specified name.
        /// </summary>
        public readonly static string Rename = "Rename";

        /// <summary>
        /// Deletes the specified preset from the specified object.
        /// </summary>
        public readonly static string Delete = "Delete";

        /// <summary>
        /// Returns an array of the supported preset CCSP commands on the specified object.
        /// </summary>
        public readonly static string Metadata = "Metadata";

        /// <summary>
        /// Returns an array of the values for the parameters stored by the specified preset.
        /// </summary>
        public readonly static string ClientRead = "ClientRead";

        /// <summary>
        /// Stores the specified values into the specified preset.
        /// </summary>
        public readonly static string ClientWrite = "ClientWrite";
    }
}
