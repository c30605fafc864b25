/*
 * Exception that carries only a message, passed unchanged to Exception.
 */
using System;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp
{
    class LocalSocketException : Exception
    {
        public LocalSocketException(string msg)
            : base(msg)
        {
        }
    }
}
