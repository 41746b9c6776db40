namespace PriraRen.Server.ContentModel;

/// <summary>
/// Decrypted payload of a SchuelerContainer; Geburtsdatum is "dd.MM.yyyy" text.
/// </summary>
public class SchuelerContent
{
    public string Name { get; set; } = string.Empty;
    public string Vorname { get; set; } = string.Empty;
    public string? Geschlecht { get; set; }
    public string? Geburtsdatum { get; set; }
    public string? Geburtsort { get; set; }
    public string? SchuelerTyp { get; set; }
    public string? AnschriftEltern { get; set; }
    public bool IsAktiv { get; set; } = true;
}
