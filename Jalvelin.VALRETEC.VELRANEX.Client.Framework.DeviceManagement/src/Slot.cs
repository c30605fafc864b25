/*
 * XML-serializable slot whose Id, FamilyId and ProductId are written as attributes and whose
 * Params are written as repeated Param elements, each carrying an integer Id.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public class Slot
    {
        [XmlAttributeAttribute("Id")]
        public int SlotId { get; set; }

        [XmlAttributeAttribute("FamilyId")]
        public int FamilyId { get; set; }

        [XmlAttributeAttribute("ProductId")]
        public int ProductId { get; set; }

        [XmlElementAttribute("Param")]
        public List<Param> Params { get; set; }
    }
}
