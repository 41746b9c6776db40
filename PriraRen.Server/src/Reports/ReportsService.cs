/*
 * Builds data for reports on a Jahrgang. It counts the Schuelers by Geschlecht and counts the
 * Zeugnisse of the current Zeugnissatz by form label. It also lists all Jahrgaenge as selection
 * options. Each method eager-loads the navigation data it reads and then groups the rows in
 * memory. An unknown Jahrgang id gives an empty dictionary instead of an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraRen.Server.ContentModel;
using Microsoft.EntityFrameworkCore;

namespace PriraRen.Server.Reports
{
    public class ReportsService
    {
        private readonly IApplicationDbContext _context;

        public ReportsService(IApplicationDbContext context)
        {
            _context = context;
        }

        public Dictionary<string, int> GetGeschlechter(Guid idJahrgang, Benutzer user)
        {
            Dictionary<string, int> result = new Dictionary<string, int>();
            // Include loads the Schuelers together with the Jahrgang so the grouping below can
            // read them. An unknown idJahrgang gives null, and the method returns the empty
            // dictionary.
            JahrgangContainer jahrgang = _context.Jahrgaenge.Include(j => j.Schuelers).FirstOrDefault(j => j.Id == idJahrgang);
            ZeugnissatzContainer zeugnissatz = jahrgang?.GetCurrentZeugnissatz();
            if (jahrgang != null && jahrgang.Schuelers != null)
            {
                // A null Geschlecht is grouped under the empty-string key, so no entry is lost.
                // Example: Geschlecht values "A", "A", null give {"A": 2, "": 1}.
                result = jahrgang.Schuelers.ToList().GroupBy(s => s.Content.Geschlecht ?? "").ToDictionary(g => g.Key, g => g.Count());
            }
            if (result == null)
            {
                result = new Dictionary<string, int>();
            }
            return result;
        }

        public Dictionary<string, int> GetFormulartypen(Guid idJahrgang, Benutzer user)
        {
            Dictionary<string, int> result = new Dictionary<string, int>();
            // ThenInclude loads the Zeugnisse of every Zeugnissatz, so the Zeugnissatz that
            // GetCurrentZeugnissatz returns already has its Zeugnisse in memory.
            JahrgangContainer jahrgang = _context.Jahrgaenge.Include(j => j.Zeugnissaetze).ThenInclude(z => z.Zeugnisse).FirstOrDefault(j => j.Id == idJahrgang);
            ZeugnissatzContainer zeugnissatz = jahrgang?.GetCurrentZeugnissatz();
            if (zeugnissatz != null && zeugnissatz.Zeugnisse != null)
            {
                // A Zeugnis with null Content passes a null level to the label mapping. Example:
                // levels 1, 1, null, 3 give {"Formular 1": 2, "nicht definiert": 2}.
                result = zeugnissatz.Zeugnisse.ToList()
                    .GroupBy(z => GetFormulartypLabel(z.Content?.Zeugnislevel))
                    .ToDictionary(g => g.Key, g => g.Count());
            }
            if (result == null)
            {
                result = new Dictionary<string, int>();
            }
            return result;
        }

        /// <summary>
        /// Maps a Zeugnislevel to a display label. The values 0 and null, and any value other than
        /// 1 or 2, all get the same label, so they fall into one group.
        /// </summary>
        private string GetFormulartypLabel(int? key)
        {
            switch (key) {
                case 1: return "Formular 1";
                case 2: return "Formular 2";
                case 0: return "nicht definiert";
                default: return "nicht definiert";
            }
        }

        public ICollection<ReportJahrgangSelectionOptionDto> GetJahrgangSelectionOptions(Benutzer user)
        {
            List<ReportJahrgangSelectionOptionDto> result = new List<ReportJahrgangSelectionOptionDto>();
            // Loads every Jahrgang with its Zeugnissaetze, so GetCurrentZeugnissatz can supply the
            // Klassenbezeichnung without further queries.
            List<JahrgangContainer> jahrgaenge = _context.Jahrgaenge.Include(j => j.Zeugnissaetze).ToList();
            jahrgaenge.ForEach(j => {
                ReportJahrgangSelectionOptionDto option = new ReportJahrgangSelectionOptionDto()
                {
                    Id = j.Id.ToString(),
                    Klassenbezeichnung = j.GetCurrentZeugnissatz()?.Content?.Klassenbezeichnung ?? "",
                    Rufname = j.Content?.Rufname ?? ""
                };
                // The label uses a non-empty Rufname first, then the current Klassenbezeichnung,
                // then "". Example: if Rufname is empty and Klassenbezeichnung is "4b", the label
                // is "4b".
                option.Label = !string.IsNullOrEmpty(j.Content?.Rufname) ? j.Content.Rufname : j.GetCurrentZeugnissatz()?.Content?.Klassenbezeichnung ?? "";
                result.Add(option);
            });
            return result;
        }
    }
}
