/*
 * Object model for the data-set file of pupils, report sets and reports, which XmlSerializer fills
 * in RenvodorXmlReader.ReadFxml and writes in RenvodorXmlWriter.WriteFxml. Properties without an
 * explicit element name are matched by their exact names, so spellings such as id, schueler_id or
 * Datum_Zeugnisausgabe must match the file exactly. Scalar members that are absent from the file
 * keep their defaults, and the three lists start empty.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PriraRen.Server.Transfer.Xml
{
    /// <summary>
    /// The root name and namespace must match the incoming files exactly for
    /// RenvodorXmlReader.ReadFxml to accept them.
    /// </summary>
    [XmlRoot("RenvodorDataSet", Namespace = "http://tempuri.org/RenvodorDataSet.xsd")]
    public class FxmlDocument
    {
        /// <summary>
        /// These lists have no wrapper element, so each Schueler element directly under the root
        /// becomes one list item. If the file has no such elements, the list stays empty rather
        /// than null.
        /// </summary>
        [XmlElement("Schueler")]
        public List<Schueler> Schueler { get; set; } = new List<Schueler>();
    
        [XmlElement("Zeugnissatz")]
        public List<Zeugnissatz> Zeugnissaetze { get; set; } = new List<Zeugnissatz>();
    
        [XmlElement("Zeugnis")]
        public List<Zeugnis> Zeugnisse { get; set; } = new List<Zeugnis>();
    }

    public class Schueler
    {
        public string? Name { get; set; }
        public string? Vorname { get; set; }
        public string? Geschlecht { get; set; }
        public bool Weiterfuehren { get; set; }
        public int id { get; set; }
        public string? Geburtsort { get; set; }
        /// <summary>
        /// IsNullable writes a missing date as an empty element marked xsi:nil instead of leaving
        /// it out, and reads such an element back as null.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public DateTime? Geburtsdatum { get; set; }
        [XmlElement(IsNullable = true)]
        public string? SchuelerTyp { get; set; }
        public string Extension { get; set; }
        
    }

    public class Zeugnissatz
    {
        /// <summary>
        /// Starts as the text of Guid.Empty, so a file without a Guid element still yields a
        /// non-null string.
        /// </summary>
        public string Guid { get; set; } = System.Guid.Empty.ToString();
        public int Schuljahr { get; set; }
        public int Halbjahr { get; set; }
        public int Klassenstufe { get; set; }
        public int id { get; set; }
        public string Klassenbezeichnung { get; set; }
        [XmlElement(IsNullable = true)]
        public DateTime? Datum_Zeugnisausgabe { get; set; }
        [XmlElement(IsNullable = true)]
        public DateTime? Datum_Klassenkonferenz { get; set; }
        [XmlElement(IsNullable = true)]
        public Guid? FormularGuid { get; set; }
        [XmlElement(IsNullable = true)]
        public DateTime? Datum_Wiederbeginn { get; set; }
        public string? Uhrzeit_Wiederbeginn { get; set; }
        public string? RLP_Sprachenportfolio { get; set; }
        public string? Bezeichnung_Klassenleiter { get; set; }
        public string? Bezeichnung_Schulleiter { get; set; }
        public string? Extension { get; set; }
        
    }

    public class Zeugnis
    {
        public string? Schueler_Name { get; set; }
        public string? Schueler_Vorname { get; set; }
        [XmlElement(IsNullable = true)]
        public DateTime? Schueler_Gebdat { get; set; }
        public string? Schueler_Gebort { get; set; }
        public string? Schueler_Geschlecht { get; set; }
        [XmlElement(IsNullable = true)]
        public DateTime? Datum_Zeugnis { get; set; }
        /// <summary>
        /// These are plain int counters, so an absent element leaves 0, and that cannot be told
        /// apart from an explicit zero.
        /// </summary>
        public int Fehltage_entschuldigt { get; set; }
        public int Fehltage_unentschuldigt { get; set; }
        public int Fehlstunden_entschuldigt { get; set; }
        public int Fehlstunden_unentschuldigt { get; set; }
        [XmlElement(IsNullable = true)]
        public string? ZeugnisTyp { get; set; }
        public int schueler_id { get; set; }
        public int zeugniskopf_id { get; set; }
        [XmlElement(IsNullable = true)]
        public string? benotung { get; set; }
        public int id { get; set; }
        public int? Status { get; set; }
        [XmlElement(IsNullable = true)]
        public string? Statustext { get; set; }
        /// <summary>
        /// Unlike Zeugnissatz.FormularGuid this is not nullable, so an absent element leaves
        /// Guid.Empty.
        /// </summary>
        public Guid FormularGuid { get; set; }
        public int Schulbesuchsjahre { get; set; }
        [XmlElement(IsNullable = true)]
        public string? Schueler_SchuelerTyp { get; set; }
        public string? Layout { get; set; }
    }
}
