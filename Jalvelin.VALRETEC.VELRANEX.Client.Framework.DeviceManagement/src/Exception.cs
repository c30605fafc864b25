using System;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// CCSP related exception.
    /// </summary>
    public class CcspError : Exception
    {
        /// <summary>
        /// Carries only a message, with no inner exception. Catch by type to tell the different
        /// kinds of failure apart.
        /// </summary>
        public CcspError(string msg)
            : base(msg)
        {

        }
    }

    /// <summary>
    /// CCSFTP related exception.
    /// </summary>
    public class VelranexFtpError : Exception
    {
        public VelranexFtpError(string msg)
            : base(msg)
        {

        }
    }

    /// <summary>
    /// HTTP related exception.
    /// </summary>
    public class HttpError : Exception
    {
        public HttpError(string msg)
            : base(msg)
        {

        }
    }

    /// <summary>
    /// Assembly loading related.
    /// </summary>
    public class LoadAssemblyError : Exception
    {
        public LoadAssemblyError(string msg)
            : base(msg)
        {

        }
    }


}
