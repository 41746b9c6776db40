/*
 * Stores per-customer text-module lists and reads, replaces, merges or deletes them through the
 * database context. Lookups by field name build the key "Textbausteine-{feld}.txt" and match on
 * customer number, while RemoveAllBenutzerTextbausteine and GetAll also require the user as owner.
 * Each write method ends with SaveChanges.
 */
using PriraRen.Server.ContentModel;

namespace PriraRen.Server.Service;

public class TextbausteinService
{
    private readonly IApplicationDbContext _context;

    public TextbausteinService(IApplicationDbContext context)
    {
        _context = context;
    }

    public void RemoveAllBenutzerTextbausteine(Benutzer benutzer)
    {
        var bausteine = _context.BenutzerTextbausteine.Where(b => (b.BesitzerId == benutzer.Id) && (b.Kundennummer == benutzer.Kundennummer)).ToList();
        _context.RemoveRange(bausteine);
        _context.SaveChanges();
    }

    public void AppendOrInsertTextbaustein(BenutzerTextbaustein tb, Benutzer benutzer)
    {
        // Matches on Feld and customer number only, not owner; tb.Feld is compared as stored,
        // without the key prefix.
        var vorhanden = _context.BenutzerTextbausteine.Where(b => (b.Feld == tb.Feld) && (b.Kundennummer == benutzer.Kundennummer)).FirstOrDefault();
        if (vorhanden != null)
        {
            // An vorhandene Lesezeichenliste anhängen
            var existingItems = vorhanden.Inhalt.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Distinct();
            var addedItems = tb.Inhalt.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Distinct();
            // Union keeps order and drops repeats, existing lines first: "a\r\nb" merged with
            // "b\r\nc" gives "a\r\nb\r\nc"; blank lines vanish.
            var merged = existingItems.Union(addedItems);
            vorhanden.Inhalt = String.Join("\r\n", merged);
            _context.Update(vorhanden);
        }
        else
        {
            // Neue Lesezeichenliste
            _context.Add(tb);
        }
        _context.SaveChanges();
    }

    public void UpdateTextbaustein(Benutzer benutzer, string feld, string items)
    {
        var vorhanden = _context.BenutzerTextbausteine.Where(b => (b.Feld == $"Textbausteine-{feld}.txt") && (b.Kundennummer == benutzer.Kundennummer)).FirstOrDefault();
        if (vorhanden != null)
        {
            // Replaces the whole content; unlike AppendOrInsertTextbaustein nothing is merged.
            vorhanden.Inhalt = items;
            _context.Update(vorhanden);
        }
        else
        {
            _context.Add(new BenutzerTextbaustein(benutzer, $"Textbausteine-{feld}.txt", items));
        }
        _context.SaveChanges();
    }

    public BenutzerTextbaustein[] GetEigeneVerbaltexte(Benutzer benutzer, string felder)
    {
        var result = new List<BenutzerTextbaustein>();
        // Field names are pipe-separated, e.g. "A|B"; one query runs per name, results keep input
        // order, and names without a stored entry are skipped, so the array can be shorter than
        // the list.
        var felderArray = felder.Split("|");
        for (int i = 0; i < felderArray.Length; i++)
        {
            string feld = felderArray[i];
            var vorhanden = _context.BenutzerTextbausteine.Where(b => (b.Feld == $"Textbausteine-{feld}.txt") && (b.Kundennummer == benutzer.Kundennummer)).FirstOrDefault();
            if (vorhanden != null)
            {
                result.Add(vorhanden);
            }
        }
        return result.ToArray();
    }

    public BenutzerTextbaustein? Get(Benutzer benutzer, string feld)
    {
        return _context.BenutzerTextbausteine.Where(b => (b.Feld == $"Textbausteine-{feld}.txt") && (b.Kundennummer == benutzer.Kundennummer)).FirstOrDefault();
    }

    public BenutzerTextbaustein[] GetAll(Benutzer benutzer)
    {
        return _context.BenutzerTextbausteine.Where(b => (b.BesitzerId == benutzer.Id) && (b.Kundennummer == benutzer.Kundennummer)).ToArray();
    }
}
