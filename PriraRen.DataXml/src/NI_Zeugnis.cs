/*
 * Gives XmlSerializer a DocumentElement root that holds one Data element.
 */
namespace PriraRen.DataXml;

using System.Xml.Serialization;

[XmlRoot("DocumentElement")]
public class NI_Zeugnis
{
    [XmlElement("Data")]
    public NDS_3_4Data Data { get; set; }
}
