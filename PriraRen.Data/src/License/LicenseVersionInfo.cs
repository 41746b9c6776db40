/*
 * One entry in ProductVersionInfo.LicenseInfos. It pairs a customer number with its latest license
 * content version and the latest license file and executable entries, stored as strings.
 */
using System.Xml.Serialization;

namespace PriraRen.Server.License;

public class LicenseVersionInfo
{
    [XmlElement("LatestContentVersion")] public int LatestContentVersion { get; set; }

    [XmlElement("Kundennummer")] public string Kundennummer { get; set; } = string.Empty;

    [XmlElement("LatestLicenseFile")] public string LatestLicenseFile { get; set; } = string.Empty;

    [XmlElement("LatestLicenseExe")] public string LatestLicenseExe { get; set; } = string.Empty;
}
