/*
 * Extends a parameter with integer Minimum and Maximum, an integer Decimal, a Units string and a
 * command that adjusts the value.
 */
using System.Windows.Input;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public interface IParameterRange : IParameter
    {
        int Minimum { get; }
        int Maximum { get; }
        int Decimal { get; }
        string Units { get; }        
        ICommand AdjustValueCommand { get; }
    }
}
