/*
 * Supplies text styles through the IStyler contract. GetBaseStyles builds and returns a new list
 * of 19 StyleDefinition entries, each named after a ZeugnisFont member. All entries use Arial and
 * point units, and most body, label and date styles are 10.75 pt. Unlike the lists from HEStyler
 * and RPStyler, this one has no Ueberschriften3, Schuelerelement_Beschriftung,
 * Versetzungsvermerk_Kleiner or Koennensprofil_Text entry, so a search of the result by one of
 * those names finds nothing.
 */
using System;
using System.Collections.Generic;
using PriraRen.Server.ContentModel;
using PriraRen.Server.License;

namespace PriraRen.Server.Style;

public class NIStyler : IStyler
{
    /// <summary>
    /// Appends one block per style in a fixed order and returns a list that is never null or empty.
    /// No name is repeated, so a search by Name finds at most one entry.
    /// </summary>
    public List<StyleDefinition> GetBaseStyles()
    {
        List<StyleDefinition> baseStyles = new();
        // Reused for each block. Every block assigns a new StyleDefinition before setting its
        // fields, so each added entry is its own object and is not changed by the blocks after it.
        StyleDefinition style;

        style = new StyleDefinition();
        // The name text comes from Enum.GetName on the ZeugnisFont member. The literal after ?? is
        // used only if GetName returns null.
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Zeugnistitel) ?? "Zeugnistitel";
        style.FontSize = 18;
        style.FontSizeUnit = "pt";
        style.FontWeight = "bold";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Schuljahr) ?? "Schuljahr";
        // 10.75 pt is the common size here, one point above the 9.75 pt that HEStyler uses for the
        // same Schuljahr style.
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
        // At 13.75 pt bold, Schuelername is the second largest entry, below the 18 pt title and
        // above the 12 pt Ueberschriften.
        style.FontSize = 13.75;
        style.FontSizeUnit = "pt";
        style.FontWeight = "bold";
        style.FontFamily = "Arial";
        baseStyles.Add(style);

        style = new StyleDefinition();
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.SchuelerGebDat) ?? "SchuelerGebDat";
        style.FontSize = 10.75;
        style.FontSizeUnit = "pt";
        // Birth date and birth place are bold here, while HEStyler gives them normal weight.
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
        style.Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Unterschriften_Beschriftung) ?? "Unterschriften_Beschriftung";
        // This 9 pt entry is the only size between the 8 pt Fusstext and the 10.75 pt entries.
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
        // Versaeumnisse_Text has normal weight, matching its label, while Noten_Beschriftung and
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

        // Returns the 19 entries in the order they were added.
        return baseStyles;
    }


    
}
