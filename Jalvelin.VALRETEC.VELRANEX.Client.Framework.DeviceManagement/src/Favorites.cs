/*
 * XML-serializable root whose slots are written as repeated Slot elements with no wrapping
 * element.
 */
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public class Favorites
    {

        [XmlElementAttribute("Slot")]
        public List<Slot> Slots { get; set; }
    }
}
