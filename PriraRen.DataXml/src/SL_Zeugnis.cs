/*
 * Defines XML shapes for three documents and converts them to and from text with XmlSerializer.
 * SL_Zeugnis has root DocumentElement and SL_Zeugnissatz has root NewDataSet, and each holds one
 * Data child. In those children, each nullable value property is paired with a ShouldSerialize
 * method, and the serializer uses that method to drop the element when the value is null.
 * SLSchulConfig stamps CurrentVersion before writing itself as a string that declares utf-8.
 * Parsing returns defaults for empty or undeclared input, otherwise deserializes and rejects any
 * Version newer than CurrentVersion.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace PriraRen.DataXml
{
    /// <summary>
    /// XmlRoot renames the root element, so serializing a SL_Zeugnis writes DocumentElement, and
    /// reading expects that root name.
    /// </summary>
    [XmlRoot("DocumentElement")]
    public class SL_Zeugnis
    {
        /// <summary>
        /// If the Data element is absent when reading, Zeugnis is left null, so callers must check
        /// it before reading fields.
        /// </summary>
        [XmlElement("Data")]
        public SL_ZeugnisZeugnis Zeugnis { get; set; }
    }

    public class SL_ZeugnisZeugnis
    {
        [XmlElement("T_Bemerkungen")]
        public string T_Bemerkungen { get; set; }
        [XmlElement("T_Verbalbeurteilung")]
        public string T_Verbalbeurteilung { get; set; }
        [XmlElement("T_BesuchFoerderVon")]
        public string T_BesuchFoerderVon { get; set; }
        [XmlElement("T_BesuchFoerderBis")]
        public string T_BesuchFoerderBis { get; set; }
        [XmlElement("T_VerhaltenMitarbeit")]
        public string T_VerhaltenMitarbeit { get; set; }
        [XmlElement("G_Deutsch")]
        public string G_Deutsch { get; set; }
        /// <summary>
        /// The XML name uses lowercase "muendliche" while the property capitalizes it; the
        /// XmlElement name is what must match the data, so renaming the property alone leaves the
        /// format unchanged.
        /// </summary>
        [XmlElement("G_Deutsch_muendlicheDarstellung")]
        public string G_Deutsch_MuendlicheDarstellung { get; set; }
        [XmlElement("G_Deutsch_Lesen")]
        public string G_Deutsch_Lesen { get; set; }
        [XmlElement("G_Deutsch_Rechtschreiben")]
        public string G_Deutsch_Rechtschreiben { get; set; }
        [XmlElement("G_Sachunterricht")]
        public string G_Sachunterricht { get; set; }
        [XmlElement("G_Mathematik")]
        public string G_Mathematik { get; set; }
        [XmlElement("G_Religion")]
        public string G_Religion { get; set; }
        [XmlElement("G_BildendeKunst")]
        public string G_BildendeKunst { get; set; }
        [XmlElement("G_Musik")]
        public string G_Musik { get; set; }
        [XmlElement("G_Sport")]
        public string G_Sport { get; set; }
        [XmlElement("G_Schrift")]
        public string G_Schrift { get; set; }
        [XmlElement("HG_Verhalten")]
        public string HG_Verhalten { get; set; }
        [XmlElement("HG_Mitarbeit")]
        public string HG_Mitarbeit { get; set; }
        [XmlElement("G_Deutsch_schriftlicheDarstellung")]
        public string G_Deutsch_SchriftlicheDarstellung { get; set; }
        /// <summary>
        /// XmlSerializer finds a public method named ShouldSerialize followed by the property name
        /// and skips the element when it returns false; renaming the property without renaming its
        /// method breaks that pairing.
        /// </summary>
        [XmlElement("C_Pflichtunterricht")]
        public int? C_Pflichtunterricht { get; set; }
        //serialize only if value is not null
        public virtual bool ShouldSerializeC_Pflichtunterricht() => C_Pflichtunterricht.HasValue;
        [XmlElement("N_Pflichtunterrichttext")]
        public string N_Pflichtunterrichttext { get; set; }
        [XmlElement("T_EntwicklungsberichtA")]
        public string T_EntwicklungsberichtA { get; set; }
        [XmlElement("T_EntwicklungsberichtB")]
        public string T_EntwicklungsberichtB { get; set; }
        [XmlElement("T_EntwicklungsberichtC")]
        public string T_EntwicklungsberichtC { get; set; }
        [XmlElement("T_EntwicklungsberichtD")]
        public string T_EntwicklungsberichtD { get; set; }
        [XmlElement("T_EntwicklungsberichtE")]
        public string T_EntwicklungsberichtE { get; set; }
        [XmlElement("T_EntwicklungsberichtF")]
        public string T_EntwicklungsberichtF { get; set; }
        [XmlElement("T_EntwicklungsberichtG")]
        public string T_EntwicklungsberichtG { get; set; }
        [XmlElement("BS_Beschraenkung")]
        public string BS_Beschraenkung { get; set; }
        [XmlElement("FontSizeFactor")]
        public int? FontSizeFactor { get; set; }
        //serialize only if value is not null
        public virtual bool ShouldSerializeFontSizeFactor() => FontSizeFactor.HasValue;
        [XmlElement("T_Verhalten_Text")]
        public string T_Verhalten_Text { get; set; }
        [XmlElement("T_Mitarbeit_Text")]
        public string T_Mitarbeit_Text { get; set; }
        [XmlElement("T_Faehigkeiten")]
        public string T_Faehigkeiten { get; set; }
        /// <summary>
        /// The method comes before its property here, which does not matter because the serializer
        /// matches it by name, not by position.
        /// </summary>
        public virtual bool ShouldSerializeSchulbesuchsjahr()=> Schulbesuchsjahr.HasValue;
        [XmlElement("Schulbesuchsjahr")]
        public int? Schulbesuchsjahr { get; set; }
        [XmlElement("T_Erziehungsberechtigte")]
        public string T_Erziehungsberechtigte { get; set; }
        [XmlElement("T_Anschrift")]
        public string T_Anschrift { get; set; }
        [XmlElement("T_Teilnehmer")]
        public string T_Teilnehmer { get; set; }
        [XmlElement("T_Gespraechsinhalte")]
        public string T_Gespraechsinhalte { get; set; }
        [XmlElement("T_Vereinbarungen")]
        public string T_Vereinbarungen { get; set; }
        [XmlElement("T_WeitereBesprechungspunkte")]
        public string T_WeitereBesprechungspunkte { get; set; }
        [XmlElement("T_GespraechGefuehrtVon")]
        public string T_GespraechGefuehrtVon { get; set; }
        [XmlElement("T_Foerderschullehrer")]
        public string T_Foerderschullehrer { get; set; }
        [XmlElement("T_GespraechEinladungAm")]
        public string T_GespraechEinladungAm { get; set; }
        [XmlElement("T_GespraechEinladungAnzahl")]
        public string T_GespraechEinladungAnzahl { get; set; }
        [XmlElement("T_VorgeseheneGespraechsinhalte")]
        public string T_VorgeseheneGespraechsinhalte { get; set; }
        [XmlElement("T_Lernentwicklungsbericht")]
        public string T_Lernentwicklungsbericht { get; set; }
        [XmlElement("T_SchriftlicheMitteilungHinweise")]
        public string T_SchriftlicheMitteilungHinweise { get; set; }
        [XmlElement("T_ErgaenzendeErlaeuterungen")]
        public string T_ErgaenzendeErlaeuterungen { get; set; }
        [XmlElement("BS_BeschraenkungAnlage")]
        public string BS_BeschraenkungAnlage { get; set; }
        /// <summary>
        /// SL_ZeugnissatzData has a property with the same element name and the same omission rule,
        /// but the two types are separate and nothing here copies one into the other.
        /// </summary>
        [XmlElement("Zeugnislevel")]
        public int? Zeugnislevel { get; set; }
        //serialize only if value is not null
        public virtual bool ShouldSerializeZeugnislevel() => Zeugnislevel.HasValue;
        [XmlElement("ErgaenzendeErlaeuterungenAktiv")]
        public bool? ErgaenzendeErlaeuterungenAktiv { get; set; }
        //serialize only if value is not null
        public virtual bool ShouldSerializeErgaenzendeErlaeuterungenAktiv() => ErgaenzendeErlaeuterungenAktiv.HasValue;
        [XmlElement("T_BilingualerUnterricht")]
        public string T_BilingualerUnterricht { get; set; }
        [XmlElement("T_FormularTyp")]
        public string T_FormularTyp { get; set; }
        [XmlElement("BS_BeschraenkungAnlageFreitext")]
        public string BS_BeschraenkungAnlageFreitext { get; set; }
        [XmlElement("T_AnlageFreitext")]
        public string T_AnlageFreitext { get; set; }
        [XmlElement("AnlageFreitextAktiv")]
        public bool? AnlageFreitextAktiv { get; set; }
        //serialize only if value is not null
        public virtual bool ShouldSerializeAnlageFreitextAktiv() => AnlageFreitextAktiv.HasValue;
        [XmlElement("SuppressPflichtFranz")]
        public bool? SuppressPflichtFranz { get; set; }
        //serialize only if value is not null
        public virtual bool ShouldSerializeSuppressPflichtFranz() => SuppressPflichtFranz.HasValue;
    }

    /// <summary>
    /// Same single-Data layout as SL_Zeugnis, but under a different root element name, so the two
    /// types cannot read each other's XML.
    /// </summary>
    [XmlRoot("NewDataSet")]
    public class SL_Zeugnissatz
    {
        [XmlElement("Data")]
        public SL_ZeugnissatzData Data { get; set; }
    }

    public class SL_ZeugnissatzData
    {
        [XmlElement("T_Schulkonfiguration")]
        public string T_Schulkonfiguration { get; set; }
        [XmlElement("ErgaenzendeErlaeuterungen")]
        public bool? ErgaenzendeErlaeuterungen { get; set; }
        //serialize only if value is not null
        public virtual bool ShouldSerializeErgaenzendeErlaeuterungen() => ErgaenzendeErlaeuterungen.HasValue;
        [XmlElement("Zeugnislevel")]
        public int? Zeugnislevel { get; set; }
        //serialize only if value is not null
        public virtual bool ShouldSerializeZeugnislevel() => Zeugnislevel.HasValue;
    }

    [XmlRoot(ElementName = "SchulConfig")]
    public class SLSchulConfig
    {
        /// <summary>
        /// AsString always writes this value, and Parse throws for any stored Version above it; for
        /// example, a stored Version of 1 fails while 0 passes.
        /// </summary>
        public const int CurrentVersion = 0;

        /// <summary>
        /// Built once by the static constructor and used only by AsString; Parse creates its own
        /// instance on every call.
        /// </summary>
        private static readonly XmlSerializer serializer;
        public int Version { get; set; }

        /// <summary>
        /// Unlike the nullable fields above, this property has no ShouldSerialize method, and
        /// DefaultConfig leaves it null.
        /// </summary>
        public bool? PunkteSystem { get; set; }

        public string AsString()
        {
            // A plain StringWriter reports UTF-16, which XmlSerializer copies into the XML
            // declaration; the subclass makes the header say utf-8 even though the result is an
            // in-memory string.
            using var writer = new Utf8StringWriter();
            // This overwrites whatever Version the instance held, including one read by Parse, so
            // calling AsString mutates the object as well as reading it.
            Version = CurrentVersion;
            serializer.Serialize(writer, this);
            return writer.ToString();
        }

        /// <summary>
        /// The runtime runs the static constructor before the type is first used, so serializer is
        /// set by the time AsString needs it.
        /// </summary>
        static SLSchulConfig()
        {
            serializer = new XmlSerializer(typeof(SLSchulConfig));
        }
        
        /// <summary>
        /// Only Version is set; every other property keeps its default, and PunkteSystem stays
        /// null.
        /// </summary>
        public static SLSchulConfig DefaultConfig()
        {
            return new SLSchulConfig
            {
                Version = CurrentVersion,
            };
        }

        /// <summary>
        /// Traced: null or "" returns the default config; "&lt;SchulConfig&gt;…" without a
        /// declaration also returns the default; a declared document with Version 0 deserializes;
        /// one with Version 1 throws VersionException.
        /// </summary>
        public static SLSchulConfig Parse(string configAsString)
        {
            var result = DefaultConfig();
            if (string.IsNullOrEmpty(configAsString))
            {
                return result;
            }

            // Leading whitespace or a missing declaration makes the input count as not XML, so
            // defaults come back without any error.
            if (!configAsString.StartsWith("<?xml"))
            {
                return result;
            }

            var serializer = new XmlSerializer(typeof(SLSchulConfig));

            using var reader = new StringReader(configAsString);

            // Malformed XML after the declaration makes Deserialize throw
            // InvalidOperationException, which reaches the caller instead of falling back to
            // defaults.
            result = (SLSchulConfig)serializer.Deserialize(reader);
            // Values at or below CurrentVersion pass unchanged, so a stored negative Version is
            // accepted and AsString will later replace it with CurrentVersion.
            if (result != null && result.Version > CurrentVersion)
            {
                throw new VersionException();
            }

            return result;
        }
    }

    public class Utf8StringWriter : StringWriter
    {
        /// <summary>
        /// Only the reported encoding changes; the text stays a .NET string, and the reported value
        /// controls what XmlSerializer writes into the XML header.
        /// </summary>
        public override Encoding Encoding => Encoding.UTF8;
    }

    /// <summary>
    /// Thrown only by Parse when the stored Version exceeds CurrentVersion; it carries no message
    /// or extra data.
    /// </summary>
    public class VersionException : Exception
    {
    }
}
