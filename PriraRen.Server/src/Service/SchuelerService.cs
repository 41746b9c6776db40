/*
 * Manages pupil records and their Zeugnisse through the database context, checking the licence for
 * write access before each change. New or imported pupils each get a ZeugnisContainer built from
 * the newest Zeugnissatz of their Jahrgang and set up for its Bundesland. Delete, Update and
 * Create save at once, while CreateMultiple only adds to the context.
 */
using PriraRen.Server.ContentModel;
using PriraRen.Server.Hooks;
using PriraRen.Server.Lizenz;
using Microsoft.EntityFrameworkCore;

namespace PriraRen.Server.Service;

public class SchuelerService
{
    private readonly IApplicationDbContext _context;
    private readonly LicenseRestrictionService _licenseRestrictionService;

    public SchuelerService(IApplicationDbContext context, LicenseRestrictionService licenseRestrictionService)
    {
        _context = context;
        _licenseRestrictionService = licenseRestrictionService;
    }


    public void Delete(Guid idSchueler)
    {
        // First throws if no pupil has this id; Jahrgang is included because its Kundennummer
        // drives the licence check.
        var schueler = _context.Schuelers.Include(s => s.Jahrgang).First(s => s.Id == idSchueler);
        _licenseRestrictionService.EnsureWritable(schueler.Jahrgang.Kundennummer, "Das Loeschen von Schuelern");
        var zeugnisse = _context.Zeugnisse.Where(z => z.Schueler != null && z.Schueler.Id == schueler.Id);
        _context.RemoveRange(zeugnisse);
        _context.Remove(schueler);
        _context.SaveChanges();
    }

    public bool Update(SchuelerContainer schueler)
    {
        _licenseRestrictionService.EnsureWritable(schueler.Jahrgang.Kundennummer, "Das Bearbeiten von Schuelerdaten");
        var result = false;
        var oldSchueler = _context.Find<SchuelerContainer>(schueler.Id);
        // Returns true only when a stored pupil exists and differs from the given one; SetValues
        // copies the incoming values onto the tracked entity, and SaveChanges runs even when
        // nothing changed.
        if ((oldSchueler != null) && !oldSchueler.Equals(schueler))
        {
            _context.Entry(oldSchueler).CurrentValues.SetValues(schueler);
            result = true;
        }
        _context.SaveChanges();
        return result;
    }

    public ZeugnisContainer Create(Guid idJahrgang)
    {
        var jahrgang = _context.Jahrgaenge
                                    .Include(j => j.Zeugnissaetze)
                                    .Where(j => j.Id == idJahrgang)
                                    .First();
        _licenseRestrictionService.EnsureWritable(jahrgang, "Das Anlegen neuer Schueler");
        // Picks the newest set by Schuljahr, then by Halbjahr, both descending; First throws if
        // the Jahrgang has no Zeugnissatz.
        var zeugnissatz = jahrgang.Zeugnissaetze.OrderByDescending(zs => zs.Schuljahr).ThenByDescending(zs => zs.Halbjahr).First();
        var s = new SchuelerContainer(jahrgang);
        s.UpdateContentString();
        var z = new ZeugnisContainer(s, zeugnissatz);
        z.Content.Zeugnislevel = zeugnissatz.Content.Zeugnislevel;
        ZeugnisHook.InitForBundesland(jahrgang.Bundesland, z);
        z.UpdateContentString();
        _context.Add(z);
        _context.SaveChanges();
        return z;
    }

    public void CreateMultiple(IEnumerable<SchuelerContainer> schuelers)
    {
        // Every customer number is checked up front, before any certificate is built.
        _licenseRestrictionService.EnsureWritable(schuelers.Select(schueler => schueler.Jahrgang.Kundennummer), "Das Importieren neuer Schueler");
        schuelers.ToList().ForEach(schueler =>
            {
                var jahrgang = schueler.Jahrgang;
                // Explicitly loads the Jahrgang's Zeugnissaetze so the newest one can be picked
                // below.
                _context.Entry(jahrgang).Collection(j => j.Zeugnissaetze).Load();
                var zeugnissatz = jahrgang.Zeugnissaetze.OrderByDescending(zs => zs.Schuljahr).ThenByDescending(zs => zs.Halbjahr).First();
                var z = new ZeugnisContainer(schueler, zeugnissatz);
                z.Content.SchuelerName = schueler.Content.Name;
                z.Content.SchuelerVorname = schueler.Content.Vorname;
                z.Content.Zeugnislevel = zeugnissatz.Content.Zeugnislevel;
                ZeugnisHook.InitForBundesland(jahrgang.Bundesland, z);
                z.UpdateContentString();
                // Only added to the context; the caller must call SaveChanges to persist the
                // import.
                _context.Add(z);
            });
    }

}
