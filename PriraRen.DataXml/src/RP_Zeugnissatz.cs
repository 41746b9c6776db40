/*
 * Describes a second XML layout whose root element NewDataSet wraps a single Data element holding
 * free-text fields, an optional date and an optional flag. XmlSerializer maps each property to a
 * child element of the same name, except where an XmlElement attribute gives a different spelling.
 * Null strings and unset nullable values produce no element, and a missing element leaves its
 * property null after reading.
 */
using System;
using System.Xml.Serialization;
using PriraRen.DataXml;

#pragma warning disable CS1591

namespace PriraRen.DataXml
{
    /// <summary>
    /// The root element name is fixed here, so input whose root is not NewDataSet fails to
    /// deserialize into this type.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("NewDataSet")]
    public class RP_Zeugnissatz
    {
        /// <summary>
        /// Only one Data element is mapped, and a null Data writes the root with no child.
        /// </summary>
        [XmlElement("Data")]
        public RLP_2_3_4_ZeugnissatzData? Data { get; set; }
    }

    public class RLP_2_3_4_ZeugnissatzData
    {
        /// <summary>
        /// Leaves the date out when it is unset. When it is set, DataType dateTime on the property
        /// below selects xs:dateTime text.
        /// </summary>
        public virtual bool ShouldSerializeProtokollDatum() { return ProtokollDatum.HasValue; }

        [XmlElement("ProtokollDatum", DataType = "dateTime")]
        public DateTime? ProtokollDatum { get; set; }

        public string? T_KP_Religion_Ethik_Ethik { get; set; }

        public string? T_KP_Deutsch_Sprechen_Zuhoeren { get; set; }

        public string? T_KP_Deutsch_Lesen_UmgangTxtMedien { get; set; }

        /// <summary>
        /// The element keeps this exact spelling, lower-case "v" included, so existing files still
        /// map to the property.
        /// </summary>
        [XmlElement("T_KP_Deusch_Texte_verfassen")]
        public string? T_KP_Deusch_Texte_Verfassen { get; set; }

        [XmlElement("T_KP_Deutsch_Richtig_schreiben")]
        public string? T_KP_Deutsch_Richtig_Schreiben { get; set; }

        [XmlElement("T_KP_Deutsch_Sprache_untersuchen")]
        public string? T_KP_Deutsch_Sprache_Untersuchen { get; set; }

        public string? T_KP_Mathe_Geometrie { get; set; }

        public string? T_KP_Mathe_Zahlen_Rechnen { get; set; }

        public string? T_KP_Mathe_Sachrechnen_Groessen { get; set; }

        public string? T_KP_Sachunterricht { get; set; }

        public string? T_KP_Musik { get; set; }

        public string? T_KP_Sport { get; set; }

        public string? T_KP_BK_Textiles_Werken { get; set; }

        public string? T_Schulkonfiguration { get; set; }

        public string? T_KP_Herkunftssprache { get; set; }

        public string? T_KP_Religion_Ethik_Katholisch { get; set; }

        public string? T_KP_Religion_Ethik_Evangelisch { get; set; }

        public string? T_KP_Herkunftssprache_Sprache2 { get; set; }

        public string? T_KP_Herkunftssprache_Sprache3 { get; set; }

        public string? T_KP_Herkunftssprache_Sprache4 { get; set; }

        public string? T_KP_Herkunftssprache_Sprache5 { get; set; }

        public string? T_KP_Religion_Ethik_Sonst { get; set; }

        /// <summary>
        /// A null DuForm is omitted, so it reads back as null rather than false.
        /// </summary>
        public virtual bool ShouldSerializeDuForm() { return DuForm.HasValue; }

        public bool? DuForm { get; set; }

        public string? T_KP_LernArbeitsSozialverhalten { get; set; }
    }
}
