/*
 * XML form of a style tied to a ZeugnisFont value. The enum value is carried as its Name text, and
 * the font as a semicolon-separated string whose parts also fill FontFamily, FontSize and
 * FontWeight. The Font object and the Id property are ignored by the serializer.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace PriraRen.Server.License;

[XmlRoot("StyleDefinition")]
public class XmlStyleDefinition
{
    public string FontSize { get; set; } = "12pt";
    public string FontWeight { get; set; } = "normal";
    public string FontFamily { get; set; } = "Arial";

    private ZeugnisFont id;

    private Font? font;

    public XmlStyleDefinition()
    {
    }

    public XmlStyleDefinition(ZeugnisFont id, Font font)
    {
        this.id = id;
        this.font = font;
    }

    [XmlIgnore]
    public ZeugnisFont Id
    {
        get => id;
        set => id = value;
    }

    /// <summary>
    /// Both directions spell out umlauts and ß. The setter then parses case-insensitively, and a
    /// name matching no ZeugnisFont member makes Enum.Parse throw an ArgumentException.
    /// </summary>
    [XmlElement("Name")]
    public string Name
    {
        get => Enum.GetName(typeof(ZeugnisFont), id)
                  .Replace("ä", "ae").Replace("Ä", "Ae")
                  .Replace("ö", "oe").Replace("Ö", "Oe")
                  .Replace("ü", "ue").Replace("Ü", "Ue")
                  .Replace("ß", "ss");
        set => id = (ZeugnisFont)Enum.Parse(typeof(ZeugnisFont),
                                            value.Replace("ä", "ae").Replace("Ä", "Ae")
                                                 .Replace("ö", "oe").Replace("Ö", "Oe")
                                                 .Replace("ü", "ue").Replace("Ü", "Ue")
                                                 .Replace("ß", "ss"),
                                            true);
    }

    [XmlIgnore]
    public Font? Font
    {
        get => font;
        set => font = value;
    }

    public string PlainFontString { get; set; }

    /// <summary>
    /// The setter splits on ';'. Part 0 becomes FontFamily and part 1 FontSize. A non-blank part 2
    /// is cut at '=' and its trimmed right side becomes FontWeight; otherwise FontWeight is
    /// "normal". For example, "Arial;12pt;font-weight=bold" gives Arial, 12pt and bold. A value
    /// without ';', or a non-blank third part without '=', throws IndexOutOfRangeException.
    /// </summary>
    [XmlElement("Font")]
    public string FontString
    {
        get => PlainFontString;
        set
        {
            var split = value.Split(";");
            PlainFontString = value;

            split = PlainFontString.Split(";");
            FontFamily = split[0];
            FontSize = split[1];
            FontWeight = split.Length > 2 && !string.IsNullOrWhiteSpace(split[2])
                             ? split[2].Split("=")[1].Trim().Trim(';')
                             : "normal";
        }
    }

    /// <summary>
    /// The copy takes only name and font string with its parts; the Font object is not copied.
    /// </summary>
    public XmlStyleDefinition Clone()
    {
        return new XmlStyleDefinition
               {
                   Name = Name,
                   PlainFontString = PlainFontString,
                   FontFamily = FontFamily,
                   FontSize = FontSize,
                   FontWeight = FontWeight,
               };
    }
}
