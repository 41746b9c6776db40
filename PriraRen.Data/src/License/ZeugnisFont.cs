namespace PriraRen.Server.License;

/// <summary>
/// The report-card elements that have a font style of their own.
/// </summary>
public enum ZeugnisFont
{
    Zeugnistitel,
    Schuljahr,
    Ueberschriften,
    Ueberschriften2,
    Ueberschriften3,
    Verbalbeurteilung_Text,
    Allgemeiner_Zeugnis_Text,
    Schuelername,
    SchuelerGebDat,
    SchuelerGebOrt,
    Schuelerelement_Beschriftung,
    Unterschriften_Beschriftung,
    Versaeumnisse_Beschriftung,
    Versaeumnisse_Text,
    Zeugnisausgabe_Datum,
    Zeugnisausgabe_Ort,
    Fusstext,
    Noten_Beschriftung,
    Noten_Text,
    Versetzungsvermerk_Kleiner,
    Konferenz_Datum,
    Bemerkungen_Text,
    Koennensprofil_Text
}
