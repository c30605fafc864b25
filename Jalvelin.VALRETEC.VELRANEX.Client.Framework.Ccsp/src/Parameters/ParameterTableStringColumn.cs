/*
 * Extends a table column with a web link info string, stored under the inherited column lock.
 */
using System;
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Parameters
{
    public class ParameterTableStringColumn : ParameterTableColumn, IParameterTableColumn, IParameterTableStringColumn
    {

        protected String _webLinkInfo;
        public ParameterTableStringColumn()
        {
        }

        public String WebLinkInfo
        {
            get
            {
                lock (Access)
                {
                    return _webLinkInfo;
                }
            }
        }

        internal void SetWebLinkInfo(String info)
        {
            lock(Access)
            {
                _webLinkInfo = info;
            }
        }
    }
}
