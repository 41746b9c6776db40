/*
 * EF Core context for SQLite that stores the content string of four container entities in a
 * "byte[]" column. When no options were passed in, it builds its own SQLite connection from the
 * configured data path and database name.
 */
using Microsoft.EntityFrameworkCore;

using PriraRen.Server.Config;
using PriraRen.Server.ContentModel;

using System.IO;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace PriraRen.SqliteMigrations;

public class SqliteContext : ContentContext, IApplicationDbContext
{
    private readonly ILogger<DbContext> _logger;

    /// <summary>
    /// With this constructor _logger stays null, so OnConfiguring skips its trace through the
    /// null-conditional call.
    /// </summary>
    public SqliteContext() { }

    public SqliteContext(ILogger<DbContext> logger) => _logger = logger;    
    
    /// <summary>
    /// When these options already name a provider, IsConfigured is true and OnConfiguring leaves
    /// them unchanged.
    /// </summary>
    public SqliteContext(
        DbContextOptions<SqliteContext> options, ILogger<DbContext> logger) : base(options)
        => _logger = logger;

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // HAS TO BE TIED TO "ContentString" == NAME OF CONTENT PROPERTY
        modelBuilder.Entity<JahrgangContainer>()
            .Property<string>( p => p.ContentString )
            .HasColumnType( "byte[]" );
        modelBuilder.Entity<ZeugnisContainer>()
            .Property<string>( p => p.ContentString )
            .HasColumnType( "byte[]" );
        modelBuilder.Entity<ZeugnissatzContainer>()
            .Property<string>( p => p.ContentString )
            .HasColumnType( "byte[]" );
        modelBuilder.Entity<SchuelerContainer>()
            .Property<string>( p => p.ContentString )
            .HasColumnType( "byte[]" );

        base.OnModelCreating(modelBuilder);
    }

    /// <summary>
    /// THIS IS THE COMPLEMENT FOR MIGRATION SCRIPT 
    /// Microsoft.EntityFrameworkCore.Design.IDesignTimeDbContextFactory
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        _logger?.LogTrace( $"OnConfiguring: isConfigured? {optionsBuilder.IsConfigured}" );
        if( !optionsBuilder.IsConfigured )
        {
            var dbPath = Path.Combine( FzConfig.DataPath, FzConfig.DbName );
            // Migrations are looked up in the PriraRen.SqliteMigrations assembly rather than in
            // the assembly that defines ContentContext.
            optionsBuilder.UseSqlite( $"Data Source={dbPath}", x =>
            {
                x.MigrationsAssembly( "PriraRen.SqliteMigrations" );
            } );
        }
    }
}
