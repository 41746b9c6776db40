/*
 * Checks whether a customer number's school license is in its read-only phase and blocks write
 * operations when it is. IsReadOnlyRestricted reads the ReadOnlyRestrictedFrom value of the first
 * matching Schullizenz and lets Schullizenz.IsReadOnlyRestrictionActive compare it with the local
 * time. Every EnsureWritable overload ends in the string overload, which throws a ClientException
 * for a restricted number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Exceptions;

namespace PriraRen.Server.Lizenz
{
    public class LicenseRestrictionService
    {
        private readonly IApplicationDbContext _context;

        public LicenseRestrictionService(IApplicationDbContext context)
        {
            _context = context;
        }

        public bool IsReadOnlyRestricted(string? kundennummer)
        {
            // A null, empty or whitespace customer number counts as unrestricted, so callers
            // without one are never blocked.
            if (string.IsNullOrWhiteSpace(kundennummer))
            {
                return false;
            }

            // When no license matches, FirstOrDefault yields the default value, and
            // IsReadOnlyRestrictionActive alone decides what that means.
            var restrictionFrom = _context.Schullizenzen
                .Where(schullizenz => schullizenz.Kundennummer == kundennummer)
                .Select(schullizenz => schullizenz.ReadOnlyRestrictedFrom)
                .FirstOrDefault();

            return Schullizenz.IsReadOnlyRestrictionActive(restrictionFrom, DateTime.Now);
        }

        public void EnsureWritable(string? kundennummer, string operation)
        {
            if (!IsReadOnlyRestricted(kundennummer))
            {
                return;
            }

            throw new ClientException(
                $"Diese Lizenz ist schreibgeschützt. {operation} ist für diese Kundennummer nicht mehr möglich.",
                "Lizenz schreibgeschützt");
        }

        public void EnsureWritable(JahrgangContainer jahrgang, string operation)
        {
            EnsureWritable(jahrgang.Kundennummer, operation);
        }

        public void EnsureWritable(IEnumerable<string?> kundennummern, string operation)
        {
            // Each number is checked with its own query until the first restricted one is found.
            // If none is restricted, null is passed on, and the string overload then returns
            // without throwing.
            var restrictedKundennummer = kundennummern.FirstOrDefault(IsReadOnlyRestricted);
            EnsureWritable(restrictedKundennummer, operation);
        }
    }
}
