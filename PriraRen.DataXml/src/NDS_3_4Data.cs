/*
 * Holds one record of form values for XML exchange through XmlSerializer, which maps each public
 * property to a child element. Text and grade values are plain strings, so the serializer writes
 * them verbatim and skips any that are null. Each nullable date, flag and number property is
 * paired with a ShouldSerialize method. The serializer calls that method before writing, and it
 * keeps an unset value out of the output entirely. On reading, any absent element leaves its
 * property at null.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
namespace PriraRen.DataXml {
    /// <summary>
    /// Has no XmlRoot attribute, so when it is serialized on its own the root element is named
    /// after the class.
    /// </summary>
    public class NDS_3_4Data {
        /// <summary>
        /// Each string property names its element explicitly, so renaming the property leaves the
        /// XML unchanged; a null string produces no element, while an empty string produces an
        /// empty one.
        /// </summary>
        [XmlElement("G_Deutsch_Note")]
        public string G_Deutsch_Note { get; set; }
        [XmlElement("G_Fremdsprache_Note")]
        public string G_Fremdsprache_Note { get; set; }
        [XmlElement("G_Sachunterricht_Note")]
        public string G_Sachunterricht_Note { get; set; }
        [XmlElement("G_Religion_Note")]
        public string G_Religion_Note { get; set; }
        [XmlElement("G_Mathematik_Note")]
        public string G_Mathematik_Note { get; set; }
        [XmlElement("G_Musik_Note")]
        public string G_Musik_Note { get; set; }
        [XmlElement("G_Kunst_Note")]
        public string G_Kunst_Note { get; set; }
        [XmlElement("G_Werken_Note")]
        public string G_Werken_Note { get; set; }
        [XmlElement("G_Gestalten_Note")]
        public string G_Gestalten_Note { get; set; }
        [XmlElement("G_Sport_Note")]
        public string G_Sport_Note { get; set; }
        [XmlElement("G_Herkunftssprache_Note")]
        public string G_Herkunftssprache_Note { get; set; }
        [XmlElement("T_Herkunftssprache")]
        public string T_Herkunftssprache { get; set; }
        [XmlElement("T_Arbeitsgemeinschaften")]
        public string T_Arbeitsgemeinschaften { get; set; }
        [XmlElement("T_Interessen")]
        public string T_Interessen { get; set; }
        [XmlElement("T_Arbeitsverhalten")]
        public string T_Arbeitsverhalten { get; set; }
        [XmlElement("T_Sozialverhalten")]
        public string T_Sozialverhalten { get; set; }
        [XmlElement("T_Bemerkungen")]
        public string T_Bemerkungen { get; set; }
        /// <summary>
        /// The element name ends in lower-case umgehen while the property ends in Umgehen; the
        /// attribute string is what incoming XML must match, so keep it as written if the property
        /// name is tidied.
        /// </summary>
        [XmlElement("T_Deutsch_Lesen_Texte_umgehen")]
        public string T_Deutsch_Lesen_Texte_Umgehen { get; set; }
        [XmlElement("T_Deutsch_Schreiben_Texte_verfassen")]
        public string T_Deutsch_Schreiben_Texte_Verfassen { get; set; }
        [XmlElement("T_Mathematik")]
        public string T_Mathematik { get; set; }
        [XmlElement("T_Freier_Text")]
        public string T_Freier_Text { get; set; }
        [XmlElement("T_AbgDatum")]
        public string T_AbgDatum { get; set; }
        [XmlElement("T_AbgSchuljahr")]
        public string T_AbgSchuljahr { get; set; }
        /// <summary>
        /// DataType dateTime makes the value read and write in xs:dateTime text form; with no
        /// element name given, the element takes the property name.
        /// </summary>
        [XmlElement(DataType = "dateTime")]
        public System.Nullable<System.DateTime> Formulardatum_Beratung { get; set; }
        /// <summary>
        /// XmlSerializer finds this method by the ShouldSerialize prefix plus the exact property
        /// name and writes the element only when it returns true, so a null date is left out rather
        /// than written as an empty or nil element; renaming either member alone silently breaks
        /// the pairing.
        /// </summary>
        public virtual Boolean ShouldSerializeFormulardatum_Beratung() {
            return this.Formulardatum_Beratung.HasValue;
        }
        [XmlElement("EN_Schulform_TrendDeutsch")]
        public string EN_Schulform_TrendDeutsch { get; set; }
        [XmlElement("EN_Schulform_TrendMathematik")]
        public string EN_Schulform_TrendMathematik { get; set; }
        [XmlElement("EN_Schulform_TrendFremdsprache")]
        public string EN_Schulform_TrendFremdsprache { get; set; }
        [XmlElement("EN_Schulform_TrendSachunterricht")]
        public string EN_Schulform_TrendSachunterricht { get; set; }
        /// <summary>
        /// Written as true or false when set; the empty XmlElement attribute only marks the
        /// property as an element named after itself.
        /// </summary>
        [XmlElement()]
        public System.Nullable<Boolean> Lernstandsbeschreibung { get; set; }
        public virtual Boolean ShouldSerializeLernstandsbeschreibung() {
            return this.Lernstandsbeschreibung.HasValue;
        }
        /// <summary>
        /// Stored as a nullable int; with the paired method below, null means no element, and on
        /// reading a missing element leaves it null rather than 0.
        /// </summary>
        [XmlElement()]
        public System.Nullable<int> FontSizeFactor { get; set; }
        public virtual Boolean ShouldSerializeFontSizeFactor() {
            return this.FontSizeFactor.HasValue;
        }
        [XmlElement()]
        public System.Nullable<int> Lernstand_FontSizeFactor { get; set; }
        public virtual Boolean ShouldSerializeLernstand_FontSizeFactor() {
            return this.Lernstand_FontSizeFactor.HasValue;
        }
        [XmlElement("T_Lernstand_Deutsch_HoerSehverstehen")]
        public string T_Lernstand_Deutsch_HoerSehverstehen { get; set; }
        [XmlElement("T_Lernstand_Deutsch_Leseverstehen")]
        public string T_Lernstand_Deutsch_Leseverstehen { get; set; }
        [XmlElement("T_Lernstand_Deutsch_Schreiben")]
        public string T_Lernstand_Deutsch_Schreiben { get; set; }
        [XmlElement("T_Lernstand_Deutsch_Muendlich")]
        public string T_Lernstand_Deutsch_Muendlich { get; set; }
        [XmlElement("T_Lernstand_Englisch")]
        public string T_Lernstand_Englisch { get; set; }
        [XmlElement("T_Lernstand_Mathematik")]
        public string T_Lernstand_Mathematik { get; set; }
        [XmlElement("T_Lernstand_WeitereFaecher")]
        public string T_Lernstand_WeitereFaecher { get; set; }
        [XmlElement("T_Lernstand_Mehrsprachigkeit")]
        public string T_Lernstand_Mehrsprachigkeit { get; set; }
        [XmlElement("T_Lernstand_Methodenkompetenzen")]
        public string T_Lernstand_Methodenkompetenzen { get; set; }
        [XmlElement("T_Lernstand_Empfehlungen")]
        public string T_Lernstand_Empfehlungen { get; set; }
        [XmlElement("T_Lernstand_SprachfoerderAm")]
        public string T_Lernstand_SprachfoerderAm { get; set; }
        [XmlElement("T_Lernstand_Sprachfoerderart")]
        public string T_Lernstand_Sprachfoerderart { get; set; }
        [XmlElement("T_Lernstand_AufnahmeAm")]
        public string T_Lernstand_AufnahmeAm { get; set; }
        [XmlElement("BS_Beschraenkung")]
        public string BS_Beschraenkung { get; set; }
        [XmlElement("T_Deutsch_Sprechen_Zuhoeren")]
        public string T_Deutsch_Sprechen_Zuhoeren { get; set; }
        [XmlElement("T_Mathe_Zahlen_Operationen")]
        public string T_Mathe_Zahlen_Operationen { get; set; }
        [XmlElement("T_Mathe_Groessen_Messen")]
        public string T_Mathe_Groessen_Messen { get; set; }
        [XmlElement("T_Mathe_Raum_Form")]
        public string T_Mathe_Raum_Form { get; set; }
        [XmlElement("T_Sachunterricht_Zeit_Geschichte")]
        public string T_Sachunterricht_Zeit_Geschichte { get; set; }
        [XmlElement("T_Sachunterricht_Gesellschaft_Politik")]
        public string T_Sachunterricht_Gesellschaft_Politik { get; set; }
        [XmlElement("T_Sachunterricht_Raum")]
        public string T_Sachunterricht_Raum { get; set; }
        [XmlElement("T_Sachunterricht_Natur")]
        public string T_Sachunterricht_Natur { get; set; }
        [XmlElement("T_Sachunterricht_Technik")]
        public string T_Sachunterricht_Technik { get; set; }
        [XmlElement("T_Fremdsprache_Kommunikative_Fertigkeiten")]
        public string T_Fremdsprache_Kommunikative_Fertigkeiten { get; set; }
        /// <summary>
        /// As with the Lesen entry above, the element spells sprachliche in lower case, unlike the
        /// property, and the attribute string is what must match.
        /// </summary>
        [XmlElement("T_Fremdsprache_Verfuegung_sprachliche_Mittel")]
        public string T_Fremdsprache_Verfuegung_Sprachliche_Mittel { get; set; }
        [XmlElement("T_Fremdsprache_Interkulturelle_Kompetenzen")]
        public string T_Fremdsprache_Interkulturelle_Kompetenzen { get; set; }
        [XmlElement("T_Fremdsprache_Methodenkompetenzen")]
        public string T_Fremdsprache_Methodenkompetenzen { get; set; }
        [XmlElement("T_Religion")]
        public string T_Religion { get; set; }
        [XmlElement("T_Musik")]
        public string T_Musik { get; set; }
        [XmlElement("T_Kunst")]
        public string T_Kunst { get; set; }
        [XmlElement("T_Gestalten")]
        public string T_Gestalten { get; set; }
        [XmlElement("T_Werken")]
        public string T_Werken { get; set; }
        [XmlElement("T_Sport")]
        public string T_Sport { get; set; }
        /// <summary>
        /// Follows the same nullable-flag pattern as Lernstandsbeschreibung, so it is absent from
        /// the XML when null.
        /// </summary>
        [XmlElement()]
        public System.Nullable<Boolean> Berichtszeugnis { get; set; }
        /// <summary>
        /// Because it is virtual, this method and the other ShouldSerialize methods can be
        /// overridden in a subclass to force or suppress the element regardless of the value.
        /// </summary>
        public virtual Boolean ShouldSerializeBerichtszeugnis() {
            return this.Berichtszeugnis.HasValue;
        }
        [XmlElement("T_Geistig_Typ")]
        public string T_Geistig_Typ { get; set; }
        [XmlElement("T_Deutsch")]
        public string T_Deutsch { get; set; }
        [XmlElement("T_Sachunterricht")]
        public string T_Sachunterricht { get; set; }
        [XmlElement("T_WerteNormen")]
        public string T_WerteNormen { get; set; }
        [XmlElement("T_Bezeichnung_PaedagogischerMitarbeiter")]
        public string T_Bezeichnung_PaedagogischerMitarbeiter { get; set; }
        [XmlElement("T_Fachtexte")]
        public string T_Fachtexte { get; set; }
        [XmlElement("T_Lern_Typ")]
        public string T_Lern_Typ { get; set; }
        /// <summary>
        /// These four Englisch entries are separate elements from the single T_Lernstand_Englisch
        /// field above, and both sets may appear in the same document.
        /// </summary>
        [XmlElement("T_Lernstand_Englisch_Sprechen")]
        public string T_Lernstand_Englisch_Sprechen { get; set; }
        [XmlElement("T_Lernstand_Englisch_Leseverstehen")]
        public string T_Lernstand_Englisch_Leseverstehen { get; set; }
        [XmlElement("T_Lernstand_Englisch_Schreiben")]
        public string T_Lernstand_Englisch_Schreiben { get; set; }
        [XmlElement("T_Lernstand_Englisch_Sprachmittlung")]
        public string T_Lernstand_Englisch_Sprachmittlung { get; set; }
    }
}
