/*
 * Supplies the fixed text styles of the styler that StylerFactory returns for the code "sl".
 * GetBaseStyles builds a new list on every call, one StyleDefinition per ZeugnisFont member it
 * uses, each sized in points with a bold or normal weight and the same font family. Each Name is
 * the enum member's name, and no name repeats, so a lookup by name finds exactly one style.
 */
using PriraRen.Server.ContentModel;
using PriraRen.Server.License;

namespace PriraRen.Server.Style;

public class SLStyler : IStyler
{
    /// <summary>
    /// Because a new list and new objects are made per call, a caller can change the returned
    /// styles without affecting the next call.
    /// </summary>
    public  List<StyleDefinition> GetBaseStyles()
    {
        var styles = new  List<StyleDefinition>();

        // Enum.GetName returns the member's name, so this entry's Name is "Zeugnistitel"; at 16pt
        // bold it is the largest style in the list.
        var style =  new  StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.Zeugnistitel),
            FontSize = 16d,
            FontSizeUnit = "pt",
            FontWeight = "bold",
            FontFamily = "Saar-Regular",
        };
        styles.Add(style);
        
        // The variable is reassigned to a fresh object each time, so entries already in the list
        // keep their own values.
        style =  new  StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.Schuljahr),
            FontSize = 14d,
            FontSizeUnit = "pt",
            FontWeight = "normal",
            FontFamily = "Saar-Regular",
        };
        styles.Add(style);

        style = new StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.Ueberschriften),
            FontSize = 14d,
            FontSizeUnit = "pt",
            FontWeight = "bold",
            FontFamily = "Saar-Regular",
        };
        styles.Add(style);

        style = new StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.Ueberschriften2),
            FontSize = 12d,
            FontSizeUnit = "pt",
            FontWeight = "bold",
            FontFamily = "Saar-Regular",
        };
        styles.Add(style);

        // Ueberschriften3 is 8pt and normal, smaller than Ueberschriften2 at 12pt bold, so the
        // suffix does not follow size order; only Fusstext shares this smallest size.
        style = new StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.Ueberschriften3),
            FontSize = 8d,
            FontSizeUnit = "pt",
            FontWeight = "normal",
            FontFamily = "Saar-Regular",
        };
        styles.Add(style);

        // Verbalbeurteilung_Text and the next entry, Allgemeiner_Zeugnis_Text, are identical apart
        // from Name.
        style = new StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.Verbalbeurteilung_Text),
            FontSize = 11d,
            FontSizeUnit = "pt",
            FontWeight = "normal",
            FontFamily = "Saar-Regular",
        };

        styles.Add(style);

        style = new StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.Allgemeiner_Zeugnis_Text),
            FontSize = 11d,
            FontSizeUnit = "pt",
            FontWeight = "normal",
            FontFamily = "Saar-Regular",
        };

        styles.Add(style);

        style = new StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.Schuelername),
            FontSize = 12d,
            FontSizeUnit = "pt",
            FontWeight = "bold",
            FontFamily = "Saar-Regular",
        };
        styles.Add(style);

        

        style = new StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.SchuelerGebDat),
            FontSize = 12d,
            FontSizeUnit = "pt",
            FontWeight = "bold",
            FontFamily = "Saar-Regular",
        };
        styles.Add(style);

        // SchuelerGebOrt is bold like SchuelerGebDat but set at 9pt against 12pt.
        style = new StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.SchuelerGebOrt),
            FontSize = 9d,
            FontSizeUnit = "pt",
            FontWeight = "bold",
            FontFamily = "Saar-Regular",
        };
        styles.Add(style);

        style = new StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.Schuelerelement_Beschriftung),
            FontSize = 12d,
            FontSizeUnit = "pt",
            FontWeight = "normal",
            FontFamily = "Saar-Regular",
        };
        styles.Add(style);
        
        // Unterschriften_Beschriftung shares the 9pt size of SchuelerGebOrt but uses normal
        // weight.
        style = new StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.Unterschriften_Beschriftung),
            FontSize = 9d,
            FontSizeUnit = "pt",
            FontWeight = "normal",
            FontFamily = "Saar-Regular",
        };

        styles.Add(style);

        // The two Versaeumnisse styles match in size and weight, as do the two Zeugnisausgabe
        // styles below.
        style = new StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.Versaeumnisse_Beschriftung),
            FontSize = 11d,
            FontSizeUnit = "pt",
            FontWeight = "normal",
            FontFamily = "Saar-Regular",
        };

        styles.Add(style);

        style = new StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.Versaeumnisse_Text),
            FontSize = 11d,
            FontSizeUnit = "pt",
            FontWeight = "normal",
            FontFamily = "Saar-Regular",
        };
        styles.Add(style);

        style =  new StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.Zeugnisausgabe_Datum),
            FontSize = 11d,
            FontSizeUnit = "pt",
            FontWeight = "normal",
            FontFamily = "Saar-Regular",
        };
        styles.Add(style);
        
        style = new StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.Zeugnisausgabe_Ort),
            FontSize = 11d,
            FontSizeUnit = "pt",
            FontWeight = "normal",
            FontFamily = "Saar-Regular",
        };
        styles.Add(style);
        
        style =  new StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.Fusstext),
            FontSize = 8d,
            FontSizeUnit = "pt",
            FontWeight = "normal",
            FontFamily = "Saar-Regular",
        };
        styles.Add(style);

        style = new StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.Noten_Beschriftung),
            FontSize = 11d,
            FontSizeUnit = "pt",
            FontWeight = "normal",
            FontFamily = "Saar-Regular",
        };

        styles.Add(style);
        
        // Noten_Text shares 11pt with Noten_Beschriftung and differs only by its bold weight.
        style = new StyleDefinition()                      
        {                                                         
            Name = Enum.GetName(ZeugnisFont.Noten_Text),
            FontSize = 11d,
            FontSizeUnit = "pt",
            FontWeight = "bold",
            FontFamily = "Saar-Regular",
        };
        styles.Add(style);

        // Versetzungsvermerk_Kleiner is the only 10pt entry, between the 9pt and 11pt styles.
        style =  new StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.Versetzungsvermerk_Kleiner),
            FontSize = 10d,
            FontSizeUnit = "pt",
            FontWeight = "normal",
            FontFamily = "Saar-Regular",
        };
        styles.Add(style);
        
        style = new StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.Konferenz_Datum),
            FontSize = 11d,
            FontSizeUnit = "pt",
            FontWeight = "normal",
            FontFamily = "Saar-Regular",
        };

        styles.Add(style);

        // Bemerkungen_Text is added last, so it sits at index 21 of the returned list.
        style = new StyleDefinition()
        {
            Name = Enum.GetName(ZeugnisFont.Bemerkungen_Text),
            FontSize = 11d,
            FontSizeUnit = "pt",
            FontWeight = "normal",
            FontFamily = "Saar-Regular",
        };
        styles.Add(style);
        // The list holds twenty-two styles, in the order they were added.
        return styles;
    }
}
