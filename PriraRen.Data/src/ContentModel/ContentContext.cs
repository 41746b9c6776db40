/*
 * Maps the application's entities to a database through Entity Framework Core and adds per-user
 * behaviour on top. OnModelCreating names every table after its entity, stores the ContentString
 * columns encrypted and two complex properties as JSON, and adds query filters that hide rows not
 * owned by the current user. The filters, through BesitzerId, and the save hook both read the
 * static user accessor, so Configure has to run before contexts are used for per-user work. Every
 * save first passes each changed entry through OnBeforeSaving, which stamps timestamps, an update
 * counter and the owner Id.
 */
using PriraRen.Data.Tools;
using PriraRen.Server.ContentModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace PriraRen.Server.ContentModel
{
    public class ContentContext : DbContext, IApplicationDbContext
    {
        /// <summary>
        /// Static, so one accessor serves every context instance in the process. It stays null
        /// until Configure is called, and until then BesitzerId and OnBeforeSaving find no user.
        /// </summary>
        private static IUserAccessor? _userAccessor;
        public DbSet<Benutzer> Benutzers { get; set; } = null!;
        public DbSet<Schullizenz> Schullizenzen { get; set; } = null!;
        public DbSet<Zeugniskopflizenz> Zeugniskopflizenzen { get; set; } = null!;
        public DbSet<TransferFile> TransferFiles { get; set; } = null!;
        public DbSet<JahrgangContainer> Jahrgaenge { get; set; } = null!;
        public DbSet<ZeugnissatzContainer> Zeugnissaetze { get; set; } = null!;
        public DbSet<ZeugnisContainer> Zeugnisse { get; set; } = null!;
        public DbSet<SchuelerContainer> Schuelers { get; set; } = null!;
        public DbSet<BenutzerTextbaustein> BenutzerTextbausteine { get; set; } = null!;
        public DbSet<BenutzerKPRaster> BenutzerKPRasters { get; set; } = null!;
        public DbSet<ActivityEntry> ActivityEntries { get; set; } = null!;
        public DbSet<DailyActivityEntry> DailyActivityEntries { get; set; } = null!;
        public DbSet<NewsItem> NewsItems { get; set; } = null!;
        public DbSet<NewsItemHistory> NewsItemHistories { get; set; } = null!;
        public DbSet<MaintenanceModeState> MaintenanceModeStates { get; set; } = null!;
        /// <summary>
        /// Takes options built for this type, as registered through dependency injection.
        /// </summary>
        public ContentContext(DbContextOptions<ContentContext> options) : base(options) { }
        /// <summary>
        /// Lets derived contexts pass options that are typed for themselves.
        /// </summary>
        protected ContentContext(DbContextOptions options) : base(options) { }
        /// <summary>
        /// Leaves the options unconfigured, so OnConfiguring falls back to an in-memory database.
        /// </summary>
        public ContentContext() { }

        /// <summary>
        /// Stores the accessor for all instances and sets Npgsql's process-wide legacy timestamp
        /// switch. The switch should be set before Npgsql does any work, so this call belongs at
        /// startup.
        /// </summary>
        public static void Configure(IUserAccessor userAccessor)
        {
            _userAccessor = userAccessor;
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Runs first, so each table takes the entity's display name instead of the DbSet name.
            // For example, the Jahrgaenge set maps to a table named JahrgangContainer.
            foreach (var entity in modelBuilder.Model.GetEntityTypes())
            {
                entity.SetTableName(entity.DisplayName());
            }

            // ich möchte dass nur ein benutzer seine jahrgänge löscht. es bring aber auch nichts wenn die da bleiben, weil sie mit einem fremden benutzer assoziiert sind
            modelBuilder.Entity<JahrgangContainer>()
                .HasOne(e => e.Besitzer)
                .WithMany(e => e.Jahrgaenge)
                .OnDelete(DeleteBehavior.Cascade);

            // Styles is stored as one JSON string. The comparer lets change tracking see edits to
            // the list: equality is checked element by element, and the snapshot is a new list.
            // Adding, removing or replacing an entry therefore marks the property modified.
            modelBuilder.Entity<Zeugniskopflizenz>().Property(e => e.Styles)
                .HasConversion(
                    v => DBJsonConverter.Serialize(v),
                    v => DBJsonConverter.Deserialize<List<StyleDefinition>>(v)!
                )
                .Metadata.SetValueComparer(
                    new ValueComparer<List<StyleDefinition>>(
                        (c1, c2) => c1!.SequenceEqual(c2!),
                        c => c.Aggregate(0, (a, v) => HashCode.Combine(a, v.GetHashCode())),
                        c => c.ToList()
                    )
                );

            // The raster is stored as JSON, and change tracking compares it only by Version. Two
            // rasters with the same Version count as equal whatever else differs, so on a tracked
            // entity an edit is detected only when Version changes too. The snapshot is a deep
            // copy made by a JSON round trip.
            modelBuilder.Entity<BenutzerKPRaster>().Property(e => e.Raster)
                .HasConversion(
                    v => DBJsonConverter.Serialize(v),
                    v => DBJsonConverter.Deserialize<KPRaster>(v)!
                )
                .Metadata.SetValueComparer(
                    new ValueComparer<KPRaster>(
                        (c1, c2) => c1!.Version.Equals(c2!.Version),
                        c => c.Version.GetHashCode(),
                        c => DBJsonConverter.Deserialize<KPRaster>(DBJsonConverter.Serialize(c))!
                    )
                );


            // ContentString passes through DBEncryptionHelper.Encrypt on write and Decrypt on
            // read, so the column holds only the encrypted form. The Zeugnissatz, Schueler and
            // Zeugnis containers below get the same converter.
            modelBuilder.Entity<JahrgangContainer>()
                .Property(e => e.ContentString)
                .HasConversion(
                    v => DBEncryptionHelper.Encrypt(v),
                    v => DBEncryptionHelper.Decrypt(v)
                );

            // New rows get false at the database level when no value is sent.
            modelBuilder.Entity<JahrgangContainer>()
                .Property(e => e.IsArchived)
                .HasDefaultValue(false);

            // Index auf IsArchived für effiziente Filterung nicht-archivierter Jahrgänge
            modelBuilder.Entity<JahrgangContainer>()
                .HasIndex(e => e.IsArchived);


            modelBuilder.Entity<ZeugnissatzContainer>()
                .Property(e => e.ContentString)
                .HasConversion(
                    v => DBEncryptionHelper.Encrypt(v),
                    v => DBEncryptionHelper.Decrypt(v)
                );

            modelBuilder.Entity<SchuelerContainer>()
                .Property(e => e.ContentString)
                .HasConversion(
                    v => DBEncryptionHelper.Encrypt(v),
                    v => DBEncryptionHelper.Decrypt(v)
                );

            modelBuilder.Entity<ZeugnisContainer>()
                .Property(e => e.ContentString)
                .HasConversion(
                    v => DBEncryptionHelper.Encrypt(v),
                    v => DBEncryptionHelper.Decrypt(v)
                );


            // These global filters make each query for an owner-bound type return only rows whose
            // owner Id equals BesitzerId. Rows with no owner are never returned. BesitzerId is
            // read from the context instance at query time, so one cached model serves every user.
            // IgnoreQueryFilters bypasses the filters.
            modelBuilder.Entity<BenutzerKPRaster>()
            .HasQueryFilter(e =>
                e.Besitzer != null && e.Besitzer.Id == BesitzerId);

            modelBuilder.Entity<BenutzerTextbaustein>()
            .HasQueryFilter(e =>
                e.Besitzer != null && e.Besitzer.Id == BesitzerId);

            modelBuilder.Entity<JahrgangContainer>()
            .HasQueryFilter(e =>
                e.Besitzer != null && e.Besitzer.Id == BesitzerId);

            // Schueler rows have no owner of their own here. They are filtered through their
            // Jahrgang's owner, which adds a join to each query.
            modelBuilder.Entity<SchuelerContainer>()
            .HasQueryFilter(e =>
                e.Jahrgang.Besitzer != null && e.Jahrgang.Besitzer.Id == BesitzerId);

            modelBuilder.Entity<ZeugnissatzContainer>()
            .HasQueryFilter(e =>
                e.Jahrgang.Besitzer != null && e.Jahrgang.Besitzer.Id == BesitzerId);

            // Zeugnis rows are filtered two hops away, through Zeugnissatz and then Jahrgang.
            modelBuilder.Entity<ZeugnisContainer>()
            .HasQueryFilter(e =>
                e.Zeugnissatz.Jahrgang.Besitzer != null && e.Zeugnissatz.Jahrgang.Besitzer.Id == BesitzerId);


            modelBuilder.Entity<TransferFile>()
            .HasQueryFilter(e =>
                e.Besitzer != null && e.Besitzer.Id == BesitzerId);

            // NewsItem configuration
            modelBuilder.Entity<NewsItem>(entity =>
            {
                entity.HasIndex(e => e.IsPublished);
                entity.HasIndex(e => e.Platform);
                // Serves queries that filter on publication, activity and platform together.
                // IsPublished leads the column order.
                entity.HasIndex(e => new { e.IsPublished, e.IsActive, e.Platform });
            });
            
            // NewsItemHistory configuration
            modelBuilder.Entity<NewsItemHistory>(entity =>
            {
                // Deleting a news item deletes its history rows with it.
                entity.HasOne(h => h.NewsItem)
                    .WithMany(n => n.History)
                    .HasForeignKey(h => h.NewsItemId)
                    .OnDelete(DeleteBehavior.Cascade);
                    
                entity.HasIndex(e => e.NewsItemId);
                entity.HasIndex(e => e.ArchivedAt);
            });
            
            // MaintenanceModeState configuration
            modelBuilder.Entity<MaintenanceModeState>(entity =>
            {
                entity.HasKey(e => e.Id);
                // These lengths match the MaxLength attributes on MaintenanceModeState.
                entity.Property(e => e.Message).HasMaxLength(255);
                entity.Property(e => e.ScheduledBy).HasMaxLength(100);
                entity.Property(e => e.DeactivatedBy).HasMaxLength(100);
            });
        }



        // Property expressions can access the current context instance.
        private Guid BesitzerId
        {
            get
            {
                // Falls back to Guid.Empty when no accessor is configured or no user is signed in.
                // The query filters then compare owner Ids against that value.
                Guid id = Guid.Empty;

                if (_userAccessor != null)
                {
                    var user = _userAccessor.GetUser();
                    if (user != null)
                    {
                        id = user!.Id;
                    }
                }

                return id;
            }
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Applies only to contexts built without options, such as through the parameterless
            // constructor. The random name gives each such instance its own empty in-memory store,
            // so data is not shared between them.
            if (!optionsBuilder.IsConfigured)
            {
                optionsBuilder.UseInMemoryDatabase(
                    databaseName: Guid.NewGuid().ToString()
                );
            }
        }

        /// <summary>
        /// Both save paths run the hooks.
        /// </summary>
        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            // DbContext's other synchronous overloads route through this one, and the asynchronous
            // ones through SaveChangesAsync below, so the hook runs on every save. It runs before
            // the base save, so the values it sets go into the same save.
            OnBeforeSaving();
            return base.SaveChanges(acceptAllChangesOnSuccess);
        }

        public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            OnBeforeSaving();
            return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        }

        private void OnBeforeSaving()
        {
            // By default, ChangeTracker.Entries detects pending changes before listing, so edits
            // made directly to tracked objects count here. Deleted entries pass through too but
            // match neither metadata branch.
            foreach (var entry in ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged))
            {
                if (entry.Entity is IMetadata metadataEntity)
                {
                    if (entry.State == EntityState.Added && metadataEntity != null)
                    {
                        // A new entity starts at UpdateCount 0, and each later save in the
                        // Modified state adds 1; after two edited saves it reads 2. Created and
                        // LastUpdate come from separate clock reads and can differ slightly.
                        metadataEntity.Created = DateTimeOffset.Now;
                        metadataEntity.LastUpdate = DateTimeOffset.Now;
                        metadataEntity.UpdateCount = 0;
                    }
                    else if (entry.State == EntityState.Modified && metadataEntity != null)
                    {
                        metadataEntity.LastUpdate = DateTimeOffset.Now;
                        metadataEntity.UpdateCount += 1;
                    }
                }

                // Stamps the owner of the request on every changed owner-dependent entity, added or
                // modified; without a signed-in user the BesitzerId that was set stays.
                if (entry.Entity is IBenutzerDependent)
                {
                    IBenutzerDependent dependent = entry.Entity as IBenutzerDependent;
                    if (_userAccessor != null)
                    {
                        Benutzer user = _userAccessor.GetUser();
                        if (user != null)
                            dependent.BesitzerId = user.Id;
                    }
                }


                if (entry.Entity is Zeugniskopflizenz)
                {
                    // An empty or missing Zeugniskopf only writes a console line and does not stop
                    // the save.
                    if (string.IsNullOrEmpty((entry.Entity as Zeugniskopflizenz).Zeugniskopf))
                   {                        
                        Console.WriteLine("zeugniskopf kaputt");
                    }
                }
            } 
        }
    }
}
