/*
 * Gives services the entity sets and DbContext operations they need, so they depend on this
 * interface rather than on a concrete context and work the same whichever database provider backs
 * it. Each DbSet names a table the migrations create, and the method signatures match DbContext's
 * own, so a DbContext subclass meets them with its inherited members.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace PriraRen.Server.ContentModel
{
    /// <summary>
    /// The data context as the services see it; ContentContext and its provider subclasses implement it.
    /// </summary>
    public interface IApplicationDbContext : IDisposable
    {
        DbSet<Benutzer> Benutzers { get; set; }
        DbSet<Schullizenz> Schullizenzen { get; set; }
        DbSet<Zeugniskopflizenz> Zeugniskopflizenzen { get; set; }
        DbSet<TransferFile> TransferFiles { get; set; }
        DbSet<JahrgangContainer> Jahrgaenge { get; set; }
        DbSet<ZeugnissatzContainer> Zeugnissaetze { get; set; }
        DbSet<ZeugnisContainer> Zeugnisse { get; set; }
        DbSet<SchuelerContainer> Schuelers { get; set; }
        DbSet<BenutzerTextbaustein> BenutzerTextbausteine { get; set; }
        DbSet<BenutzerKPRaster> BenutzerKPRasters { get; set; }
        DbSet<ActivityEntry> ActivityEntries { get; set; }
        DbSet<DailyActivityEntry> DailyActivityEntries { get; set; }
        DbSet<NewsItem> NewsItems { get; set; }
        DbSet<NewsItemHistory> NewsItemHistories { get; set; }
        DbSet<MaintenanceModeState> MaintenanceModeStates { get; set; }

        DatabaseFacade Database { get; }

        /// <summary>
        /// Add, Update and Remove only change tracked state; nothing reaches the database until
        /// SaveChanges or SaveChangesAsync runs.
        /// </summary>
        EntityEntry<TEntity> Entry<TEntity>(TEntity entity) where TEntity : class;
        EntityEntry<TEntity> Add<TEntity>(TEntity entity) where TEntity : class;
        EntityEntry<TEntity> Update<TEntity>(TEntity entity) where TEntity : class;
        EntityEntry<TEntity> Remove<TEntity>(TEntity entity) where TEntity : class;
        void RemoveRange(IEnumerable<object> entities);
        /// <summary>
        /// Find looks among tracked entities before querying, and returns null when no row has the
        /// key.
        /// </summary>
        TEntity? Find<TEntity>(params object?[]? keyValues) where TEntity : class;
        int SaveChanges();
        Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    }
}
