/*
 * Adapts the shared content model to PostgreSQL: it maps the four container entities'
 * ContentString to bytea columns before the base model setup, and falls back to an Npgsql
 * connection from the configured string when no options were passed in.
 */
using System;
using PriraRen.Server.Config;
using PriraRen.Server.ContentModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace PriraRen.PgsqlMigrations;

public class PgContext : ContentContext
{
    /// <summary>
    /// Stays null when the parameterless constructor is used.
    /// </summary>
    private ILogger<PgContext> _logger;

    public PgContext()
    {
    }

    public PgContext(ILogger<PgContext> logger)
    {
        _logger = logger;
    }

    public PgContext(DbContextOptions<PgContext> options, ILogger<PgContext> logger)
        : base(options)
    {
        _logger = logger;
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<JahrgangContainer>().Property(p => p.ContentString).HasColumnType("bytea");
        modelBuilder.Entity<ZeugnisContainer>().Property(p => p.ContentString).HasColumnType("bytea");
        modelBuilder.Entity<ZeugnissatzContainer>().Property(p => p.ContentString).HasColumnType("bytea");
        modelBuilder.Entity<SchuelerContainer>().Property(p => p.ContentString).HasColumnType("bytea");

        base.OnModelCreating(modelBuilder);
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // This is a process-wide switch, set here so it takes effect before Npgsql handles any
        // timestamps.
        AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        // This is false for the two constructors that pass no options, so only those contexts read
        // the connection string from FzConfig.
        if (!optionsBuilder.IsConfigured)
        {
            string connectionString = FzConfig.DbConnectionString;
            optionsBuilder.UseNpgsql(connectionString, x =>
            {
                // Keeps the migrations in this assembly rather than in the one that defines
                // ContentContext.
                x.MigrationsAssembly("PriraRen.PgsqlMigrations");
            });
        }

        base.OnConfiguring(optionsBuilder);
    }
}
