/*
 * Flat XML data contract that XmlSerializer reads and writes. Each public property maps to one
 * child element whose name is fixed by its XmlElement attribute, so the element names, not the
 * property names, define the file format. String properties are left out of the output when null.
 * Nullable int, bool and DateTime values use paired ShouldSerialize methods so only set values are
 * written, and the two non-nullable flags are always written. No property depends on another, and
 * the class holds no logic beyond storage and these serialization hooks.
 */
namespace PriraRen.DataXml;

using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;

public class HE_2Bis4HEZeugnis2Bis4
{
    /// <summary>
    /// Backing field for Wahlunterricht_Hidden. XmlIgnore keeps the field out of the XML; the
    /// public property of the same name still carries its value as an element.
    /// </summary>
    [XmlIgnore]
    private bool _wahlunterricht_Hidden;

    /// <summary>
    /// Backing field for AVHSVH_AnlageShown, kept out of the XML the same way. The property below
    /// is what gets serialized.
    /// </summary>
    [XmlIgnore]
    private bool _aVHSVH_AnlageShown;

    [XmlElement("HG_Arbeitsverhalten")]
    public string HG_Arbeitsverhalten { get; set; }

    [XmlElement("HG_Sozialverhalten")]
    public string HG_Sozialverhalten { get; set; }

    [XmlElement("T_AVHSVH")]
    public string T_AVHSVH { get; set; }

    [XmlElement("G_Religion")]
    public string G_Religion { get; set; }

    [XmlElement("RE_ReligionEthik")]
    public string RE_ReligionEthik { get; set; }

    [XmlElement("G_Deutsch")]
    public string G_Deutsch { get; set; }

    [XmlElement("G_Sachunterricht")]
    public string G_Sachunterricht { get; set; }

    [XmlElement("G_Mathematik")]
    public string G_Mathematik { get; set; }

    [XmlElement("G_KuWeGe")]
    public string G_KuWeGe { get; set; }

    [XmlElement("G_Musik")]
    public string G_Musik { get; set; }

    [XmlElement("G_Sport")]
    public string G_Sport { get; set; }

    [XmlElement("G_Fremdsprache")]
    public string G_Fremdsprache { get; set; }

    [XmlElement("T_Herkunftssprachbezeichnung")]
    public string T_Herkunftssprachbezeichnung { get; set; }

    [XmlElement("G_Herkunftssprache")]
    public string G_Herkunftssprache { get; set; }

    [XmlElement("T_Bemerkungen")]
    public string T_Bemerkungen { get; set; }

    [XmlElement("T_Deutsch_Sprechen_Zuhoeren")]
    public string T_Deutsch_Sprechen_Zuhoeren { get; set; }

    /// <summary>
    /// The element name spells verfassen in lower case while the property uses Verfassen. Renaming
    /// the property is harmless, but the attribute string must stay as it is or existing XML with
    /// this element will no longer load into it.
    /// </summary>
    [XmlElement("T_Deusch_Texte_verfassen")]
    public string T_Deusch_Texte_Verfassen { get; set; }

    [XmlElement("T_Deutsch_Lesen_UmgangTxtMedien")]
    public string T_Deutsch_Lesen_UmgangTxtMedien { get; set; }

    /// <summary>
    /// The element name again differs in case from the property (untersuchen against Untersuchen),
    /// so keep the attribute text unchanged.
    /// </summary>
    [XmlElement("T_Deutsch_Sprache_untersuchen")]
    public string T_Deutsch_Sprache_Untersuchen { get; set; }

    [XmlElement("T_Teilgenommen")]
    public string T_Teilgenommen { get; set; }

    [XmlElement("EN_AVSVTyp_AVSVTyp")]
    public string EN_AVSVTyp_AVSVTyp { get; set; }

    [XmlElement("NAT_AnlageTyp")]
    public string NAT_AnlageTyp { get; set; }

    [XmlElement("T_Verbalbeurteilung")]
    public string T_Verbalbeurteilung { get; set; }

    [XmlElement("EN_AnlageFormulartyp_AnlageFormulartyp")]
    public string EN_AnlageFormulartyp_AnlageFormulartyp { get; set; }

    [XmlElement("T_AnlageFreierText")]
    public string T_AnlageFreierText { get; set; }

    [XmlElement("T_BemerkungDeutschAnlage")]
    public string T_BemerkungDeutschAnlage { get; set; }

    [XmlElement("T_BemerkungAsvAnlage")]
    public string T_BemerkungAsvAnlage { get; set; }

    [XmlElement("T_DeutschText")]
    public string T_DeutschText { get; set; }

    [XmlElement("T_MathematikText")]
    public string T_MathematikText { get; set; }

    [XmlElement("T_SachunterrichtText")]
    public string T_SachunterrichtText { get; set; }

    [XmlElement("T_ReligionText")]
    public string T_ReligionText { get; set; }

    [XmlElement("T_SportText")]
    public string T_SportText { get; set; }

    [XmlElement("T_KunstText")]
    public string T_KunstText { get; set; }

    [XmlElement("T_MusikText")]
    public string T_MusikText { get; set; }

    [XmlElement("T_EinfFremdspracheText")]
    public string T_EinfFremdspracheText { get; set; }

    [XmlElement("T_KursHerkunftsspracheText")]
    public string T_KursHerkunftsspracheText { get; set; }

    /// <summary>
    /// This element name contains a non-ASCII letter, so the reader and the writer must agree on
    /// the text encoding for the name to match.
    /// </summary>
    [XmlElement("T_KursFörderSprachkompetenzText")]
    public string T_KursFörderSprachkompetenzText { get; set; }

    [XmlElement("T_SchulbesuchsjahrText")]
    public string T_SchulbesuchsjahrText { get; set; }

    [XmlElement("EN_KlasseLerngruppe_KlasseLerngruppe")]
    public string EN_KlasseLerngruppe_KlasseLerngruppe { get; set; }

    [XmlElement("T_ArbeitsverhaltenText")]
    public string T_ArbeitsverhaltenText { get; set; }

    [XmlElement("T_SozialverhaltenText")]
    public string T_SozialverhaltenText { get; set; }

    /// <summary>
    /// XmlSerializer looks up a public method named ShouldSerialize plus the property name and
    /// writes FontSizeFactorAnlage only when it returns true. A null value therefore produces no
    /// element at all, rather than an empty or nil one. The method is virtual so a derived class
    /// can change that choice.
    /// </summary>
    public virtual bool ShouldSerializeFontSizeFactorAnlage() { return FontSizeFactorAnlage.HasValue; }

    [XmlElement("FontSizeFactorAnlage")]
    public int? FontSizeFactorAnlage { get; set; }

    [XmlElement("BS_BeschraenkungAnlage")]
    public string BS_BeschraenkungAnlage { get; set; }

    /// <summary>
    /// Same pattern: FontSizeFactor is written only when it has a value, and when the element is
    /// missing on read the property stays null.
    /// </summary>
    public virtual bool ShouldSerializeFontSizeFactor() { return FontSizeFactor.HasValue; }

    [XmlElement("FontSizeFactor")]
    public int? FontSizeFactor { get; set; }

    [XmlElement("T_FremdspracheBezeichnung")]
    public string T_FremdspracheBezeichnung { get; set; }

    [XmlElement("BS_Beschraenkung")]
    public string BS_Beschraenkung { get; set; }

    [XmlElement("T_SportTyp")]
    public string T_SportTyp { get; set; }

    public virtual bool ShouldSerializeIntensivklasse() { return Intensivklasse.HasValue; }

    [XmlElement("Intensivklasse")]
    public bool? Intensivklasse { get; set; }

    [XmlElement("T_Deutsch_Sprechen_ZuhoerenItemText")]
    public string T_Deutsch_Sprechen_ZuhoerenItemText { get; set; }

    [XmlElement("T_Deutsch_Sprechen_Zuhoeren_KP")]
    public string T_Deutsch_Sprechen_Zuhoeren_KP { get; set; }

    [XmlElement("T_Deusch_Texte_verfassenItemText")]
    public string T_Deusch_Texte_VerfassenItemText { get; set; }

    [XmlElement("T_Deusch_Texte_verfassen_KP")]
    public string T_Deusch_Texte_Verfassen_KP { get; set; }

    [XmlElement("T_Deutsch_Lesen_UmgangTxtMedienItemText")]
    public string T_Deutsch_Lesen_UmgangTxtMedienItemText { get; set; }

    [XmlElement("T_Deutsch_Lesen_UmgangTxtMedien_KP")]
    public string T_Deutsch_Lesen_UmgangTxtMedien_KP { get; set; }

    [XmlElement("T_Deutsch_Sprache_untersuchenItemText")]
    public string T_Deutsch_Sprache_UntersuchenItemText { get; set; }

    [XmlElement("T_Deutsch_Sprache_untersuchen_KP")]
    public string T_Deutsch_Sprache_Untersuchen_KP { get; set; }

    [XmlElement("T_IK_Regelunterricht")]
    public string T_IK_Regelunterricht { get; set; }

    [XmlElement("T_IK_FreiwilligerUnterricht")]
    public string T_IK_FreiwilligerUnterricht { get; set; }

    [XmlElement("G_IK_Hoeren")]
    public string G_IK_Hoeren { get; set; }

    [XmlElement("G_IK_Lesen")]
    public string G_IK_Lesen { get; set; }

    [XmlElement("G_IK_Sprechen")]
    public string G_IK_Sprechen { get; set; }

    [XmlElement("G_IK_Schreiben")]
    public string G_IK_Schreiben { get; set; }

    /// <summary>
    /// IK_Von and IK_Bis each follow the ShouldSerialize pattern. DataType dateTime makes each
    /// value travel in xs:dateTime text form.
    /// </summary>
    public virtual bool ShouldSerializeIK_Von() { return IK_Von.HasValue; }

    [XmlElement("IK_Von", DataType = "dateTime")]
    public System.DateTime? IK_Von { get; set; }

    public virtual bool ShouldSerializeIK_Bis() { return IK_Bis.HasValue; }

    [XmlElement("IK_Bis", DataType = "dateTime")]
    public System.DateTime? IK_Bis { get; set; }

    [XmlElement("EN_IntensivKlasseKurs_IntensivKlasseKurs")]
    public string EN_IntensivKlasseKurs_IntensivKlasseKurs { get; set; }

    public virtual bool ShouldSerializeDeutsch_Sprechen_Zuhoeren_VerbalOpt() { return Deutsch_Sprechen_Zuhoeren_VerbalOpt.HasValue; }

    [XmlElement("Deutsch_Sprechen_Zuhoeren_VerbalOpt")]
    public bool? Deutsch_Sprechen_Zuhoeren_VerbalOpt { get; set; }

    public virtual bool ShouldSerializeDeusch_Texte_Verfassen_VerbalOpt() { return Deusch_Texte_Verfassen_VerbalOpt.HasValue; }

    /// <summary>
    /// The element name drops the capital V of the property name. The ShouldSerialize method above
    /// is matched by property name, not by element name.
    /// </summary>
    [XmlElement("Deusch_Texte_verfassen_VerbalOpt")]
    public bool? Deusch_Texte_Verfassen_VerbalOpt { get; set; }

    public virtual bool ShouldSerializeDeutsch_Lesen_UmgangTxtMedien_VerbalOpt() { return Deutsch_Lesen_UmgangTxtMedien_VerbalOpt.HasValue; }

    [XmlElement("Deutsch_Lesen_UmgangTxtMedien_VerbalOpt")]
    public bool? Deutsch_Lesen_UmgangTxtMedien_VerbalOpt { get; set; }

    public virtual bool ShouldSerializeDeutsch_Sprache_Untersuchen_VerbalOpt() { return Deutsch_Sprache_Untersuchen_VerbalOpt.HasValue; }

    [XmlElement("Deutsch_Sprache_untersuchen_VerbalOpt")]
    public bool? Deutsch_Sprache_Untersuchen_VerbalOpt { get; set; }

    /// <summary>
    /// Required comes from DataAnnotations and only matters to code that runs validation;
    /// XmlSerializer ignores it. Because this is a plain bool, the value is always written, and if
    /// the element is absent on read it stays false.
    /// </summary>
    [Required]
    [XmlElement("Wahlunterricht_Hidden")]
    public bool Wahlunterricht_Hidden
    {
        get { return this._wahlunterricht_Hidden; }
        set { this._wahlunterricht_Hidden = value; }
    }

    [XmlElement("T_KlassenstufeFlex")]
    public string T_KlassenstufeFlex { get; set; }

    [XmlElement("T_AVHSVHItemText")]
    public string T_AVHSVHItemText { get; set; }

    [XmlElement("T_AVHSVH_KP")]
    public string T_AVHSVH_KP { get; set; }

    /// <summary>
    /// Same as Wahlunterricht_Hidden: always serialized, false when missing, and Required is seen
    /// only by validators.
    /// </summary>
    [Required]
    [XmlElement("AVHSVH_AnlageShown")]
    public bool AVHSVH_AnlageShown
    {
        get { return this._aVHSVH_AnlageShown; }
        set { this._aVHSVH_AnlageShown = value; }
    }
}
