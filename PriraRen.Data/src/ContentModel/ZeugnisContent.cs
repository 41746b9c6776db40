/*
 * Holds the editable content of one Zeugnis as plain public properties: the Faecher and layout
 * overrides, the Schueler name fields, absence counts, and many texts, dates and flags for
 * attachments, conversations and protocols. Unlike the other JSON classes, it has no opt-in
 * attribute, so Newtonsoft serializes every public property by default.
 */
using PriraRen.Server.Jahrgang;
using Newtonsoft.Json;

namespace PriraRen.Server.ContentModel;

public class ZeugnisContent
{
    /// <summary>
    /// Both lists start empty, so code can add Faecher or layouts without first checking for null.
    /// </summary>
    public List<Fach> Faecher { get; set; } = [];
    public List<UserLayoutFormular> Layouts { get; set; } = [];

    public string SchuelerName { get; set; }
    public string SchuelerVorname { get; set; }
    public string SchuelerTyp { get; set; }

    /// <summary>
    /// The absence counts are nullable, so an unset count stays distinct from zero.
    /// </summary>
    public int? FehltageEntschuldigt { get; set; }
    public int? FehltageUnentschuldigt { get; set; }
    public int? FehlstundenEntschuldigt { get; set; }
    public int? FehlstundenUnentschuldigt { get; set; }

    /// <summary>
    /// This is the only property here marked RenvodorDoNotCopy, as are the link fields on
    /// ZeugnisContainer.
    /// </summary>
    [RenvodorDoNotCopy] public string Zeugnisausgabedatum { get; set; }
    public string VersetzungsvermerkTyp { get; set; }
    public string VersetzungsvermerkText { get; set; }
    public string Bemerkungen { get; set; }
    public string FormularTyp { get; set; }
    public string ZeugnisTyp { get; set; }
    public string Beschraenkung { get; set; }
    /// <summary>
    /// The font size factors are nullable ints; the others, further down, are for the Anlage,
    /// Protokoll, Lernstand and Beilage sections.
    /// </summary>
    public int? FontSizeFactor { get; set; }
    public int? FontSizeFactorAnlage { get; set; }
    public string Sprachenportfolio { get; set; }
    public int? Schulbesuchsjahr { get; set; }
    public string BesondereFaehigkeiten { get; set; }
    public int? Zeugnislevel { get; set; }
    public string AnlageFreitext { get; set; }
    /// <summary>
    /// Each Aktiv flag is a plain bool that defaults to false, and it is kept separate from its
    /// matching text property.
    /// </summary>
    public bool AnlageFreitextAktiv { get; set; }
    public string Erlaeuterungen { get; set; }
    public bool ErlaeuterungenAktiv { get; set; }
    public string BeschraenkungAnlage { get; set; }
    public string BeschraenkungAnlageFreitext { get; set; }

    public string Erziehungsberechtigte { get; set; }
    public string Anschrift { get; set; }
    public string Teilnehmer { get; set; }
    public string Gespraechsinhalte { get; set; }
    public string Vereinbarungen { get; set; }
    public string WeitereBesprechungspunkte { get; set; }
    public string GespraechGefuehrtVon { get; set; }
    public string Foerderschullehrer { get; set; }
    public string GespraechEinladungAm { get; set; }
    public string GespraechEinladungAnzahl { get; set; }
    public string VorgeseheneGespraechsinhalte { get; set; }
    public string Lernentwicklungsbericht { get; set; }
    public string SchriftlicheMitteilungHinweise { get; set; }
    public string EntwicklungZusammenfassung { get; set; }
    public string AnlageTyp { get; set; }
    public string BeteiligtePersonen { get; set; }
    public string Protokolltext { get; set; }
    public string Ziel { get; set; }
    /// <summary>
    /// These nullable bools allow three states: true, false, or not chosen.
    /// </summary>
    public bool? EmpfehlungRealschule { get; set; }
    public bool? EmpfehlungGymnasium { get; set; }
    /// <summary>
    /// Dates such as Protokolldatum and Abgangsdatum are stored as strings, so this class does no
    /// date parsing or validation.
    /// </summary>
    public string Protokolldatum { get; set; }
    public string GespraechsatzTyp { get; set; }
    public string SpsTyp { get; set; }
    /// <summary>
    /// UseKPProtokoll, AbgangUebergangsfrist and AusnahmeVerbal are non-nullable and default to
    /// false.
    /// </summary>
    public bool UseKPProtokoll { get; set; }
    public bool AbgangUebergangsfrist { get; set; }
    public string KlassenbezeichnungUebergangsfrist { get; set; }
    public string AbgangszeugnisTyp { get; set; }
    public bool? BeteiligtePersonenVisibleOverride { get; set; }
    public bool? UnterschriftSchuelerVisibleOverride { get; set; }
    public string SpsText { get; set; }
    public int? FontSizeFactorProtokoll { get; set; }
    public bool AusnahmeVerbal { get; set; }
    public string SprachenportfolioSprache { get; set; }
    public string Teilgenommen { get; set; }

    /// <summary>
    /// SchulbesuchsjahrText sits beside the numeric Schulbesuchsjahr, and this class does not keep
    /// the two in step.
    /// </summary>
    public string SchulbesuchsjahrText { get; set; }
    public string KlasseLerngruppe { get; set; }
    public string IntensivklasseVon { get; set; }
    public string IntensivklasseBis { get; set; }
    public string IntensivklasseTyp { get; set; }
    public string KlassenstufeFlex { get; set; }
    public string BemerkungDeutschAnlage { get; set; }
    public string BemerkungAsvAnlage { get; set; }
    public string Arbeitsgemeinschaften { get; set; }
    public string Interessen { get; set; }
    public string Abgangsdatum { get; set; }
    public string Abgangsschuljahr { get; set; }
    public bool AnlageLernstandAktiv { get; set; }
    public int? FontSizeFactorLernstand { get; set; }
    public string LernstandEmpfehlungen { get; set; }
    public string LernstandSprachfoerderAm { get; set; }
    public string LernstandSprachfoerderart { get; set; }
    public string LernstandAufnahmeAm { get; set; }
    public string BezeichnungPaedagogischerMitarbeiter { get; set; }
    public string GeistigTyp { get; set; }
    public string LernTyp { get; set; }
    public string NormalTyp { get; set; }
    public string Hinweise { get; set; }

    public string Religionsunterricht { get; set; }
    public string BeilageTyp { get; set; }
    /// <summary>
    /// GespraechErwuenscht is nullable like the Empfehlung flags, so an unanswered value differs
    /// from false.
    /// </summary>
    public bool? GespraechErwuenscht { get; set; }
    public int? FontSizeFactorBeilage { get; set; }
}
