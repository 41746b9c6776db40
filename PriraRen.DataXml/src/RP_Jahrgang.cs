/*
 * Describes a DocumentElement-rooted XML document with one Data element carrying four text fields
 * and one optional date.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
namespace PriraRen.DataXml {
    /// <summary>
    /// Shares the DocumentElement root name with RP_Schueler and RP_Zeugnis, so the root alone does
    /// not tell these documents apart; the serializer type the caller picks decides how the
    /// document is read.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("DocumentElement")]
    public class RP_Jahrgang {
        [XmlElement("Data")]
        public RLPSchuleData Data { get; set; }
    }
    public class RLPSchuleData {
        [XmlElement("T_Schulort")]
        public string T_Schulort { get; set; }
        [XmlElement("T_ZeugniskopfZeile1")]
        public string T_ZeugniskopfZeile1 { get; set; }
        [XmlElement("T_ZeugniskopfZeile2")]
        public string T_ZeugniskopfZeile2 { get; set; }
        [XmlElement("T_AnschriftSchule")]
        public string T_AnschriftSchule { get; set; }
        [XmlElement(DataType = "dateTime")]
        public System.Nullable<System.DateTime> EmpfehlungAusgabeDatum { get; set; }
        /// <summary>
        /// Leaves the date out of the written XML whenever it is null.
        /// </summary>
        public virtual Boolean ShouldSerializeEmpfehlungAusgabeDatum() {
            return this.EmpfehlungAusgabeDatum.HasValue;
        }
    }
}
