/*
 * Binds a DocumentElement root to one Data element read as RLP_2_3_4Data.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
namespace PriraRen.DataXml {
    [System.Xml.Serialization.XmlRootAttribute("DocumentElement")]
    public class RP_Zeugnis {
        [XmlElement("Data")]
        public RLP_2_3_4Data Data { get; set; }
    }
}
