using PriraRen.Server.Transfer.Interface;
using PriraRen.Server.Transfer.Xml;
using System;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;

namespace PriraRen.Server.Transfer
{
    public class ZipHelper
    {
        public static JahrgangItemData? GetMetaData(ZipArchive archive, string filename = "Jahrgang.xml")
        {
            // The file is matched by entry name alone, ignoring case and folder, so the first
            // match from any folder is used; without one the callers fall back to their defaults.
            var entry = archive.Entries.FirstOrDefault(
                (e) => string.Equals(e.Name, filename, StringComparison.InvariantCultureIgnoreCase));
            if (entry == null)
                return null;
            using (var stream = entry.Open())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(JahrgangItemData));
                return (JahrgangItemData)serializer.Deserialize(stream);
            }
        }
        
        
        public static TransferItemData GetTransferMetaData(ZipArchive archive)
        {
            // GetEntry needs the exact full path, so Transfer.xml is found only at the archive
            // root.
            var entry = archive.GetEntry("Transfer.xml");

            // A missing entry throws here instead of returning null.
            if (entry == null)
                throw new Exception("Die Transferinformationen sind nicht vorhanden.");
            using (var stream = entry.Open())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(TransferItemData));
                return (TransferItemData)serializer.Deserialize(stream);
            }
        }
    }
}
