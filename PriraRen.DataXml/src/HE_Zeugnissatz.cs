/*
 * Defines an XML shape with a NewDataSet root holding one Data element whose properties
 * XmlSerializer writes. Strings are omitted when null, the nullable flags are written only when
 * set, and AT_AnlageTyp falls back to Allgm.
 */
namespace PriraRen.DataXml;

using System.ComponentModel;using System.Xml.Serialization;

[XmlRoot("NewDataSet")]
public class HE_Zeugnissatz
{
    [XmlElement("Data")]
    public HE_ZeugnissatzData Data { get; set; }
}

public class HE_ZeugnissatzData
{
    [XmlElement("T_FremdspracheBezeichnung")]
    public string T_FremdspracheBezeichnung { get; set; }

    /// <summary>
    /// XmlSerializer honors DefaultValue by leaving the element out when the value equals Allgm.
    /// The backing field also starts as Allgm, so a file without AT_AnlageTyp reads back as Allgm.
    /// The two strings must stay equal for that round trip to hold.
    /// </summary>
    [DefaultValue("Allgm")]
    [XmlElement("AT_AnlageTyp")]
    public string AT_AnlageTyp
    {
        get { return this._aT_AnlageTyp; }
        set { this._aT_AnlageTyp = value; }
    }

    [XmlElement("T_KP_AVHSVH")]
    public string T_KP_AVHSVH { get; set; }

    [XmlElement("T_KP_Deutsch_Sprechen_Zuhoeren")]
    public string T_KP_Deutsch_Sprechen_Zuhoeren { get; set; }

    [XmlElement("T_KP_Deusch_Texte_verfassen")]
    public string T_KP_Deusch_Texte_Verfassen { get; set; }

    [XmlElement("T_KP_Deutsch_Sprache_untersuchen")]
    public string T_KP_Deutsch_Sprache_Untersuchen { get; set; }

    [XmlElement("T_KP_Deutsch_Lesen_UmgangTxtMedien")]
    public string T_KP_Deutsch_Lesen_UmgangTxtMedien { get; set; }

    [XmlElement("T_KPColumnDefinition")]
    public string T_KPColumnDefinition { get; set; }

    /// <summary>
    /// Each of the three bool? flags is written only when it has a value, through the
    /// ShouldSerialize naming pattern.
    /// </summary>
    public virtual bool ShouldSerializeAnlageKeineUnterschriften() { return AnlageKeineUnterschriften.HasValue;
     }

    [XmlElement("AnlageKeineUnterschriften")]
    public bool? AnlageKeineUnterschriften { get; set; }

    public virtual bool ShouldSerializeBemerkungDeutschAnlageAktiv() { return BemerkungDeutschAnlageAktiv.HasValue;
     }

    [XmlElement("BemerkungDeutschAnlageAktiv")]
    public bool? BemerkungDeutschAnlageAktiv { get; set; }

    public virtual bool ShouldSerializeBemerkungAsvAnlageAktiv() { return BemerkungAsvAnlageAktiv.HasValue;
     }

    [XmlElement("BemerkungAsvAnlageAktiv")]
    public bool? BemerkungAsvAnlageAktiv { get; set; }

    [XmlIgnore]
    private string _aT_AnlageTyp = "Allgm";
}
