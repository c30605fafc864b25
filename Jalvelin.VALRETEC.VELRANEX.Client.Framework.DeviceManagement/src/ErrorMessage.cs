/*
 * Holds fixed message texts, grouped by area (device, CAE, faults, query, package loading,
 * presets, commands), for callers to put into exceptions or logs. Entries with braces are
 * composite format strings meant for string.Format.
 */
using System;
using System.Linq;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// Standard error messages defined by Jalvelin VELRANEX.
    /// </summary>
    public static class ErrorMessage
    {
        //Device
        public readonly static string DeviceNotFound = "Device properties not available. Query device.";
        public readonly static string DeviceInactive = "Device is inactive.";

        //CAE related
        public readonly static string PresetCmdNotFound = "Preset command not found.";
        public readonly static string MethodNameNotFound = "Method name not found.";

        //Faults related
        public readonly static string AlarmNull = "Alarm is null.";
        /// <summary>
        /// Unlike AlarmTopologyWrong, this text tells the user which step to take before retrying.
        /// </summary>
        public readonly static string AlarmTopologyNotAvailable = "Alarm topology not available. Query alarm topology first.";
        public readonly static string AlarmTopologyWrong = "Wrong alarm topology.";

        //Query related
        public readonly static string QueryUriMismatch = "Uri doesn't match with transaction id.";
        public readonly static string QueryUriWrongFormat = "Uri is wrong format.";
        public readonly static string QueryNoObjectType = "No object type.";
        public readonly static string QueryNoProperties = "No properties.";
        public readonly static string QueryWrongObjectType = "Unknown object type.";
        public readonly static string NullQueryContext = "Null query context.";
        public readonly static string NullParameterTable = "Parameter table in query context is null";

        /// <summary>
        /// The {0} placeholder needs one argument, and string.Format throws a FormatException if it
        /// is not supplied.
        /// </summary>
        public readonly static string FailToDownloadXap = "Failed to donwload xap package [{0}]";
        public readonly static string FailToGetAppManifest = "Failed to get the AppManifest.xaml file";
        public readonly static string FailToGetEntryPoint = "Failed to get the entry point dll name";
        public readonly static string FailToLoadAssembly = "Failed to load the assembly [{0}]";

        /// <summary>
        /// There are two placeholders, {0} for the preset location and {1} for the error text, so
        /// argument order matters. For example, "a" and "b" give "Failed to read the preset from
        /// [a] error [b]."
        /// </summary>
        public readonly static string FailToReadClientPreset = "Failed to read the preset from [{0}] error [{1}].";
        public readonly static string FailToWriteClientPreset = "Failed to write the preset to [{0}] error [{1}].";

        //Command related
        public readonly static string ParamNull = "Parameter in query context is null.";
    }
}
