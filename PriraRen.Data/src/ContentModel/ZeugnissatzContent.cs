namespace PriraRen.Server.ContentModel;

/// <summary>
/// Decrypted payload of a ZeugnissatzContainer; dates are "dd.MM.yyyy" text and state-specific fields stay
/// null where unused.
/// </summary>
public class ZeugnissatzContent
{
    public string? Klassenbezeichnung { get; set; }
    public string? Klassenleitung { get; set; }
    public string? Schulleitung { get; set; }
    public string? Zeugnisausgabedatum { get; set; }
    public string? Klassenkonferenzdatum { get; set; }
    public string? Wiederbeginn { get; set; }
    public string? WiederbeginnUhrzeit { get; set; }
    public string? SprachenportfolioSprache { get; set; }
    public string? ProtokollDatum { get; set; }
    public string? FremdspracheBezeichnung { get; set; }
    public string? AnlageTyp { get; set; }
    public int? Zeugnislevel { get; set; }
    public bool ErgaenzendeErlaeuterungen { get; set; }
    public bool Is15 { get; set; }
    public bool DuForm { get; set; }
    public bool AnlageKeineUnterschriften { get; set; }
    public bool BemerkungDeutschAnlageAktiv { get; set; }
    public bool BemerkungAsvAnlageAktiv { get; set; }

    /// <summary>
    /// The competence-profile raster of the set; null until one is applied.
    /// </summary>
    public KPRaster? Raster { get; set; }
}
