/*
 * A comparable table parameter flagged by IsKey or IsLinkedKey as a key or linked key.
 */
using System;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public interface IParameterTableKeyItem : IParameter, IComparable
    {
        bool IsKey { get; }
        bool IsLinkedKey { get; }
    }
}
