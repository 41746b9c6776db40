using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace PriraRen.Server.Transfer.Xml
{
    public class RenvodorXmlReader
    {
        public static PropertiesDocument ReadPropertiesXml(StringReader stringReader)
        {
            // CheckCharacters is off so that characters invalid in XML do not stop the read; the
            // same setting is used in every reader here.
            XmlReaderSettings settings = new XmlReaderSettings { CheckCharacters = false  };
            using (XmlReader reader = XmlReader.Create(stringReader, settings))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(PropertiesDocument));
                // The root element must match the XmlRoot of PropertiesDocument, "Properties", or
                // Deserialize throws InvalidOperationException.
                return (PropertiesDocument)serializer.Deserialize(reader);
            }
        }
        
        /// <summary>
        /// Liest eine XML-Zeichenkette ein, und erzeugt eine Instanz der Datenstruktur der übergebenen Klasse.
        /// </summary>
        /// <returns>Eine Instanz der Datenstruktur der übergebenen Klasse</returns>
        public static SxmlDocument ReadSxml(StringReader stringReader)
        {
            XmlReaderSettings settings = new XmlReaderSettings { CheckCharacters = false  };
            using (XmlReader reader = XmlReader.Create(stringReader, settings))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SxmlDocument));
                return (SxmlDocument)serializer.Deserialize(reader);
            }
        }
        
        /// <summary>
        /// Liest eine XML-Zeichenkette ein, und erzeugt eine Instanz der Datenstruktur der übergebenen Klasse.
        /// </summary>
        /// <returns>Eine Instanz der Datenstruktur der übergebenen Klasse</returns>
        public static FxmlDocument ReadFxml(StringReader stringReader)
        {
            XmlReaderSettings settings = new XmlReaderSettings { CheckCharacters = false  };
            using (XmlReader reader = XmlReader.Create(stringReader, settings))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(FxmlDocument));
                return (FxmlDocument)serializer.Deserialize(reader);
            }
        }
        
        /// <summary>
        /// Liest eine XML-Zeichenkette ein, und erzeugt eine Instanz der Datenstruktur der übergebenen Klasse.
        /// </summary>
        /// <returns>Eine Instanz der Datenstruktur der übergebenen Klasse</returns>
        public static T? ReadExtension<T>(string? extension)
        {
            if(string.IsNullOrEmpty(extension))
                return default(T);
            
            using (StringReader stringReader = new StringReader(extension))
            {
                XmlReaderSettings settings = new XmlReaderSettings { CheckCharacters = false  };
                using (XmlReader reader = XmlReader.Create(stringReader, settings))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    return (T)serializer.Deserialize(reader);
                }
            }
        }
    }
}
