/*
 * Keeps an ordered list of header strings and turns it to and from an XML string with
 * XmlSerializer, which uses the parameterless constructor when reading.
 */
namespace PriraRen.DataXml;

using System.Collections.Generic;using System.IO;using System.Xml;using System.Xml.Serialization;

public class KPColumnDefinition
{
    public List<string> Headers { get; set; } = [];

    public KPColumnDefinition()
    {
    }

    public KPColumnDefinition(string[] defaultColumns)
    {
        Headers ??= [];
        // Header order follows defaultColumns; passing null makes AddRange throw.
        Headers.AddRange( defaultColumns );
    }

    /// <summary>
    /// Derived from Headers and kept out of the XML.
    /// </summary>
    [XmlIgnore]
    public int Count => Headers.Count;

    public string Serialize()
    {
        var serializer = new XmlSerializer(typeof(KPColumnDefinition));
        using var writer = new Utf8StringWriter();
        serializer.Serialize(writer, this);
        return writer.ToString();
    }

    public static KPColumnDefinition? Deserialize(string s)
    {
        var serializer = new XmlSerializer(typeof(KPColumnDefinition));
        using var reader = new StringReader(s);
        return (KPColumnDefinition?)serializer.Deserialize(reader);
    }
}
