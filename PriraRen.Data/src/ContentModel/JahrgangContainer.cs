/*
 * Persisted year-group container, typed by JahrgangContent through ContentContainerBase. It
 * carries its owner, identifiers and archive state, and holds the Zeugnissatz and Schueler
 * collections. ContentContext deletes it along with its owner and filters queries on it by
 * BesitzerId.
 */
using PriraRen.Data.Tools;
using Newtonsoft.Json;
using System.Text.Json;
using TypeGen.Core.TypeAnnotations;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace PriraRen.Server.ContentModel
{
    [ExportTsInterface, TsIgnoreBase, TsCustomBase("ContentContainerBase", "./content-container-base")]
    public class JahrgangContainer : ContentContainerBase<JahrgangContent>, IBenutzerDependent
    {
        /// <summary>
        /// ContentContext sets this on every save made with a signed-in user. It is excluded from
        /// JSON and TypeScript.
        /// </summary>
        [TsIgnore, Newtonsoft.Json.JsonIgnore]
        public Guid BesitzerId { get; set; } = default!; // für dbcontext

        [TsIgnore, Newtonsoft.Json.JsonIgnore]
        public Benutzer? Besitzer { get; set; }  // für dbcontext

        /// <summary>
        /// Used by deserialization and Entity Framework. It leaves the three reference members
        /// null.
        /// </summary>
        [JsonConstructor]
        private JahrgangContainer() { Besitzer = null; Kundennummer = null; Bundesland = null; }

        public JahrgangContainer(Benutzer besitzer, string kundennummer, string bundesland)
        {
            Besitzer = besitzer;
            Kundennummer = kundennummer;
            Bundesland = bundesland;
        }

        /// <summary>
        /// Generated for each new instance; a value read from the database or JSON replaces it.
        /// </summary>
        public string Guid { get; set; } = System.Guid.NewGuid().ToString();
        public string? Kundennummer { get; set; } = default!;
        public string? Bundesland { get; set; } = default!;


        public bool IsArchived { get; set; } = false;
        public DateTime? ArchivedAt { get; set; } = null;
        public DateTime? TemporaryUnlockUntil { get; set; } = null;

        [TsIgnore, Newtonsoft.Json.JsonIgnore]
        public ICollection<ZeugnissatzContainer> Zeugnissaetze { get; } = new HashSet<ZeugnissatzContainer>();

        [TsIgnore, Newtonsoft.Json.JsonIgnore]
        public ICollection<SchuelerContainer> Schuelers { get; } = new HashSet<SchuelerContainer>();

        /// <summary>
        /// Picks the latest entry by Schuljahr, then by Halbjahr within the same year. It returns
        /// null when the collection is empty and works only on what the collection holds in memory.
        /// </summary>
        public ZeugnissatzContainer? GetCurrentZeugnissatz()
        {
            return Zeugnissaetze?.OrderByDescending(zs => zs.Schuljahr)
                                    .ThenByDescending(zs => zs.Halbjahr)
                                    .FirstOrDefault();
        }
    }
}
