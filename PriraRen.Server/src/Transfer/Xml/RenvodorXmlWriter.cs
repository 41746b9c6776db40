/*
 * Turns the transfer documents into XML with XmlSerializer. Four methods each serialize one
 * document type into a new MemoryStream, and WriteExtension turns an object of any type into an
 * XML string. RenvodorXmlReader and ZipHelper read the same types back, so changing a type's XML
 * attributes changes both what is written and what is accepted.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace PriraRen.Server.Transfer.Xml
{
    public class RenvodorXmlWriter
    {
        public static Stream WriteSxml(SxmlDocument sxmlDocument)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SxmlDocument));
            MemoryStream stream = new MemoryStream();
            serializer.Serialize(stream, sxmlDocument);
            // Rewinds to the start so the caller can read or copy the XML right away; the caller
            // owns the returned stream and must dispose it.
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            return stream;            
        }

        public static Stream WriteFxml(FxmlDocument fxmlDocument)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(FxmlDocument));
            MemoryStream stream = new MemoryStream();
            serializer.Serialize(stream, fxmlDocument);
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            return stream;            
        }

        public static Stream WriteJahrgangXml(JahrgangItemData jahrgangItemData)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(JahrgangItemData));
            MemoryStream stream = new MemoryStream();
            serializer.Serialize(stream, jahrgangItemData);
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            return stream;            
        }
        
        public static Stream WriteTransferXml(TransferItemData transferItemData)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TransferItemData));
            MemoryStream stream = new MemoryStream();
            serializer.Serialize(stream, transferItemData);
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            return stream;            
        }
        
        /// <summary>
        /// Schreibt die angegebene Extension in einen String.
        /// </summary>
        /// <param name="extension">Die Extension, die zu serialisieren ist.</param>
        /// <returns>Die Extension im xml-Format als String.</returns>
        public static string? WriteExtension<T>(T extension)
        {
            // The result has no XML declaration, and the writer's character check is turned off,
            // matching the reader settings that RenvodorXmlReader.ReadExtension uses when it reads
            // such a string back.
            var settings = new XmlWriterSettings { OmitXmlDeclaration = true, CheckCharacters = false };
            using (StringWriter textWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings ))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    serializer.Serialize(xmlWriter, extension);
                    return textWriter.ToString();
                }
            }
        }
    }
}
