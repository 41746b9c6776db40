/*
 * Metadata read by ZipHelper.GetMetaData and written by RenvodorXmlWriter.WriteJahrgangXml: a
 * title, a Guid string and the Guids already imported.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using PriraRen.Server.Transfer.Interface;

namespace PriraRen.Server.Transfer.Xml
{
    [XmlRoot("JahrgangItemData")]
    public class JahrgangItemData : IJahrgangItemData
    {
        private string title;
        private string guid;
        private readonly List<string> alreadyImported = new List<string>();

        [XmlElement("Title")]
        public string Title { get => title; set => title = value; }

        [XmlElement("Guid")]
        public string Guid { get => guid; set => guid = value; }

        /// <summary>
        /// The property is get-only, yet XmlSerializer fills it while reading by adding each Guid
        /// item to the existing list.
        /// </summary>
        [XmlArray("AlreadyImported")]
        [XmlArrayItem("Guid", typeof(string))]
        public List<string> AlreadyImported => alreadyImported;
    }
}
