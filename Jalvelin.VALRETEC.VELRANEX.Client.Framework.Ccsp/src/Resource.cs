/*
 * Holds one untyped Data object that callers get and set freely.
 */
using System;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp
{
    public class Resource
    {
        public Resource()
        {}

        public Object Data
        {
            get;
            set;
        }
    }
}
