/*
 * Supplies text styles through the IStyler contract. GetBaseStyles builds and returns a new list
 * of 23 StyleDefinition entries, each named after a ZeugnisFont member, with the same names in the
 * same order as HEStyler. All entries use Arial, point units and a bold or normal weight. Most
 * body, label and date styles are 10.75 pt, not HEStyler's 9.75 pt. The method reads no input or
 * state, so each call gives equal values in new objects.
 */
using System;
using System.Collections.Generic;
using PriraRen.Server.ContentModel;
using PriraRen.Server.License;

namespace PriraRen.Server.Style;

/// <summary>
/// Matches HEStyler in names, order, font family and unit, and differs only in sizes and some
/// weights. For example, birth date and birth place are bold here, and Versaeumnisse_Text has
/// normal weight.
/// </summary>
public class RPStyler : IStyler
{
    /// <summary>
    /// Appends one block per style in a fixed order and returns a list that is never null or empty.
    /// Each name occurs once, so a search by Name finds at most one entry.
    /// </summary>
    public List<StyleDefinition> GetBaseStyles()
    {
        List<StyleDefinition> baseStyles = new();
        // One variable serves every block. Each block starts with a new StyleDefinition, so
        // entries already in the list are separate objects. Without that new line, the next block
        // would change the previous entry and add the same object again.
        StyleDefinition style;

        style = new StyleDefinition();
        // Name is the text Enum.GetName returns for the member, so it follows any rename of the
        // ZeugnisFont member. The literal after ?? applies only when GetName returns null.
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Zeugnistitel) ?? "Zeugnistitel";
        style.FontSize = 18;
        style.FontSizeUnit = "pt";
        style.FontWeight = "bold";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Schuljahr) ?? "Schuljahr";
        // FontSize is a double, so 10.75 pt is stored exactly as written.
        style.FontSize = 10.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "bold";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Ueberschriften) ?? "Ueberschriften";
        style.FontSize = 12;
        style.FontSizeUnit = "pt";
        style.FontWeight = "bold";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Ueberschriften2) ?? "Ueberschriften2";
        style.FontSize = 10.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "bold";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Ueberschriften3) ?? "Ueberschriften3";
        // With this entry the heading sizes run 12, 10.75 and 9 pt, all bold.
        style.FontSize = 9;
        style.FontSizeUnit = "pt";
        style.FontWeight = "bold";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Verbalbeurteilung_Text) ?? "Verbalbeurteilung_Text";
        style.FontSize = 10.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Allgemeiner_Zeugnis_Text) ?? "Allgemeiner_Zeugnis_Text";
        style.FontSize = 10.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Schuelername) ?? "Schuelername";
        // Schuelername is 10.75 pt bold, the same size as its neighbours, so only its weight sets
        // it apart from other text; HEStyler uses 11 pt for it.
        style.FontSize = 10.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "bold";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.SchuelerGebDat) ?? "SchuelerGebDat";
        style.FontSize = 10.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "bold";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.SchuelerGebOrt) ?? "SchuelerGebOrt";
        style.FontSize = 10.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "bold";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Schuelerelement_Beschriftung) ?? "Schuelerelement_Beschriftung";
        // Schuelerelement_Beschriftung and Versetzungsvermerk_Kleiner both use 10 pt normal
        // weight, three quarters of a point below the 10.75 pt body text.
        style.FontSize = 10;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Unterschriften_Beschriftung) ?? "Unterschriften_Beschriftung";
        style.FontSize = 9;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Versaeumnisse_Beschriftung) ?? "Versaeumnisse_Beschriftung";
        style.FontSize = 10.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Versaeumnisse_Text) ?? "Versaeumnisse_Text";
        style.FontSize = 10.75;
        style.FontSizeUnit = "pt";
        // Versaeumnisse_Text has normal weight like its label, while Noten_Beschriftung and
        // Noten_Text below are both bold.
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Zeugnisausgabe_Datum) ?? "Zeugnisausgabe_Datum";
        style.FontSize = 10.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Zeugnisausgabe_Ort) ?? "Zeugnisausgabe_Ort";
        style.FontSize = 10.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);
        
        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Fusstext) ?? "Fusstext";
        style.FontSize = 8;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Noten_Beschriftung) ?? "Noten_Beschriftung";
        style.FontSize = 10.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "bold";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Noten_Text) ?? "Noten_Text";
        style.FontSize = 10.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "bold";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Versetzungsvermerk_Kleiner) ?? "Versetzungsvermerk_Kleiner";
        style.FontSize = 10;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Konferenz_Datum) ?? "Konferenz_Datum";
        style.FontSize = 10.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Bemerkungen_Text) ?? "Bemerkungen_Text";
        style.FontSize = 10.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Koennensprofil_Text) ?? "Koennensprofil_Text";
        // Koennensprofil_Text at 8.25 pt sits just above the 8 pt Fusstext, which is the smallest
        // size in this list.
        style.FontSize = 8.25;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);      

        // Returns the 23 entries in the order they were added.
        return baseStyles;
    }


    
}
