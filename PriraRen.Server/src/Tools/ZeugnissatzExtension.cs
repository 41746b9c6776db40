/*
 * Get-or-create lookups into a Zeugnissatz's KPRaster. The raster, a KPFach by key and a KPBereich
 * by key are each added when absent and then returned, and the combined GetBereich also makes sure
 * Items is not null.
 */
using System.Linq;
using PriraRen.Server.ContentModel;

namespace PriraRen.Server.Tools;

public static class ZeugnissatzExtension
{
    public static KPRaster GetRaster(this ZeugnissatzContainer zeugnissatz)
    {
        if (zeugnissatz.Content.Raster == null) zeugnissatz.Content.Raster = new KPRaster();
        return zeugnissatz.Content.Raster;
    }

    public static KPFach GetFach(this ZeugnissatzContainer zeugnissatz, string key)
    {
        // Goes through GetRaster, so a missing raster is created before its Faecher are searched.
        var fach = zeugnissatz.GetRaster().Faecher.FirstOrDefault(f => f.Key == key);
        if (fach == null)
        {
            fach = new KPFach { Key = key };
            zeugnissatz.GetRaster().Faecher.Add(fach);
        }

        return fach;
    }

    public static KPBereich GetBereich(this KPFach fach, string key)
    {
        var bereich = fach.Bereiche.FirstOrDefault(b => b.Key == key);
        if (bereich == null)
        {
            bereich = new KPBereich { Key = key };
            fach.Bereiche.Add(bereich);
        }

        return bereich;
    }

    public static KPBereich GetBereich(this ZeugnissatzContainer zeugnissatz, string fachKey, string? bereichKey = null)
    {
        // A null bereichKey selects or creates the KPBereich whose Key is null.
        var bereich = zeugnissatz
            .GetFach(fachKey)
            .GetBereich(bereichKey!);

        if (bereich.Items == null) bereich.Items = new List<KPItem>();

        return bereich;
    }
}
