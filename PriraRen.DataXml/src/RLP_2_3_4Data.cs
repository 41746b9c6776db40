/*
 * Holds one record of text, grade and flag values as flat properties that XmlSerializer maps onto
 * child elements. Most members are nullable strings with no logic, so a null string leaves its
 * element out of the output. Nullable bools, ints and the DateTime each have a ShouldSerialize
 * method that the serializer calls before writing the element, so unset values stay absent instead
 * of being written as empty or nil. A few non-nullable members use backing fields with initial
 * values, so when an element is missing from the input, that initial value stays in place after
 * reading.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

#pragma warning disable CS1591

namespace PriraRen.DataXml
{
    /// <summary>
    /// XmlSerializer creates the instance through the implicit parameterless constructor before it
    /// reads any element, so the field initializers below have already run and act as the values
    /// for absent elements.
    /// </summary>
    public class RLP_2_3_4Data
    {
        /// <summary>
        /// Starts as "x" to match the DefaultValue on G_Schrift_Note. The serializer writes no
        /// element when the value equals "x", and a read that finds no element leaves this initial
        /// "x", so the value round-trips. If only one of the two is changed, say the initializer to
        /// "y", a skipped "x" would come back as "y".
        /// </summary>
        private string? _g_Schrift_Note = "x";

        /// <summary>
        /// False here matches DefaultValue(false) on Herkunftssprache_Unterrichtet, so a false
        /// value is not written and an absent element reads back as false.
        /// </summary>
        private bool _herkunftssprache_Unterrichtet = false;

        /// <summary>
        /// Begins as true, and its property has neither DefaultValue nor a ShouldSerialize method,
        /// so the value is always written. The true value only comes into play when the input lacks
        /// the element.
        /// </summary>
        private bool _schrift_ProtokollHidden = true;

        /// <summary>
        /// Same pattern as _schrift_ProtokollHidden: the value is always written, and input without
        /// the element leaves it true.
        /// </summary>
        private bool _unterschrift_Schueler_ProtokollHidden = true;

        public string? T_LernArbeitsverhalten { get; set; }

        public string? T_Sozialverhalten { get; set; }

        public string? T_LernArbeitsSozialverhalten { get; set; }

        public string? RE_Religion_Ethik_Titel { get; set; }

        public string? T_Religion_Ethik { get; set; }

        public string? G_Religion_Ethik_Note { get; set; }

        public string? G_Deutsch_Note { get; set; }

        public string? T_Deutsch { get; set; }

        public string? T_Deutsch_Sprechen_Zuhoeren { get; set; }

        public string? T_Deutsch_Lesen_UmgangTxtMedien { get; set; }

        /// <summary>
        /// The element name keeps the spelling and the lower-case "v" given here. The property can
        /// be renamed without affecting the XML, but changing this string stops existing XML from
        /// filling the property.
        /// </summary>
        [XmlElement("T_Deusch_Texte_verfassen")]
        public string? T_Deusch_Texte_Verfassen { get; set; }

        /// <summary>
        /// The lower-case "s" in the element name differs from the property name, and existing XML
        /// depends on that spelling.
        /// </summary>
        [XmlElement("T_Deutsch_Richtig_schreiben")]
        public string? T_Deutsch_Richtig_Schreiben { get; set; }

        /// <summary>
        /// As above, the element name uses a lower-case "u" that the property name does not have.
        /// </summary>
        [XmlElement("T_Deutsch_Sprache_untersuchen")]
        public string? T_Deutsch_Sprache_Untersuchen { get; set; }

        public string? G_Mathematik_Note { get; set; }

        public string? T_Mathematik { get; set; }

        public string? T_Mathe_Geometrie { get; set; }

        public string? T_Mathe_Zahlen_Rechnen { get; set; }

        public string? T_Mathe_Sachrechnen_Groessen { get; set; }

        public string? G_Sachunterricht_Note { get; set; }

        public string? T_Sachunterricht { get; set; }

        public string? G_Musik_Note { get; set; }

        public string? T_Musik { get; set; }

        public string? G_Sport_Note { get; set; }

        public string? T_Sport { get; set; }

        public string? G_BK_Textiles_Werken_Note { get; set; }

        public string? T_BK_Textiles_Werken { get; set; }

        public string? T_Schrift { get; set; }

        /// <summary>
        /// XmlSerializer compares against this value when writing. A value equal to "x" produces no
        /// element, while any other non-null text is written as usual.
        /// </summary>
        [DefaultValue("x")]
        public string? G_Schrift_Note
        {
            get { return _g_Schrift_Note; }
            set { _g_Schrift_Note = value; }
        }

        public string? T_Bemerkungen { get; set; }

        public string? AT_AnlageTyp { get; set; }

        public string? SS_Sprachenportfolio { get; set; }

        public string? T_LAVHLeistungen { get; set; }

        public string? T_LAVHLeistungen2 { get; set; }

        public string? SZ_Seitenzahl { get; set; }

        public string? BS_Beschraenkung { get; set; }

        /// <summary>
        /// With DefaultValue(false), only a true value produces an element.
        /// </summary>
        [DefaultValue(false)]
        public bool Herkunftssprache_Unterrichtet
        {
            get { return _herkunftssprache_Unterrichtet; }
            set { _herkunftssprache_Unterrichtet = value; }
        }

        public string? T_Herkunftssprache_Bezeichnung { get; set; }

        public string? G_Herkunftssprache_Note { get; set; }

        public string? T_Herkunftssprache { get; set; }

        public string? T_BeteiligtePersonen { get; set; }

        public string? T_Protokolltext { get; set; }

        public string? T_Ziel { get; set; }

        /// <summary>
        /// The serializer looks up this method by name before writing EmpfehlungRealIGS. Returning
        /// HasValue keeps a null out of the output, so reading it back yields null again rather
        /// than false.
        /// </summary>
        public virtual bool ShouldSerializeEmpfehlungRealIGS() { return EmpfehlungRealIGS.HasValue; }

        public bool? EmpfehlungRealIGS { get; set; }

        public virtual bool ShouldSerializeEmpfehlungGymnasium() { return EmpfehlungGymnasium.HasValue; }

        public bool? EmpfehlungGymnasium { get; set; }

        /// <summary>
        /// A null date is left out; a set date is written as xs:dateTime text because of the
        /// DataType on the property below.
        /// </summary>
        public virtual bool ShouldSerializeProtokollDatum() { return ProtokollDatum.HasValue; }

        /// <summary>
        /// DataType dateTime fixes the text format for both writing and parsing, so input text that
        /// is not a valid xs:dateTime makes deserialization fail.
        /// </summary>
        [XmlElement("ProtokollDatum", DataType = "dateTime")]
        public DateTime? ProtokollDatum { get; set; }

        /// <summary>
        /// The element names in these attributes equal the property names, so they change nothing
        /// now but keep the XML names fixed if a property is renamed.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("EN_GespraechSatzTyp_GespraechSatzTyp")]
        public string? EN_GespraechSatzTyp_GespraechSatzTyp { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EN_VerbalOptionalTyp_Religion_Ethik_VOT")]
        public string? EN_VerbalOptionalTyp_Religion_Ethik_VOT { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EN_VerbalOptionalTyp_Deutsch_VOT")]
        public string? EN_VerbalOptionalTyp_Deutsch_VOT { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EN_VerbalOptionalTyp_Mathematik_VOT")]
        public string? EN_VerbalOptionalTyp_Mathematik_VOT { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EN_VerbalOptionalTyp_Sachunterricht_VOT")]
        public string? EN_VerbalOptionalTyp_Sachunterricht_VOT { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EN_VerbalOptionalTyp_Musik_VOT")]
        public string? EN_VerbalOptionalTyp_Musik_VOT { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EN_VerbalOptionalTyp_Sport_VOT")]
        public string? EN_VerbalOptionalTyp_Sport_VOT { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EN_VerbalOptionalTyp_BK_Textiles_Werken_VOT")]
        public string? EN_VerbalOptionalTyp_BK_Textiles_Werken_VOT { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EN_VerbalOptionalTyp_Herkunftssprache_VOT")]
        public string? EN_VerbalOptionalTyp_Herkunftssprache_VOT { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EN_SPSTyp_SPSTyp")]
        public string? EN_SPSTyp_SPSTyp { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EN_VerbalOptionalTyp_Religion_Ethik_NOT")]
        public string? EN_VerbalOptionalTyp_Religion_Ethik_NOT { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EN_VerbalOptionalTyp_Deutsch_NOT")]
        public string? EN_VerbalOptionalTyp_Deutsch_NOT { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EN_VerbalOptionalTyp_Mathematik_NOT")]
        public string? EN_VerbalOptionalTyp_Mathematik_NOT { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EN_VerbalOptionalTyp_Sachunterricht_NOT")]
        public string? EN_VerbalOptionalTyp_Sachunterricht_NOT { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EN_VerbalOptionalTyp_Musik_NOT")]
        public string? EN_VerbalOptionalTyp_Musik_NOT { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EN_VerbalOptionalTyp_Sport_NOT")]
        public string? EN_VerbalOptionalTyp_Sport_NOT { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EN_VerbalOptionalTyp_BK_Textiles_Werken_NOT")]
        public string? EN_VerbalOptionalTyp_BK_Textiles_Werken_NOT { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EN_VerbalOptionalTyp_Herkunftssprache_NOT")]
        public string? EN_VerbalOptionalTyp_Herkunftssprache_NOT { get; set; }

        public string? T_Religion_Ethik_KP { get; set; }

        public string? T_Deutsch_KP { get; set; }

        public string? T_Mathematik_KP { get; set; }

        public string? T_Sachunterricht_KP { get; set; }

        public string? T_Musik_KP { get; set; }

        public string? T_Sport_KP { get; set; }

        public string? T_BK_Textiles_Werken_KP { get; set; }

        public string? T_Herkunftssprache_KP { get; set; }

        /// <summary>
        /// IsNullable=false means a null value is left out entirely rather than written as an
        /// element marked nil.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("EN_ReligionTeilnahmeTyp_Religion_Ethik_Teilnahme",IsNullable= false)]
        public string? EN_ReligionTeilnahmeTyp_Religion_Ethik_Teilnahme { get; set; }

        public string? T_FontSize_KP { get; set; }

        /// <summary>
        /// The nullable flag has three states: absent in the XML reads back as null, and only true
        /// or false are written.
        /// </summary>
        public virtual bool ShouldSerializeUseKPProtokoll() { return UseKPProtokoll.HasValue; }

        public bool? UseKPProtokoll { get; set; }

        public virtual bool ShouldSerializeAbgangUebergangsfrist() { return AbgangUebergangsfrist.HasValue; }

        public bool? AbgangUebergangsfrist { get; set; }

        public string? T_KlassenbezeichnungUebergangsfrist { get; set; }

        public string? T_MathematikItemText { get; set; }

        public string? T_SachunterrichtItemText { get; set; }

        public string? T_Religion_EthikItemText { get; set; }

        public string? T_DeutschItemText { get; set; }

        public string? T_MusikItemText { get; set; }

        public string? T_SportItemText { get; set; }

        public string? T_BK_Textiles_WerkenItemText { get; set; }

        public string? T_HerkunftsspracheItemText { get; set; }

        public string? T_Herkunftssprache2_KP { get; set; }

        public string? T_Herkunftssprache2ItemText { get; set; }

        public string? G_Herkunftssprache2_Note { get; set; }

        public string? T_Herkunftssprache2_Bezeichnung { get; set; }

        public string? T_Herkunftssprache2 { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EN_VerbalOptionalTyp_Herkunftssprache2_VOT")]
        public string? EN_VerbalOptionalTyp_Herkunftssprache2_VOT { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EN_VerbalOptionalTyp_Herkunftssprache2_NOT")]
        public string? EN_VerbalOptionalTyp_Herkunftssprache2_NOT { get; set; }

        /// <summary>
        /// Unlike Herkunftssprache_Unterrichtet, this flag is nullable with no default, so absence
        /// reads as null rather than false, and callers have to handle the null case.
        /// </summary>
        public virtual bool ShouldSerializeHerkunftssprache2_Unterrichtet() { return Herkunftssprache2_Unterrichtet.HasValue; }

        public bool? Herkunftssprache2_Unterrichtet { get; set; }

        /// <summary>
        /// As with the Teilnahme element above, IsNullable=false leaves null out instead of writing
        /// a nil element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("EN_HerkunftsspracheTeilnahmeTyp_Herkunftssprache_Teilnahme",IsNullable= false)]
        public string? EN_HerkunftsspracheTeilnahmeTyp_Herkunftssprache_Teilnahme { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EN_HerkunftsspracheTeilnahmeTyp_Herkunftssprache2_Teilnahme",IsNullable= false)]
        public string? EN_HerkunftsspracheTeilnahmeTyp_Herkunftssprache2_Teilnahme { get; set; }

        /// <summary>
        /// A null factor is omitted, while any set value, including 0, is written.
        /// </summary>
        public virtual bool ShouldSerializeFontSizeFactor() { return FontSizeFactor.HasValue; }

        public int? FontSizeFactor { get; set; }

        //Overwrite Kompetenzprotokoll
        public string? T_Religion_Ethik_Protokoll { get; set; }

        /// <summary>
        /// Each _Protokoll text in this group is followed by a nullable Hidden flag with its own
        /// ShouldSerialize method, so an unset flag stays out of the XML and reads back as null.
        /// </summary>
        public virtual bool ShouldSerializeReligion_Ethik_ProtokollHidden() { return Religion_Ethik_ProtokollHidden.HasValue; }

        public bool? Religion_Ethik_ProtokollHidden { get; set; }

        public string? T_Deutsch_Protokoll { get; set; }

        public virtual bool ShouldSerializeDeutsch_ProtokollHidden() { return Deutsch_ProtokollHidden.HasValue; }

        public bool? Deutsch_ProtokollHidden { get; set; }

        public string? T_Mathematik_Protokoll { get; set; }

        public virtual bool ShouldSerializeMathematik_ProtokollHidden() { return Mathematik_ProtokollHidden.HasValue; }

        public bool? Mathematik_ProtokollHidden { get; set; }

        public string? T_Sachunterricht_Protokoll { get; set; }

        public virtual bool ShouldSerializeSachunterricht_ProtokollHidden() { return Sachunterricht_ProtokollHidden.HasValue; }

        public bool? Sachunterricht_ProtokollHidden { get; set; }

        public string? T_Musik_Protokoll { get; set; }

        public virtual bool ShouldSerializeMusik_ProtokollHidden() { return Musik_ProtokollHidden.HasValue; }

        public bool? Musik_ProtokollHidden { get; set; }

        public string? T_Sport_Protokoll { get; set; }

        public virtual bool ShouldSerializeSport_ProtokollHidden() { return Sport_ProtokollHidden.HasValue; }

        public bool? Sport_ProtokollHidden { get; set; }

        public string? T_BK_Textiles_Werken_Protokoll { get; set; }

        public virtual bool ShouldSerializeBK_Textiles_Werken_ProtokollHidden() { return BK_Textiles_Werken_ProtokollHidden.HasValue; }

        public bool? BK_Textiles_Werken_ProtokollHidden { get; set; }

        public string? T_Herkunftssprache_Protokoll { get; set; }

        public virtual bool ShouldSerializeHerkunftssprache_ProtokollHidden() { return Herkunftssprache_ProtokollHidden.HasValue; }

        public bool? Herkunftssprache_ProtokollHidden { get; set; }

        public string? T_Herkunftssprache2_Protokoll { get; set; }

        public virtual bool ShouldSerializeHerkunftssprache2_ProtokollHidden() { return Herkunftssprache2_ProtokollHidden.HasValue; }

        public bool? Herkunftssprache2_ProtokollHidden { get; set; }

        public string? T_AbgangszeugnisTyp { get; set; }

        public string? T_RLP_Sprachenportfolio { get; set; }

        public string? T_LernArbeitsSozialverhalten_KP { get; set; }

        public string? T_LernArbeitsSozialverhaltenItemText { get; set; }

        public string? G_LernArbeitsSozialverhalten_Note { get; set; }

        public string? T_Deutsch_Sachunterricht { get; set; }

        public string? T_Musik_Sport_BK_Tex_Werk { get; set; }

        /// <summary>
        /// Unlike the nullable ProtokollHidden flags above, this is a plain bool that is always
        /// written, and it reads as true when its element is absent because of the backing field's
        /// initial value.
        /// </summary>
        [Required(AllowEmptyStrings=false)]
        public bool Schrift_ProtokollHidden
        {
            get { return _schrift_ProtokollHidden; }
            set { _schrift_ProtokollHidden = value; }
        }

        public virtual bool ShouldSerializeBeteiligtePersonen_ProtokollHidden() { return BeteiligtePersonen_ProtokollHidden.HasValue; }

        public bool? BeteiligtePersonen_ProtokollHidden { get; set; }

        public string? T_SPSTyp_Frei_Text { get; set; }

        /// <summary>
        /// Behaves like Schrift_ProtokollHidden: the value is always written, and it stays true
        /// when the element is missing from the input.
        /// </summary>
        [Required(AllowEmptyStrings=false)]
        public bool Unterschrift_Schueler_ProtokollHidden
        {
            get { return _unterschrift_Schueler_ProtokollHidden; }
            set { _unterschrift_Schueler_ProtokollHidden = value; }
        }

        /// <summary>
        /// Null is omitted, while 0 or any other int is written.
        /// </summary>
        public virtual bool ShouldSerializeFontSizeFactor_Protokoll() { return FontSizeFactor_Protokoll.HasValue; }

        public int? FontSizeFactor_Protokoll { get; set; }

        /// <summary>
        /// An unset value stays out of the XML and reads back as null.
        /// </summary>
        public virtual bool ShouldSerializeAusnahme_Verbal() { return Ausnahme_Verbal.HasValue; }

        public bool? Ausnahme_Verbal { get; set; }
    }
}
