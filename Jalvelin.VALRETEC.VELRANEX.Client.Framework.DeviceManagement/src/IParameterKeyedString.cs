/*
 * Pairs an integer Key with its string Str; instances are comparable.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public interface IParameterKeyedString : System.IComparable
    {
        int Key { get; }
        string Str { get; }
    }
}
