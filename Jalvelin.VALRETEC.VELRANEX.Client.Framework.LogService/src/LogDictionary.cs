/*
 * Names the categories that Log tags each written line with, and by which Log decides whether a
 * message is written at all.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService
{
    /// <summary>
    /// The names under which the client writes its log.
    /// </summary>
    public static class LogDictionary
    {
        public enum Category
        {
            Always,
            Application,
            CatConfiguration,
            Ccsp,
            CcspAdapter,
            ClientFramework,
            /// <summary>
            /// Log switches off DBG, Debug, DebugMessage and TRACE_DEBUG, so messages in them are
            /// dropped.
            /// </summary>
            DBG,
            Debug,
            DebugMessage,
            Error,
            General,
            Jalvelin_VALRETEC_VELRANEX_Client_Framework_Ccsp,
            TRACE_DEBUG,
            TraceError,
            Warning
        }
    }
}
