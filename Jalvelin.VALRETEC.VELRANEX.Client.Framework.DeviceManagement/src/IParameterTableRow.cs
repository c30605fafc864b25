/*
 * A table row: its RowId and its parameters looked up by string key.
 */
using System.Collections.Generic;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public interface IParameterTableRow
    {
        int RowId { get; }
        IDictionary<string, IParameter> Parameters { get; }
    }
}
