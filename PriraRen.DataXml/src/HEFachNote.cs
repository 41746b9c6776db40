/*
 * Holds two independent string properties, Fach and Note, with no XML attributes or validation.
 */
namespace PriraRen.DataXml;

public class HEFachNote
{
    public string Fach { get; set; }

    public string Note { get; set; }
}
