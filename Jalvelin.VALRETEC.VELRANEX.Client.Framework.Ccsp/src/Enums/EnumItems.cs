/*
 * Wraps a PropertyDictionary in its own type, and an implicit conversion returns the wrapped
 * dictionary wherever a PropertyDictionary is expected.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.Ccsp.Enums
{
    internal class EnumItems
    {
        public EnumItems(PropertyDictionary propDictionary)
        {
            _propDictionary = propDictionary;
        }
        public static implicit operator PropertyDictionary(EnumItems enumItem)
        {
            return enumItem._propDictionary;
        }
        private PropertyDictionary _propDictionary;
    }
}
