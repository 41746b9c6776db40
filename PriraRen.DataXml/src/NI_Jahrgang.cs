/*
 * XML wrapper with a DocumentElement root and one Data element. Its nullable EinladungBeratungAm
 * is written as xs:dateTime only when set, through the ShouldSerialize method.
 */
namespace PriraRen.DataXml;

using System;using System.Collections.Generic;using System.ComponentModel;using System.Diagnostics;using System.Xml.Serialization;

[XmlRoot("DocumentElement")]
public class NI_Jahrgang
{
    [XmlElement("Data")]
    public NDS_SchuleData Data { get; set; }
}

public class NDS_SchuleData
{
    public virtual bool ShouldSerializeEinladungBeratungAm() { return EinladungBeratungAm.HasValue;
     }

    [XmlElement("EinladungBeratungAm", DataType = "dateTime")]
    public System.DateTime? EinladungBeratungAm { get; set; }
}
