/*
 * Holds the application's settings as plain settable properties for the database, SPA proxy, admin
 * users, maintenance minimal mode and archive options.
 */
using System.Collections.Generic;

namespace PriraRen.Server
{
    public class AppSettings
    {
        public string DbProvider { get; set; }
        public string DbConnectionString { get; set; }
        public bool UseSpaProxy { get; set; }
        public List<string> AdminUsers { get; set; }
        public string MaintenanceEmergencyDisableSecret { get; set; }
        public bool MaintenanceMinimalModeEnabled { get; set; }
        public string MaintenanceMinimalModeMessage { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays null rather than becoming zero.
        /// </summary>
        public int? MaintenanceMinimalModeRetryAfterSeconds { get; set; }
        public bool ArchiveDisabled { get; set; }
        public string ArchiveUnlockSigningKey { get; set; }
    }
}
