/*
 * A column type for keys that adds no state of its own to the base column.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Parameters
{
    public class ParameterTableKeyColumn : ParameterTableColumn, IParameterTableColumn, IParameterTableKeyColumn
    {
        public ParameterTableKeyColumn()
        {
        }
    }
}
