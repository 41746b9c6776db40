namespace PriraRen.Server.License;

/// <summary>
/// Kind of a report-header licence; the name is part of the signed licence text.
/// </summary>
public enum Zeugniskopflizenztyp
{
    Lite
}
