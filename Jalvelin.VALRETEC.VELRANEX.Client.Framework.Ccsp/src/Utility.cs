/*
 * Reads the byte stored under the ERROR property's enum name and widens it to int.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;


namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp
{
    static class Utility
    {
        public static int CheckForError(PropertyDictionary pd)
        {
            byte val = 0;
            pd.TryGetValue<byte>(PropType.ERROR.ToString(), out val);
            return (int)val;
        }
    }
}
