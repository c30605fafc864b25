using System;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// The defination for query argument.
    /// </summary>
    public class RequestArguments
    {
        /// <summary>
        /// URI, such as "Jalvelin-Corporation:VELRANEXServerManager:Main1[center]"
        /// </summary>
        public string Uri;

        /// <summary>
        /// Expected query response
        /// </summary>
        public RequestType RequestType;

        /// <summary>
        /// Command such as Factory_Restore, ClientRead, ClientRead, Rename, Metadata, etc
        /// </summary>
        public string Command;

        /// <summary>
        /// Extra argument, for ClientRead/ClientWrite, mostly preset ID.
        /// </summary>
        public object Arg1;

        /// <summary>
        /// Extra argument, for ClientWrite, preset data
        /// </summary>
        public object Arg2;

        /// <summary>
        /// Leaves Command null. Use the other overload for requests such as preset or method
        /// commands that need a command name.
        /// </summary>
        public RequestArguments(string uri, 
            RequestType rt, object arg1 = null, object arg2 = null)
        {
            Uri = uri;
            RequestType = rt;
            Arg1 = arg1;
            Arg2 = arg2;
        }

        /// <summary>
        /// Arg1 and Arg2 are untyped. For ClientRead and ClientWrite, Arg1 usually holds the preset
        /// ID and Arg2 holds the preset data.
        /// </summary>
        public RequestArguments(string uri, RequestType rt,
            string command, object arg1 = null, object arg2 = null)
        {
            Uri = uri;
            RequestType = rt;
            Command = command;
            Arg1 = arg1;
            Arg2 = arg2;
        }
    }
}
