/*
 * Supplies fixed base text styles. GetBaseStyles builds a new list of 21 StyleDefinition entries,
 * one per ZeugnisFont member named, all in Arial with sizes in points.
 */
using PriraRen.Server.ContentModel;
using PriraRen.Server.License;
using System;
using System.Collections.Generic;

namespace PriraRen.Server.Style;

/// <summary>
/// All values are hard-coded; nothing is read from configuration or instance state, so every call
/// gives equal results.
/// </summary>
public class BWStyler : IStyler
{

    /// <summary>
    /// The list is built from scratch on each call, so callers can change it or its entries without
    /// affecting later calls.
    /// </summary>
    public List<StyleDefinition> GetBaseStyles()
    {
        List<StyleDefinition> list = [];
        // One variable is reused for every entry; each assignment creates a new object, so entries
        // already added stay unchanged.
        StyleDefinition styleDefinition;
        // Zeugnistitel
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Zeugnistitel) ?? "Zeugnistitel", FontSize = 17, FontSizeUnit = "pt", FontWeight = "bold", FontFamily = "Arial" };
        // Each Name comes from Enum.GetName on the ZeugnisFont member; the ?? literal is used only
        // if GetName returns null, and it spells the same name. The title entry is the largest at
        // 17 pt.
        list.Add(styleDefinition);
        // Ueberschriften
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Ueberschriften) ?? "Ueberschriften", FontSize = 12, FontSizeUnit = "pt", FontWeight = "bold", FontFamily = "Arial" };
        // Heading sizes step down from 12 pt here to 9.75 pt and then 9 pt for the next two
        // levels, all bold.
        list.Add(styleDefinition);
        // Ueberschriften2
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Ueberschriften2) ?? "Ueberschriften2", FontSize = 9.75, FontSizeUnit = "pt", FontWeight = "bold", FontFamily = "Arial" };
        list.Add(styleDefinition);
        // Ueberschriften3
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Ueberschriften3) ?? "Ueberschriften3", FontSize = 9, FontSizeUnit = "pt", FontWeight = "bold", FontFamily = "Arial" };
        // Ueberschriften3 at 9 pt is smaller than the 9.75 pt styles that follow, though it stays
        // bold.
        list.Add(styleDefinition);
        // Schuelername
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Schuelername) ?? "Schuelername", FontSize = 9.75, FontSizeUnit = "pt", FontWeight = "bold", FontFamily = "Arial" };
        list.Add(styleDefinition);
        // SchuelerGebDat
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.SchuelerGebDat) ?? "SchuelerGebDat", FontSize = 9.75, FontSizeUnit = "pt", FontWeight = "bold", FontFamily = "Arial" };
        list.Add(styleDefinition);
        // SchuelerGebOrt
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.SchuelerGebOrt) ?? "SchuelerGebOrt", FontSize = 9.75, FontSizeUnit = "pt", FontWeight = "bold", FontFamily = "Arial" };
        // Schuelername, SchuelerGebDat and SchuelerGebOrt share 9.75 pt bold, and Schuljahr below
        // uses the same values.
        list.Add(styleDefinition);
        // Schuljahr
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Schuljahr) ?? "Schuljahr", FontSize = 9.75, FontSizeUnit = "pt", FontWeight = "bold", FontFamily = "Arial" };
        list.Add(styleDefinition);
        // Noten_Beschriftung
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Noten_Beschriftung) ?? "Noten_Beschriftung", FontSize = 9.75, FontSizeUnit = "pt", FontWeight = "normal", FontFamily = "Arial" };
        // Noten_Beschriftung is the first normal-weight entry, while Noten_Text next to it is
        // bold.
        list.Add(styleDefinition);
        // Noten_Text
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Noten_Text) ?? "Noten_Text", FontSize = 9.75, FontSizeUnit = "pt", FontWeight = "bold", FontFamily = "Arial" };
        list.Add(styleDefinition);
        // Konferenz_Datum
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Konferenz_Datum) ?? "Konferenz_Datum", FontSize = 9.75, FontSizeUnit = "pt", FontWeight = "normal", FontFamily = "Arial" };
        // Konferenz_Datum keeps 9.75 pt but uses normal weight.
        list.Add(styleDefinition);
        // Versaeumnisse_Beschriftung
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Versaeumnisse_Beschriftung) ?? "Versaeumnisse_Beschriftung", FontSize = 9.75, FontSizeUnit = "pt", FontWeight = "normal", FontFamily = "Arial" };
        list.Add(styleDefinition);
        // Versaeumnisse_Text
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Versaeumnisse_Text) ?? "Versaeumnisse_Text", FontSize = 9.75, FontSizeUnit = "pt", FontWeight = "bold", FontFamily = "Arial" };
        // The Versaeumnisse pair repeats the Noten split: Beschriftung is normal and Text is bold.
        list.Add(styleDefinition);
        // Allgemeiner_Zeugnis_Text
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Allgemeiner_Zeugnis_Text) ?? "Allgemeiner_Zeugnis_Text", FontSize = 9.75, FontSizeUnit = "pt", FontWeight = "normal", FontFamily = "Arial" };
        // Every entry from Allgemeiner_Zeugnis_Text through Verbalbeurteilung_Text is 9.75 pt
        // normal.
        list.Add(styleDefinition);
        // Zeugnisausgabe_Ort
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Zeugnisausgabe_Ort) ?? "Zeugnisausgabe_Ort", FontSize = 9.75, FontSizeUnit = "pt", FontWeight = "normal", FontFamily = "Arial" };
        list.Add(styleDefinition);
        // Zeugnisausgabe_Datum
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Zeugnisausgabe_Datum) ?? "Zeugnisausgabe_Datum", FontSize = 9.75, FontSizeUnit = "pt", FontWeight = "normal", FontFamily = "Arial" };
        list.Add(styleDefinition);
        // Bemerkungen_Text
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Bemerkungen_Text) ?? "Bemerkungen_Text", FontSize = 9.75, FontSizeUnit = "pt", FontWeight = "normal", FontFamily = "Arial" };
        list.Add(styleDefinition);
        // Verbalbeurteilung_Text
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Verbalbeurteilung_Text) ?? "Verbalbeurteilung_Text", FontSize = 9.75, FontSizeUnit = "pt", FontWeight = "normal", FontFamily = "Arial" };
        // Verbalbeurteilung_Text closes the run of 9.75 pt styles; the remaining three are all
        // smaller.
        list.Add(styleDefinition);
        // Unterschriften_Beschriftung
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Unterschriften_Beschriftung) ?? "Unterschriften_Beschriftung", FontSize = 9, FontSizeUnit = "pt", FontWeight = "normal", FontFamily = "Arial" };
        // Unterschriften_Beschriftung drops to 9 pt with normal weight.
        list.Add(styleDefinition);
        // Fusstext
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Fusstext) ?? "Fusstext", FontSize = 8, FontSizeUnit = "pt", FontWeight = "normal", FontFamily = "Arial" };
        // Fusstext at 8 pt is the smallest size in the list.
        list.Add(styleDefinition);
        // Koennensprofil_Text
        styleDefinition = new StyleDefinition() { Name = Enum.GetName(typeof(ZeugnisFont), ZeugnisFont.Koennensprofil_Text) ?? "Koennensprofil_Text", FontSize = 8.25, FontSizeUnit = "pt", FontWeight = "normal", FontFamily = "Arial" };
        // Koennensprofil_Text at 8.25 pt sits between Fusstext and the 9 pt styles.
        list.Add(styleDefinition);
        // The list order follows the Add calls above, and no two of the 21 entries share a Name.
        return list;
    }
}
