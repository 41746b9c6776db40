/*
 * Manages year groups and their report sets: creating them, carrying a set forward, deleting, and
 * refreshing the competence raster. Every write path first passes the customer number or year
 * group to EnsureWritable, then changes entities in the shared context and saves. Creating and
 * carrying forward both look up a stored raster for user, class level and customer, download one
 * only if none exists, then apply it to the report set. Each new per-student report gets its
 * level, the student's name and a Bundesland-specific setup. UpdateContentString then runs before
 * the report is added.
 */
using PriraRen.Server.Backup;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Hooks;
using PriraRen.Server.Jahrgang.Weiterfuehren;
using PriraRen.Server.Koennensprofil;
using PriraRen.Server.Lizenz;
using Microsoft.EntityFrameworkCore;

namespace PriraRen.Server.Service
{
    public class JahrgangService
    {
        /// <summary>
        /// One context serves every method; all saves go through synchronous SaveChanges calls on
        /// it.
        /// </summary>
        private readonly IApplicationDbContext _context;
        private readonly SchuelerService _schuelerService;
        /// <summary>
        /// Used only by JahrgangLoeschenAsync, which backs up before deleting.
        /// </summary>
        private readonly AutoBackup _autoBackup;
        private readonly KoennensprofilService _koennensprofilService;
        private readonly LicenseRestrictionService _licenseRestrictionService;

        public JahrgangService(
            IApplicationDbContext context,
            SchuelerService schuelerService,
            AutoBackup autoBackup,
            KoennensprofilService koennensprofilService,
            LicenseRestrictionService licenseRestrictionService)
        {
            _context = context;
            _schuelerService = schuelerService;
            _autoBackup = autoBackup;
            _koennensprofilService = koennensprofilService;
            _licenseRestrictionService = licenseRestrictionService;
        }

        /// <summary>
        /// Neuen Jahrgang im System erstellen
        /// </summary>
        /// <param name="benutzer">Der ausfuehrende Benutzer</param>
        /// <param name="zeugnissatz">Der erste Zeugnissatz des Jahrgangs</param>
        public async Task<JahrgangContainer> CreateJahrgang(
            Benutzer benutzer,
            ZeugnissatzContainer zeugnissatz
        )
        {
            // The licence check comes first, ahead of any raster download or database change.
            _licenseRestrictionService.EnsureWritable(zeugnissatz.Jahrgang.Kundennummer, "Das Erstellen neuer Jahrgaenge");

            JahrgangContainer jahrgang = zeugnissatz.Jahrgang;

            // A stored raster only counts if class level code, owner and customer number all
            // match; a raster with the same level but another owner or customer is ignored.
            var raster = _context.BenutzerKPRasters.FirstOrDefault(r =>
                r.Klassenstufe == zeugnissatz.GetKlassenstufeCode()
                && r.BesitzerId == benutzer.Id
                && r.Kundennummer == zeugnissatz.Jahrgang.Kundennummer
            );

            if (raster == null)
            {
                // The download happens only when nothing is stored, but ApplyRaster below runs in
                // both cases.
                await _koennensprofilService.DownloadRaster(
                    benutzer,
                    zeugnissatz.Jahrgang.Bundesland,
                    zeugnissatz.Jahrgang.Kundennummer,
                    zeugnissatz.GetKlassenstufeCode()
                );
            }

            await _koennensprofilService.ApplyRaster(
                benutzer,
                zeugnissatz.Jahrgang.Bundesland,
                zeugnissatz.Jahrgang.Kundennummer,
                zeugnissatz
            );

            jahrgang.Content.Klassenleitung = zeugnissatz.Content.Klassenleitung;
            jahrgang.Content.Schulleitung = zeugnissatz.Content.Schulleitung;

            // UpdateContentString is called after every change to a Content object in this file,
            // before the entity is added or saved.
            jahrgang.UpdateContentString();

            // Loads the stored students explicitly, so the count below covers those in the
            // database and not only those already in memory.
            _context.Entry(jahrgang).Collection(j => j.Schuelers).Load();

            // A year group without students gets one active student, so it never starts empty.
            if (jahrgang.Schuelers.Count == 0)
            {
                var neuerSchueler = new SchuelerContainer(jahrgang)
                {
                    Content = { IsAktiv = true},
                };
                neuerSchueler.UpdateContentString();
                _context.Add(neuerSchueler);
            }

            // One report per student for the new set; level and name fields are copied into the
            // report content before the Bundesland-specific initialisation.
            foreach (SchuelerContainer schueler in jahrgang.Schuelers)
            {
                ZeugnisContainer zeugnis = new ZeugnisContainer(schueler, zeugnissatz);
                zeugnis.Content.Zeugnislevel = zeugnissatz.Content.Zeugnislevel;
                zeugnis.Content.SchuelerName = schueler.Content.Name;
                zeugnis.Content.SchuelerVorname = schueler.Content.Vorname;

                ZeugnisHook.InitForBundesland(jahrgang.Bundesland, zeugnis);

                zeugnis.UpdateContentString();
                _context.Add(zeugnis);
            }

            // A single SaveChanges writes the year group changes, the added student and all
            // reports together.
            _context.SaveChanges();

            return jahrgang;
        }

        //Gibt null wenn kein identischer Jahrgang vorhanden ist, sonst UUID des ersten Zeugnissatzes
        public Guid? IsJahrgangVorhanden(ZeugnissatzContainer zeugnissatz, Benutzer benutzer)
        {
            // All report sets are loaded into memory and filtered there, so the null-conditional
            // Content comparisons run in C#; if both Content objects are null, the three content
            // conditions compare null with null and hold. The Id of the first set matching all
            // nine fields is returned.
            return _context.Zeugnissaetze
                .Include(zs => zs.Jahrgang)
                .ToList()
                .Where(z =>
                    z.Content?.Schulleitung == zeugnissatz.Content?.Schulleitung &&
                    z.Content?.Klassenleitung == zeugnissatz.Content?.Klassenleitung &&
                    z.Schuljahr == zeugnissatz.Schuljahr &&
                    z.Halbjahr == zeugnissatz.Halbjahr &&
                    z.Content?.Klassenbezeichnung == zeugnissatz.Content?.Klassenbezeichnung &&
                    z.Klassenstufe == zeugnissatz.Klassenstufe &&
                    z.Content?.Zeugnislevel == zeugnissatz.Content?.Zeugnislevel &&
                    z.Jahrgang.BesitzerId == benutzer.Id &&
                    z.Jahrgang.Kundennummer == zeugnissatz.Jahrgang.Kundennummer)
                .FirstOrDefault()?.Id;
        }

        public async Task JahrgangLoeschenAsync(Guid idJahrgang, Benutzer benutzer)
        {
            // The backup is created and awaited before anything is loaded, so it runs even when
            // the id does not exist.
            await _autoBackup.CreateAndWaitAsync(benutzer);

            // The year group is loaded together with its report sets.
            JahrgangContainer? jhg = _context.Jahrgaenge
                .Where(j => j.Id == idJahrgang)
                .Include(j => j.Zeugnissaetze)
                .FirstOrDefault();

            // For an unknown id there is no licence check and no removal, yet SaveChanges below
            // still runs and writes whatever else is pending in the context.
            if (jhg != null)
                _licenseRestrictionService.EnsureWritable(jhg, "Das Loeschen von Jahrgaengen");

            if (jhg != null)
                _context.Remove(jhg);

            _context.SaveChanges();
        }

        public IEnumerable<JahrgangContainer> GetAlleJahrgaenge(Benutzer benutzer)
        {
            // Returns every year group in the context with students, report sets and their reports
            // loaded.
            return _context.Jahrgaenge
                .Include(j => j.Schuelers)
                .Include(j => j.Zeugnissaetze)
                .ThenInclude(z => z.Zeugnisse)
                .ToList();
        }

        public JahrgangContainer? GetJahrgang(Guid idJahrgang, Benutzer benutzer)
        {
            // Same loaded graph as GetAlleJahrgaenge for a single id; null when none matches.
            return _context.Jahrgaenge
                .Where(j => j.Id == idJahrgang)
                .Include(j => j.Schuelers)
                .Include(j => j.Zeugnissaetze)
                .ThenInclude(z => z.Zeugnisse)
                .FirstOrDefault();
        }

        public async Task<bool> CheckForRasterUpdate(
            Guid zeugnissatzId,
            Benutzer benutzer,
            string bundesland,
            string kundennummer
        )
        {
            var zeugnissatz = _context.Zeugnissaetze
                .Include(zs => zs.Jahrgang)
                .Where(zs => zs.Id == zeugnissatzId)
                .FirstOrDefault();

            // An unknown id yields false instead of an exception; otherwise the check is delegated
            // with the fixed argument "published".
            if (zeugnissatz == null) return false;

            return await _koennensprofilService.CheckForRasterUpdate(
                benutzer,
                bundesland,
                kundennummer,
                zeugnissatz,
                "published"
            );
        }

        public async Task UpdateZeugnissatzRaster(
            Guid zeugnissatzId,
            Benutzer user,
            string bundesland,
            string kundennummer
        )
        {
            _licenseRestrictionService.EnsureWritable(kundennummer, "Das Aktualisieren von Koennensprofilen");

            // First throws for an unknown id, unlike the null handling in CheckForRasterUpdate.
            ZeugnissatzContainer zeugnissatz = _context.Zeugnissaetze
                .Include(zs => zs.Jahrgang)
                .Where(zs => zs.Id == zeugnissatzId)
                .First();

            var lizenz = _koennensprofilService.GetLizenz(kundennummer);

            // Only a year group whose stored Bundesland equals the RLP Iso code gets a fresh
            // download before applying. The download itself uses the bundesland parameter, not the
            // stored value.
            if (zeugnissatz.Jahrgang.Bundesland == PriraRen.Data.ContentModel.BundeslandType.RLP.Iso)
            {
                await _koennensprofilService.DownloadRaster(
                    user,
                    bundesland,
                    kundennummer,
                    zeugnissatz.GetKlassenstufeCode()
                );
            }

            await _koennensprofilService.ApplyRaster(user, bundesland, kundennummer, zeugnissatz);
        }

        public async Task JahrgangWeiterfuehren(ZeugnissatzContainer zeugnissatz, Benutzer benutzer, bool loescheZeugnisinhalt = false)
        {
            _licenseRestrictionService.EnsureWritable(zeugnissatz.Jahrgang.Kundennummer, "Das Weiterfuehren von Zeugnissen");

            // The transaction covers only the copying of reports; it is committed before the
            // raster steps run.
            using var transaction = _context.Database.BeginTransaction();

            try
            {
                // The predecessor is the latest set of the same year group, by Schuljahr and then
                // Halbjahr, so Halbjahr 2 wins over Halbjahr 1 of the same Schuljahr. A year group
                // without any set throws.
                ZeugnissatzContainer vorgaenger =
                    _context.Zeugnissaetze
                        .Where(zs => zs.JahrgangId == zeugnissatz.JahrgangId)
                        .OrderByDescending(zs => zs.Schuljahr)
                        .ThenByDescending(zs => zs.Halbjahr)
                        .Include(zs => zs.Zeugnisse)
                        .FirstOrDefault()
                        ?? throw new Exception(
                            "Jahrgang ohne Zeugnissatz kann nicht weitergeführt werden"
                        );

                // Iterates the students already loaded on the passed set's Jahrgang; this method
                // does not load them, so the caller must.
                foreach (SchuelerContainer schueler in zeugnissatz.Jahrgang.Schuelers)
                {
                    var vorgaengerZeugnis = vorgaenger.Zeugnisse.FirstOrDefault(z =>
                        z.SchuelerId == schueler.Id
                    );
                    // Students with a report in the predecessor get a copy; students without one
                    // get a fresh report built as in CreateJahrgang.
                    if (vorgaengerZeugnis != null)
                    {
                        var neuZeugnis = RenvodorKopierer.CopyZeugnis(
                            vorgaengerZeugnis,
                            zeugnissatz,
                            loescheZeugnisinhalt
                        );
                        // Resetting the Id keeps the copy from carrying the predecessor's key into
                        // Add.
                        neuZeugnis.Id = Guid.Empty;
                        neuZeugnis.Content.Zeugnislevel = zeugnissatz.Content.Zeugnislevel;
                        neuZeugnis.Content.SchuelerName = schueler.Content.Name;
                        neuZeugnis.Content.SchuelerVorname = schueler.Content.Vorname;

                        // When the content is to be cleared, the Bundesland-specific parts are
                        // initialised anew; otherwise they are copied from the predecessor report.
                        if (loescheZeugnisinhalt)
                        {
                            ZeugnisHook.InitForBundesland(
                                zeugnissatz.Jahrgang.Bundesland,
                                neuZeugnis
                            );
                        }
                        else
                        {
                            ZeugnisHook.CopyForBundesland(
                                zeugnissatz.Jahrgang.Bundesland,
                                vorgaengerZeugnis,
                                neuZeugnis
                            );
                        }

                        neuZeugnis.UpdateContentString();
                        _context.Add(neuZeugnis);
                    }
                    else
                    {
                        var zeugnis = new ZeugnisContainer(schueler, zeugnissatz);
                        zeugnis.Content.Zeugnislevel = zeugnissatz.Content.Zeugnislevel;
                        zeugnis.Content.SchuelerName = schueler.Content.Name;
                        zeugnis.Content.SchuelerVorname = schueler.Content.Vorname;
                        ZeugnisHook.InitForBundesland(zeugnissatz.Jahrgang.Bundesland, zeugnis);
                        zeugnis.UpdateContentString();
                        _context.Add(zeugnis);
                    }
                }

                _context.SaveChanges();
                transaction.Commit();

                // The raster lookup, download and apply follow CreateJahrgang. A failure from here
                // on leaves the copied reports saved, because the commit has already happened.
                var raster = _context.BenutzerKPRasters.FirstOrDefault(r =>
                    r.Klassenstufe == zeugnissatz.GetKlassenstufeCode()
                    && r.BesitzerId == benutzer.Id
                    && r.Kundennummer == zeugnissatz.Jahrgang.Kundennummer
                );

                if (raster == null)
                {
                    await _koennensprofilService.DownloadRaster(
                        benutzer,
                        zeugnissatz.Jahrgang.Bundesland,
                        zeugnissatz.Jahrgang.Kundennummer,
                        zeugnissatz.GetKlassenstufeCode()
                    );
                }

                await _koennensprofilService.ApplyRaster(
                    benutzer,
                    zeugnissatz.Jahrgang.Bundesland,
                    zeugnissatz.Jahrgang.Kundennummer,
                    zeugnissatz
                );
            }
            catch (Exception)
            {
                // After the commit (a failed raster step) there is nothing left to roll back.
                if (_context.Database.CurrentTransaction != null)
                    transaction.Rollback();
                throw;
            }
        }

        public void DeleteZeugnissatz(Guid id)
        {
            // First throws for an unknown id; the Jahrgang is included because the licence check
            // needs its customer number.
            ZeugnissatzContainer zs = _context.Zeugnissaetze
                .Where(zs => zs.Id == id)
                .Include(zs => zs.Jahrgang)
                .First();

            _licenseRestrictionService.EnsureWritable(zs.Jahrgang.Kundennummer, "Das Loeschen von Zeugnissen");

            // Removal is saved immediately, without the backup that precedes deleting a whole year
            // group.
            _context.Remove(zs);
            _context.SaveChanges();
        }
    }
}
