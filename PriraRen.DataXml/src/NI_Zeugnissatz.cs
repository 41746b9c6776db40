/*
 * Declares the XmlSerializer shapes for a document rooted at NewDataSet that holds one Data
 * element of five optional dates, plus a separate pair of two strings.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
namespace PriraRen.DataXml {
    /// <summary>
    /// Reading expects the root element to be exactly NewDataSet; a Data child fills Data, and a
    /// missing one leaves it null.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("NewDataSet")]
    public class NI_Zeugnissatz {
        [XmlElement("Data")]
        public NDS_4_HJ_ZeugnissatzData Data { get; set; }
    }
    /// <summary>
    /// Each date follows the dateTime-plus-ShouldSerialize pattern, so only the dates that are set
    /// appear in the output.
    /// </summary>
    public class NDS_4_HJ_ZeugnissatzData {
        [XmlElement(DataType = "dateTime")]
        public System.Nullable<System.DateTime> Formulardatum_Beratung { get; set; }
        public virtual Boolean ShouldSerializeFormulardatum_Beratung() { return this.Formulardatum_Beratung.HasValue; }
        [XmlElement(DataType = "dateTime")]
        public System.Nullable<System.DateTime> BeratungsEmpfangsbestZurueckBisZum { get; set; }
        public virtual Boolean ShouldSerializeBeratungsEmpfangsbestZurueckBisZum() { return this.BeratungsEmpfangsbestZurueckBisZum.HasValue; }
        [XmlElement(DataType = "dateTime")]
        public System.Nullable<System.DateTime> AnmeldungDeadline { get; set; }
        public virtual Boolean ShouldSerializeAnmeldungDeadline() { return this.AnmeldungDeadline.HasValue; }
        [XmlElement(DataType = "dateTime")]
        public System.Nullable<System.DateTime> AnmeldungEmpfangsbestDeadline { get; set; }
        public virtual Boolean ShouldSerializeAnmeldungEmpfangsbestDeadline() { return this.AnmeldungEmpfangsbestDeadline.HasValue; }
        [XmlElement(DataType = "dateTime")]
        public System.Nullable<System.DateTime> AnmeldungFormularDatum { get; set; }
        public virtual Boolean ShouldSerializeAnmeldungFormularDatum() { return this.AnmeldungFormularDatum.HasValue; }
    }
    /// <summary>
    /// Without attributes, both properties map to elements named Fach and Text.
    /// </summary>
    public class NIFachText {
        public string Fach { get; set; }
        public string Text { get; set; }
    }
}
