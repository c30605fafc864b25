using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.LogService
{
    using Category = LogDictionary.Category;

    /// <summary>
    /// The client's log: timestamped lines with their category, written to System.Diagnostics.Trace.
    /// The debug categories are switched off; every other category is written.
    /// </summary>
    public static class Log
    {
        private static readonly HashSet<Category> _switchedOff = new HashSet<Category>
        {
            Category.DBG, Category.Debug, Category.DebugMessage, Category.TRACE_DEBUG
        };

        private static readonly object _lock = new object();

        /// <summary>
        /// Starts the log for the page the client was loaded from and the frame it manages.
        /// </summary>
        public static void Initialize(string pageHost, string frameAddress)
        {
            Write(Category.Always, String.Format("Log started. Page host: [{0}], frame: [{1}]", pageHost, frameAddress));
        }

        public static bool CanWrite(Category category)
        {
            return !_switchedOff.Contains(category);
        }

        public static void Write(Category category, string message)
        {
            if (!CanWrite(category))
            {
                return;
            }

            lock (_lock)
            {
                Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, category, message));
            }
        }

        /// <summary>
        /// A part that can dump its state offers itself under the given name; nothing asks for a
        /// dump, so none is kept.
        /// </summary>
        public static void AddProbe(string name, IProbe probe)
        {
        }
    }
}
