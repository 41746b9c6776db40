/*
 * Turns a parsed report-header licence into a storable entity. The public constructor copies each
 * field from XmlZeugniskopflizenz, replaces null texts with empty strings, encodes the header
 * image bytes as Base64 and converts each style through ToStyleDefinition. The private
 * parameterless constructor lets deserialisation build an empty instance and fill it through the
 * setters.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using PriraRen.Server.License;
using Newtonsoft.Json;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel;

/// <summary>
/// Stored form of a report-header licence (XmlZeugniskopflizenz): one school year and half of a school
/// licence, with the header image as Base64 text and the font styles as a JSON column.
/// </summary>
[ExportTsInterface]
[TsIgnoreBase]
public class Zeugniskopflizenz
{
    /// <summary>
    /// The constructor never sets Id, so a new instance carries the default Guid until something
    /// assigns one.
    /// </summary>
    [Key]
    public Guid Id { get; set; }

    /// <summary>
    /// The constructor leaves this null; the migration maps it to a nullable foreign key on
    /// Schullizenz.Kundennummer.
    /// </summary>
    public string? SchullizenzKundennummer { get; set; }

    public int Schuljahr { get; set; }

    /// <summary>
    /// SemesterType's value: 0 = Halbjahr, 1 = Jahr.
    /// </summary>
    public int Halbjahr { get; set; }

    public string Schulname { get; set; } = string.Empty;
    public string Schulort { get; set; } = string.Empty;
    public string Schuladresse { get; set; } = string.Empty;

    /// <summary>
    /// The header image, Base64 encoded.
    /// </summary>
    public string Zeugniskopf { get; set; } = string.Empty;

    public Zeugniskopflizenztyp Type { get; set; }
    public List<StyleDefinition> Styles { get; set; } = new();
    public bool HasKeineTeilkompetenzen { get; set; }
    public bool IsBilingual { get; set; }
    public bool IsSLSprachfoerderschule { get; set; }
    public bool SLSchuleingangsphaseVerbal { get; set; }
    public bool VersteckeTextRahmen { get; set; }
    public bool IsKostenlosTesten { get; set; }
    public int SchuljahrKostenlosTesten { get; set; }
    public bool IsBlocksatz { get; set; }
    public string? Signatur { get; set; }
    public string? SignaturEx { get; set; }
    public string? SignaturEx2 { get; set; }
    public bool Rahmen { get; set; }
    public bool SuppressBackgroundNote { get; set; }
    public bool NoteInZiffern { get; set; }
    public bool IsBWA4 { get; set; }
    public bool IsCloudDeactivated { get; set; }
    public bool IsHE4JNotenAusgeschrieben { get; set; }
    /// <summary>
    /// Nullable, unlike the other flags, so a null from the XML stays null instead of turning into
    /// false.
    /// </summary>
    public bool? IsFZ2011 { get; set; }

    [JsonConstructor]
    private Zeugniskopflizenz()
    {
    }

    public Zeugniskopflizenz(XmlZeugniskopflizenz xml)
    {
        Schuljahr = xml.Schuljahr;
        Halbjahr = xml.HalbjahrValue;
        Schulname = xml.Schulname ?? string.Empty;
        Schulort = xml.Schulort ?? string.Empty;
        Schuladresse = xml.Schuladresse ?? string.Empty;
        // A null image becomes an empty string, which fits the non-null column.
        Zeugniskopf = xml.Zeugniskopf == null ? string.Empty : Convert.ToBase64String(xml.Zeugniskopf);
        Type = xml.Type;
        // xml.Styles must not be null, because Select throws on a null source.
        Styles = xml.Styles.Select(ToStyleDefinition).ToList();
        HasKeineTeilkompetenzen = xml.HasKeineTeilkompetenzen;
        IsBilingual = xml.IsBilingual;
        IsSLSprachfoerderschule = xml.IsSLSprachfoerderschule;
        SLSchuleingangsphaseVerbal = xml.SLSchuleingangsphaseVerbal;
        VersteckeTextRahmen = xml.VersteckeTextRahmen;
        IsKostenlosTesten = xml.IsKostenlosTesten;
        SchuljahrKostenlosTesten = xml.SchuljahrKostenlosTesten;
        IsBlocksatz = xml.IsBlocksatz;
        Signatur = xml.Signatur;
        SignaturEx = xml.SignaturEx;
        SignaturEx2 = xml.SignaturEx2;
        Rahmen = xml.Rahmen;
        SuppressBackgroundNote = xml.SuppressBackgroundNote;
        NoteInZiffern = xml.NoteInZiffern;
        IsBWA4 = xml.IsBWA4;
        IsCloudDeactivated = xml.IsCloudDeactivated;
        IsHE4JNotenAusgeschrieben = xml.IsHE4JNotenAusgeschrieben;
        IsFZ2011 = xml.IsFZ2011;
    }

    /// <summary>
    /// Splits the XML font size, e.g. "12pt", into its number and unit.
    /// </summary>
    private static StyleDefinition ToStyleDefinition(XmlStyleDefinition xml)
    {
        var size = xml.FontSize ?? string.Empty;
        // Counts the leading run of digits, dots and commas; for "10,5 pt" that run is 4
        // characters long.
        var digits = size.TakeWhile(c => char.IsDigit(c) || c == '.' || c == ',').Count();
        // The comma becomes a dot, so "10,5" parses as 10.5 whatever the current culture. If
        // parsing fails, as for an empty or null size or a run like "1.2.3", fontSize stays 0.
        double.TryParse(size.Substring(0, digits).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var fontSize);
        // The unit is whatever follows the number, trimmed: "12pt" gives 12 and "pt", while "
        // 12pt" with a leading space gives 0 and "12pt".
        return new StyleDefinition
        {
            Name = xml.Name,
            FontString = xml.FontString ?? string.Empty,
            FontFamily = xml.FontFamily ?? string.Empty,
            FontWeight = xml.FontWeight ?? string.Empty,
            FontSize = fontSize,
            FontSizeUnit = size.Substring(digits).Trim(),
        };
    }
}
