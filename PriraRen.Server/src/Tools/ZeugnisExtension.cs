/*
 * Get-or-create lookups into a Zeugnis's content. Asking for a Fach or Bereich that does not exist
 * adds an empty one, creating the list first if needed, and returns it, so callers can write into
 * the result directly.
 */
using System.Linq;
using PriraRen.Server.ContentModel;

namespace PriraRen.Server.Tools;

public static class ZeugnisExtension
{
    public static Fach GetFach(this ZeugnisContainer zeugnis, string key, int index = 0)
    {
        // A Fach is identified by key and index together, so the same key can appear several times
        // with different indexes.
        var fach = zeugnis.Content.Faecher?.FirstOrDefault(f => f.Key == key && f.Index == index);
        if (fach == null)
        {
            fach = new Fach
            {
                Key = key,
                Index = index
            };
            if (zeugnis.Content.Faecher == null) zeugnis.Content.Faecher = new List<Fach>();

            zeugnis.Content.Faecher.Add(fach);
        }

        return fach;
    }

    public static IEnumerable<Fach> GetFaecher(this ZeugnisContainer zeugnis, string key)
    {
        // When Faecher is null this returns an empty list rather than null.
        return zeugnis.Content.Faecher?.Where(f => f.Key == key) ?? new List<Fach>();
    }

    public static Bereich GetBereich(this Fach fach, string key)
    {
        var bereich = fach.Bereiche?.FirstOrDefault(b => b.Key == key);
        if (bereich == null)
        {
            bereich = new Bereich { Key = key };
            if (fach.Bereiche == null) fach.Bereiche = new List<Bereich>();

            fach.Bereiche.Add(bereich);
        }

        return bereich;
    }

    public static Bereich GetBereich(this ZeugnisContainer zeugnis, string fachKey, string? bereichKey = null,
        int fachIndex = 0)
    {
        var fach = zeugnis.GetFach(fachKey, fachIndex);
        // With no bereichKey, the Bereich whose Key is null is used or created.
        return fach.GetBereich(bereichKey!);
    }

    public static IEnumerable<Bereich> GetBereiche(this ZeugnisContainer zeugnis, string fachKey)
    {
        // ToList runs the query at once, so every Fach with this key gains its unkeyed Bereich
        // right away, in index order.
        return zeugnis
            .GetFaecher(fachKey)
            .OrderBy(f => f.Index)
            .Select(f => f.GetBereich(null!))
            .ToList();
    }
}
