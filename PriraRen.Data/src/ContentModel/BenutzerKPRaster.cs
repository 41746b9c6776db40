/*
 * Entity storing one KPRaster per owner, customer number and grade level, linked to its Benutzer
 * through BesitzerId and exported to TypeScript without base members. The Besitzer navigation and
 * its key are hidden from JSON.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using TypeGen.Core.TypeAnnotations;
using Microsoft.EntityFrameworkCore;

namespace PriraRen.Server.ContentModel
{
    /// <summary>
    /// The unique composite index makes the database reject a second row with the same BesitzerId,
    /// Kundennummer and Klassenstufe.
    /// </summary>
    [ExportTsInterface]
    [TsIgnoreBase]
    [Index(nameof(BesitzerId), nameof(Kundennummer), nameof(Klassenstufe), IsUnique = true)]
    public class BenutzerKPRaster : IBenutzerDependent, IMetadata
    {
        [Key]
        public Guid Id { get; set; }

        [JsonIgnore]
        public Benutzer? Besitzer { get; set; }

        [JsonIgnore]
        public Guid BesitzerId { get; set; }

        public string Kundennummer { get; set; } = string.Empty;
        public string Klassenstufe { get; set; } = string.Empty;

        public KPRaster Raster { get; set; } = new();

        public DateTimeOffset UploadTime { get; set; }

        public DateTimeOffset Created { get; set; }

        public DateTimeOffset LastUpdate { get; set; }

        public int UpdateCount { get; set; }

        /// <summary>
        /// Only the navigation is set here; BesitzerId and the timestamps keep their defaults, and
        /// EF Core fills the foreign key from Besitzer once both are tracked.
        /// </summary>
        public BenutzerKPRaster(Benutzer benutzer)
        {
            Besitzer = benutzer;
        }

        public BenutzerKPRaster()
        {
            Besitzer = null;
        }
    }
}
