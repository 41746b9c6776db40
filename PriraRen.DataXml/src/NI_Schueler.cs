/*
 * XML wrapper with a DocumentElement root holding one Data element of string fields and an
 * optional date, read and written by XmlSerializer. Null strings are omitted from the output.
 */
namespace PriraRen.DataXml;

using System.ComponentModel.DataAnnotations;using System.Xml.Serialization;

[XmlRoot("DocumentElement")]
public class NI_Schueler
{
    [XmlElement("Data")]
    public NDS_SchülerData Data { get; set; }
}

public class NDS_SchülerData
{
    [XmlElement("EN_Schulform_SchulformEltern")]
    public string EN_Schulform_SchulformEltern { get; set; }

    /// <summary>
    /// XmlSerializer calls this method by name and skips the element when EinladungBeratungAm is
    /// null, so a missing element reads back as null.
    /// </summary>
    public virtual bool ShouldSerializeEinladungBeratungAm() { return EinladungBeratungAm.HasValue;
     }

    [XmlElement("EinladungBeratungAm", DataType = "dateTime")]
    public System.DateTime? EinladungBeratungAm { get; set; }

    [XmlElement("T_EinladungBeratungUm")]
    public string T_EinladungBeratungUm { get; set; }

    [XmlElement("EN_Schulform_SchulformEmpfohlen")]
    public string EN_Schulform_SchulformEmpfohlen { get; set; }

    [XmlElement("T_SchulformEmpfehlungBegruendung")]
    public string T_SchulformEmpfehlungBegruendung { get; set; }

    [XmlElement("T_AnmeldungDefaultSchule")]
    public string T_AnmeldungDefaultSchule { get; set; }

    [XmlElement("EN_Schulform_TrendKlassenlehrer")]
    public string EN_Schulform_TrendKlassenlehrer { get; set; }

    [XmlElement("EN_Schulform_SchulformTrend")]
    public string EN_Schulform_SchulformTrend { get; set; }
}
