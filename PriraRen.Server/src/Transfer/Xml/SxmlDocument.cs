using System.Xml.Serialization;

namespace PriraRen.Server.Transfer.Xml
{
    /// <summary>
    /// The namespace is part of the root's identity; a file without it is rejected by
    /// RenvodorXmlReader.ReadSxml.
    /// </summary>
    [XmlRoot("SchoolDataSet", Namespace = "http://tempuri.org/SchoolDataSet.xsd")]
    public class SxmlDocument
    {
        public Schule Schule { get; set; }
    }

    public class Schule
    {        
        public string Bezeichnung_Schulleiter { get; set; }
        public string Bezeichnung_Klassenleiter { get; set; }
        public int id { get; set; }
        public string Bundesland { get; set; }
        public string? Extension { get; set; }
    }
}
