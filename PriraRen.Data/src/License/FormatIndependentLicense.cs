/*
 * Holds the version fields and customer number shared by licenses stored as XML under the root
 * element "Lizenz"; XmlSchullizenz extends it with school-specific content.
 */
using System.Xml.Serialization;

namespace PriraRen.Server.License;

[XmlRoot("Lizenz")]
public class FormatIndependentLicense
{
    public const int CurrentFormatVersion = 1;

    private int formatVersion;
    private int contentVersion;
    private string? kundennummer;

    public FormatIndependentLicense()
    {
        // XmlSerializer runs this constructor before reading elements, so a file without a
        // FormatVersion element keeps the value 1.
        formatVersion = CurrentFormatVersion;
    }

    [XmlElement("FormatVersion")]
    public int FormatVersion
    {
        get => formatVersion;
        set => formatVersion = value;
    }

    [XmlElement("ContentVersion")]
    public int ContentVersion
    {
        get => contentVersion;
        set => contentVersion = value;
    }

    [XmlElement("Kundennummer")]
    public string? Kundennummer
    {
        get => kundennummer;
        set => kundennummer = value;
    }
}
