/*
 * Defines a fixed set of German state values, each with a short code, a display text and an
 * ISO-style code, and maps input strings to them through Parse, falling back to Unknown.
 */
namespace PriraRen.Data.ContentModel;

public class BundeslandType
{
    private readonly string shortcut;
    private readonly string text;
    public string ShortCut => shortcut;
    public string Text => text;

    public string Iso { get; }

    /// <summary>
    /// The constructor is private, so the static fields below are the only instances and callers
    /// can compare them by reference.
    /// </summary>
    BundeslandType(string shortcut, string text, string iso)
    {
        this.shortcut = shortcut;
        this.text = text;
        this.Iso =iso;
    }

    public static readonly BundeslandType Saarland = new("Saar", "Saarland","SL");
    public static readonly BundeslandType Hessen = new("He", "Hessen","HE");
    public static readonly BundeslandType RLP = new("RLP", "Rheinland-Pfalz","RP");
    public static readonly BundeslandType BW = new("BW", "Baden-Württemberg","BW");
    public static readonly BundeslandType NDS = new("NDS", "Niedersachsen","NI");
    public static readonly BundeslandType Unknown = new("", "Unbekannt","");

    public static BundeslandType Parse(string s)
    {
        // The match ignores case and accepts either the short code or the ISO code, so "SL" and
        // "saar" both give Saarland; null, empty or any other text gives Unknown.
        return s?.ToLowerInvariant() switch
        {
            "saar" or "sl" => BundeslandType.Saarland,
            "he" => BundeslandType.Hessen,
            "rp" or "rlp" => BundeslandType.RLP,
            "bw" => BundeslandType.BW,
            "ni" or "nds" => BundeslandType.NDS,
            _ => BundeslandType.Unknown
        };
    }

    /// <summary>
    /// Returns the display text, for example "Rheinland-Pfalz" for RLP.
    /// </summary>
    public override string ToString()
    {
        return Text;
    }
}
