/*
 * Defines the XML shape of the stored user list and converts it to and from bytes with
 * XmlSerializer. The root holds repeated Group elements, and each Group holds a Name attribute and
 * repeated User elements. Serializing writes UTF-8 with no namespace declarations. Deserializing
 * returns null for missing data or a zero size.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure
{
    public class Users
    {
        public Users()
        {
            Groups = new List<XmlUserGroup>();
        }

        /// <summary>
        /// Each group is written as a repeated Group element directly under the root, with no
        /// wrapping list element.
        /// </summary>
        [XmlElement("Group")]
        public List<XmlUserGroup> Groups { get; set; }
    }

    public class XmlUserGroup
    {
        public XmlUserGroup()
        {
            Users = new List<UserProfile>();
        }

        [XmlAttribute("Name")]
        public UserGroup Name { get; set; }

        /// <summary>
        /// Users appear as repeated User elements inside their Group element.
        /// </summary>
        [XmlElement("User")]
        public List<UserProfile> Users { get; set; }
    }

    public static class UsersSerialzer
    {
        public static byte[] Execute(Users users)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Users));

            MemoryStream ms = new MemoryStream(1024);
            StreamWriter writer = new StreamWriter(ms, Encoding.UTF8);

            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps the serializer from adding xsi
            // and xsd declarations to the root.
            ns.Add(string.Empty, string.Empty);

            serializer.Serialize(writer, users, ns);
            byte[] serializedXml = ms.ToArray();
            writer.Close();

            return serializedXml;
        }
    }

    public static class UsersDeserialzer
    {
        public static Users Execute(byte[] fileData, int fileSize)
        {
            if (fileData == null ||
                fileSize == 0)
            {
                return null;
            }

            // Only the first fileSize bytes are read, so a buffer longer than the content is
            // accepted.
            MemoryStream ms = new MemoryStream(fileData, 0, fileSize);
            XmlSerializer serializer = new XmlSerializer(typeof(Users));
            XmlReaderSettings settings = new XmlReaderSettings();
            // A document containing a DTD is rejected instead of being processed, and with no
            // resolver no external entity is fetched.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            return (Users)serializer.Deserialize(XmlReader.Create(ms, settings));
        }
    }

}
