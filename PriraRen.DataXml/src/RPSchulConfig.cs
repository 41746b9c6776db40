using System.IO;
using System.Xml.Serialization;



#pragma warning disable CS1591

namespace PriraRen.DataXml;


/// <summary>
/// Settings record stored under the root element "SchulConfig".
/// </summary>
[XmlRoot(ElementName = "SchulConfig")]
public class RPSchulConfig
{
	/// <summary>
	/// One shared serializer, built once for the type and reused by AsString.
	/// </summary>
	private static readonly XmlSerializer serializer = new XmlSerializer(typeof(RPSchulConfig));
	public int Version { get; set; } = 0;
	public bool KPItemsPublic { get; set; }

	public bool? IsKPActive { get; set; }

	public const int CurrentVersion = 0;

	public string AsString()
	{
		using (Utf8StringWriter textWriter = new Utf8StringWriter())
		{
			// Stamps the current version before writing, so the output always carries
			// CurrentVersion whatever was read.
			Version = CurrentVersion;
			serializer.Serialize(textWriter, this);
			return textWriter.ToString();
		}
	}

	public static RPSchulConfig DefaultConfig()
	{
		return new RPSchulConfig()
		{
			Version = RPSchulConfig.CurrentVersion,
		};
	}

	/// <summary>
	/// Empty input and text that does not start with an XML declaration both give the defaults
	/// instead of failing.
	/// </summary>
	public static RPSchulConfig Parse(string configAsString)
	{
		RPSchulConfig result = DefaultConfig();
		if (string.IsNullOrEmpty(configAsString))
		{
			// Use defaults
			return result;
		}

		if (!configAsString.StartsWith("<?xml"))
		{
			// Legacy text
			return result;
		}

		XmlSerializer deserializer = new XmlSerializer(typeof(RPSchulConfig));
		using (var reader = new StringReader(configAsString))
		{
            var config = (RPSchulConfig?)deserializer.Deserialize(reader);
            // Any Version above CurrentVersion comes from a newer format with settings this
            // code cannot handle, so it is rejected rather than loaded with parts missing.
            if (config != null && config.Version > CurrentVersion)
            {
                // We have a newer version and don't know all the configs
                throw new VersionException();
            }
            return config!;
        }
	}
}
