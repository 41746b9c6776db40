/*
 * XML root holding the latest product version as text, an update file entry and the
 * LicenseVersionInfo list. The list is a public field, which XmlSerializer handles like a
 * property.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PriraRen.Server.License;

[XmlRoot("ProductVersionInfo")]
public class ProductVersionInfo
{
    [XmlElement("LatestVersion")] public string LatestVersionString { get; set; } = string.Empty;

    [XmlElement("LatestExecutableUpdateFile")]
    public string LatestExecutableUpdateFile { get; set; } = string.Empty;

    [XmlArray("LicenseInfos")]
    [XmlArrayItem("LicenseInfo", typeof(LicenseVersionInfo))]
    public List<LicenseVersionInfo> LicenseInfos = [];
}
