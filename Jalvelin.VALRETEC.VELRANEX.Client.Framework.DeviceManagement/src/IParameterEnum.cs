/*
 * Describes a parameter with an integer IntValue and keyed-string Items that can be ordered
 * against other such parameters.
 */
using System;
using System.Collections.Generic;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public interface IParameterEnum : IParameter, IComparable<IParameterEnum>, IComparable
    {
        int IntValue { get; }
        IEnumerable<IParameterKeyedString> Items { get; }
    }
}
