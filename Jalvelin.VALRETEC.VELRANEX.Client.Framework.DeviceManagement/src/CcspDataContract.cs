/*
 * Defines the data shapes used in command processing. OutputResult can hold child results in
 * subItems, which makes a tree, and both types carry string name/value pairs.
 */
using System.Collections.Generic;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// Processing result of command.
    /// </summary>
    public class OutputResult
    {
        /// <summary>
        /// Every collection starts empty rather than null, so callers can add attributes or child
        /// results right away. instance starts at -1 and count at 0.
        /// </summary>
        public OutputResult()
        {
            status = null;
            item = null;
            instance = -1;
            count = 0;
            attrValuePair = new Dictionary<string, string>();
            subItems = new List<OutputResult>();
        }

        public string status { get; set; }

        public string item { get; set; }

        public int instance { get; set; }

        public int count { get; set; }

        public Dictionary<string, string> attrValuePair { get; set; }

        public List<OutputResult> subItems { get; set; }
    }

    /// <summary>
    /// Execution parameters of command.
    /// </summary>
    public class InputArgs
    {
        public InputArgs()
        {
            attrValuePair = new Dictionary<string, string>();
        }

        public Dictionary<string, string> attrValuePair { get; set; }
    }
}
