/*
 * Holds the single Kundennummer element that RenvodorXmlReader.ReadPropertiesXml reads from a
 * Properties file.
 */
using System.Xml.Serialization;

namespace PriraRen.Server.Transfer.Xml
{
    [XmlRoot("Properties")]
    public class PropertiesDocument
    {
        private string kundennummer;

        [XmlElement("Kundennummer")]
        public string Kundennummer { get => kundennummer; set => kundennummer = value; }
    }
}
