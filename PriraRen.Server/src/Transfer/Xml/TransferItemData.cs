/*
 * Metadata of a transfer archive, read from its Transfer.xml entry by
 * ZipHelper.GetTransferMetaData and written by RenvodorXmlWriter.WriteTransferXml. Each property
 * maps to one named element under the TransferMetaData root.
 */
using System;
using System.Xml.Serialization;

using PriraRen.Server.Transfer.Interface;

namespace PriraRen.Server.Transfer.Xml
{
    [XmlRoot("TransferMetaData")]
    public class TransferItemData : ITransferItemData
    {
        private Guid guid;
        private string passwordHash;
        private int databaseVersion;
        private string kundennummer;
        private string zeugnisInfo;

        [XmlElement("Guid")]
        public Guid Guid { get => guid; set => guid = value; }

        [XmlElement("PasswordHash")]
        public string PasswordHash { get => passwordHash; set => passwordHash = value; }

        [XmlElement("DatabaseVersion")]
        public int DatabaseVersion { get => databaseVersion; set => databaseVersion = value; }

        [XmlElement("Kundennummer")]
        public string Kundennummer { get => kundennummer; set => kundennummer = value; }

        [XmlElement("ZeugnisInfo")]
        public string ZeugnisInfo { get => zeugnisInfo; set => zeugnisInfo = value; }

        /// <summary>
        /// Returns the same field as ZeugnisInfo, which stays null when the element is absent.
        /// </summary>
        public String? GetZeugnisInfo()
        {
            return zeugnisInfo;
        }
    }
}
