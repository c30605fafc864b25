/*
 * XML-serializable element whose only data is an integer Id, written as the Id attribute.
 */
using System.Windows;
using System.Xml.Serialization;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    public class Param
    {

        [XmlAttributeAttribute("Id")]
        public int Id { get; set; }
    }
}
