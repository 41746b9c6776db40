/*
 * XML form of a school license. It adds to the inherited version fields a Bundesland, a list of
 * Zeugniskopf licenses, and an optional date written as xsi:nil when null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PriraRen.Data.ContentModel;

namespace PriraRen.Server.License;

[XmlRoot("Lizenz")]
public class XmlSchullizenz : FormatIndependentLicense
{
    private readonly List<XmlZeugniskopflizenz> zeugniskopfLicenses = [];
    private BundeslandType bundesland = BundeslandType.Unknown;

    public BundeslandType Bundesland => bundesland;

    /// <summary>
    /// The Bundesland is written as its ShortCut and read back through BundeslandType.Parse. It
    /// stays Unknown when the element is absent.
    /// </summary>
    [XmlElement("Bundesland")]
    public string BundeslandShortCut
    {
        get => bundesland.ShortCut;
        set => bundesland = BundeslandType.Parse(value);
    }

    [XmlArray("ZeugniskopfLizenzen")]
    [XmlArrayItem("ZeugniskopfLizenz", typeof(XmlZeugniskopflizenz))]
    public List<XmlZeugniskopflizenz> ZeugniskopfLicenses => zeugniskopfLicenses;

    [XmlElement("ReadOnlyRestrictedFrom", IsNullable = true)]
    public DateTime? ReadOnlyRestrictedFrom { get; set; }
}
