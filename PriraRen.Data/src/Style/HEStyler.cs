/*
 * Supplies a fixed set of text styles through the IStyler contract. GetBaseStyles builds and
 * returns a new list of 23 StyleDefinition entries, each named after a ZeugnisFont member. Every
 * entry uses Arial, point units and a bold or normal weight, so the entries differ only in name,
 * size and weight. The method reads no input or shared state, and each call builds new objects, so
 * a caller may change the returned list or its entries without affecting later calls.
 */
using System;
using System.Collections.Generic;
using PriraRen.Server.ContentModel;
using PriraRen.Server.License;

namespace PriraRen.Server.Style;

/// <summary>
/// Most body, label and date styles here are 9.75 pt. Besides the entries shared with NIStyler, the
/// list has Ueberschriften3, Schuelerelement_Beschriftung, Versetzungsvermerk_Kleiner and
/// Koennensprofil_Text.
/// </summary>
public class HEStyler : IStyler
{
    /// <summary>
    /// Appends one block per style in a fixed order and returns a list that is never null or empty.
    /// No name occurs twice, so a search of the result by Name finds at most one match.
    /// </summary>
    public List<StyleDefinition> GetBaseStyles()
    {
        List<StyleDefinition> baseStyles = new();
        // One variable is reused for every block. Each block first assigns a new StyleDefinition,
        // so entries already added stay separate objects. If a block's new line were dropped, that
        // block would overwrite the previous entry and add it a second time.
        StyleDefinition style;

        style = new StyleDefinition();
        // Name is the member name from Enum.GetName, so renaming the ZeugnisFont member changes
        // the style name. The literal after ?? is used only when GetName returns null, which
        // happens for a value with no defined member.
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Zeugnistitel) ?? "Zeugnistitel";
        // 18 pt is the largest size in this list, twice the 9 pt used for Ueberschriften3 and
        // Unterschriften_Beschriftung.
        style.FontSize = 18;
        style.FontSizeUnit = "pt";
        style.FontWeight = "bold";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Schuljahr) ?? "Schuljahr";
        // FontSize is a double, so fractional sizes such as 9.75 pt are kept as given.
        style.FontSize = 9.75;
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
        style.FontSize = 9.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "bold";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Ueberschriften3) ?? "Ueberschriften3";
        // The headings step down from 12 pt (Ueberschriften) to 9.75 pt (Ueberschriften2) to 9 pt
        // (Ueberschriften3), all bold.
        style.FontSize = 9;
        style.FontSizeUnit = "pt";
        style.FontWeight = "bold";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Verbalbeurteilung_Text) ?? "Verbalbeurteilung_Text";
        style.FontSize = 9.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Allgemeiner_Zeugnis_Text) ?? "Allgemeiner_Zeugnis_Text";
        style.FontSize = 9.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Schuelername) ?? "Schuelername";
        // At 11 pt bold, Schuelername stands out from the 9.75 pt normal-weight birth date and
        // birth place entries that follow.
        style.FontSize = 11;
        style.FontSizeUnit = "pt";
        style.FontWeight = "bold";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.SchuelerGebDat) ?? "SchuelerGebDat";
        style.FontSize = 9.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.SchuelerGebOrt) ?? "SchuelerGebOrt";
        style.FontSize = 9.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Schuelerelement_Beschriftung) ?? "Schuelerelement_Beschriftung";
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
        style.FontSize = 9.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Versaeumnisse_Text) ?? "Versaeumnisse_Text";
        style.FontSize = 9.75;
        style.FontSizeUnit = "pt";
        // Versaeumnisse_Text is bold while its label Versaeumnisse_Beschriftung is normal, both at
        // 9.75 pt. Noten_Text and Noten_Beschriftung below use the same pairing.
        style.FontWeight = "bold";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Zeugnisausgabe_Datum) ?? "Zeugnisausgabe_Datum";
        style.FontSize = 9.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Zeugnisausgabe_Ort) ?? "Zeugnisausgabe_Ort";
        style.FontSize = 9.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);
        
        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Fusstext) ?? "Fusstext";
        // At 8 pt, Fusstext is the smallest size in this list.
        style.FontSize = 8;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Noten_Beschriftung) ?? "Noten_Beschriftung";
        style.FontSize = 9.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Noten_Text) ?? "Noten_Text";
        style.FontSize = 9.75;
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
        style.FontSize = 9.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Bemerkungen_Text) ?? "Bemerkungen_Text";
        style.FontSize = 9.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Koennensprofil_Text) ?? "Koennensprofil_Text";
        // 8.25 pt is the only size here between the 8 pt Fusstext and the 9 pt entries.
        style.FontSize = 8.25;
        style.FontSizeUnit = "pt";
        style.FontWeight = "normal";
        style.FontFamily = "Arial";
        baseStyles.Add(style);      

        // Returns the list built in this call, with entries in the order they were added.
        return baseStyles;
    }


    
}
