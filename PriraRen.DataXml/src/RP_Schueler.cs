/*
 * Maps a DocumentElement root whose single Data child holds one optional text element,
 * T_AnschriftEltern, which is omitted when null.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
namespace PriraRen.DataXml {
    [System.Xml.Serialization.XmlRootAttribute("DocumentElement")]
    public class RP_Schueler {
        [XmlElement("Data")]
        public RLPSchuelerData Data { get; set; }
    }
    public class RLPSchuelerData {
        [XmlElement("T_AnschriftEltern")]
        public string T_AnschriftEltern { get; set; }
    }
}
