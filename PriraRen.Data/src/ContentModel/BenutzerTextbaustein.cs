/*
 * Entity holding one text snippet (Inhalt) for a named field (Feld) owned by a Benutzer, with
 * creation and update metadata. The three-argument constructor fills the timestamps and copies the
 * owner's customer number. The unique index allows only one snippet per owner, customer number and
 * field.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using TypeGen.Core.TypeAnnotations;
using Microsoft.EntityFrameworkCore;

namespace PriraRen.Server.ContentModel
{
    [ExportTsInterface]
    [TsIgnoreBase]
    [Index(nameof(BesitzerId), nameof(Kundennummer), nameof(Feld), IsUnique = true)]
    public class BenutzerTextbaustein : IBenutzerDependent, IMetadata
    {
        [Key]
        public Guid Id { get; set; }

        [JsonIgnore]
        public Benutzer? Besitzer { get; set; }

        [JsonIgnore]
        public Guid BesitzerId { get; set; }

        public string? Kundennummer { get; set; }

        public string Feld { get; set; } = "";

        public string Inhalt { get; set; } = "";

        public DateTimeOffset Created { get; set; }

        public DateTimeOffset LastUpdate { get; set; }

        public int UpdateCount { get; set; }

        /// <summary>
        /// Kundennummer is copied from the owner at this moment, so later changes to
        /// besitzer.Kundennummer do not reach this snippet. Created and LastUpdate each read the
        /// clock separately and can differ by a few ticks.
        /// </summary>
        public BenutzerTextbaustein(Benutzer besitzer, string feld, string inhalt)
        {
            Created = DateTimeOffset.Now;
            LastUpdate = DateTimeOffset.Now;

            Feld = feld;
            Inhalt = inhalt;
            Besitzer = besitzer;
            Kundennummer = besitzer.Kundennummer;
        }

        /// <summary>
        /// Unlike the other constructor, this one leaves Created and LastUpdate at their default
        /// values and sets no owner.
        /// </summary>
        public BenutzerTextbaustein()
        {
            Besitzer = null;
        }
    }
}
