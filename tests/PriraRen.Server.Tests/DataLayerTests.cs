/*
 * Checks the data layer directly, without a running server: that the SQLite and PostgreSQL
 * migrations create every table of the model, that content written through the content context is
 * stored encrypted and shown only to its owner, and that the copier clones nested lists element by
 * element. The tests set static configuration, namely the user accessor and the connection string,
 * so parallel test runs are switched off below.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using PriraRen.Data.Tools;
using PriraRen.PgsqlMigrations;
using PriraRen.Server.Config;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Jahrgang.Weiterfuehren;
using PriraRen.SqliteMigrations;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PriraRen.Server.Tests;

public class DataLayerTests
{
    /// <summary>
    /// Hands out whichever user is set in User; the encryption test changes it between contexts to
    /// act as another user.
    /// </summary>
    private class TestUserAccessor : IUserAccessor
    {
        public Benutzer? User { get; set; }
        public Benutzer GetUser() => User!;
    }

    /// <summary>
    /// Each context opens its own SQLite file and takes its migrations from the SQLite migrations
    /// assembly; the second constructor argument is passed as null.
    /// </summary>
    private static SqliteContext NewSqliteContext(string file) => new(
        new DbContextOptionsBuilder<SqliteContext>()
            .UseSqlite($"Data Source={file}", x => x.MigrationsAssembly("PriraRen.SqliteMigrations")).Options, null);

    /// <summary>
    /// A new file in the temp folder on every call, so no two tests share a database.
    /// </summary>
    private static string NewSqliteFile() => Path.Combine(Path.GetTempPath(), $"priraren-test-{Guid.NewGuid():N}.db");

    private static void AssertMigrated(DbContext context, IEnumerable<string> tablesInDatabase)
    {
        Assert.Empty(context.Database.GetPendingMigrations());
        // Several entity types can map to one table, hence Distinct before counting.
        var modelTables = context.Model.GetEntityTypes().Select(e => e.GetTableName()).Distinct().ToList();
        // The model must map to exactly 16 tables; adding or removing an entity type changes this
        // number.
        Assert.Equal(16, modelTables.Count);
        // Only model tables missing from the database fail the test; extra tables such as the
        // migrations history are allowed.
        Assert.Empty(modelTables.Except(tablesInDatabase));
    }

    [Fact]
    public void SqliteMigrationsBuildTheModelsTables()
    {
        using var context = NewSqliteContext(NewSqliteFile());
        context.Database.Migrate();
        // SqlQueryRaw for a scalar type reads a column named Value, hence the alias.
        var tables = context.Database.SqlQueryRaw<string>("SELECT name AS \"Value\" FROM sqlite_master WHERE type = 'table'").ToList();
        AssertMigrated(context, tables);
    }

    [Fact]
    public void PgsqlMigrationsBuildTheModelsTables()
    {
        // The server comes from PRIRAREN_TEST_PG when it is set, otherwise from a local default,
        // so this test needs a reachable PostgreSQL server.
        var server = Environment.GetEnvironmentVariable("PRIRAREN_TEST_PG") ?? "Host=localhost;Username=priraren;Password=priraren";
        // The database name is unique per run, so EnsureDeleted in finally drops only the database
        // this test created.
        FzConfig.DbConnectionString = $"{server};Database=priraren_test_{Guid.NewGuid():N}";
        using var context = new PgContext();
        try
        {
            context.Database.Migrate();
            var tables = context.Database.SqlQueryRaw<string>(
                "SELECT table_name AS \"Value\" FROM information_schema.tables WHERE table_schema = 'public'").ToList();
            AssertMigrated(context, tables);
        }
        finally
        {
            context.Database.EnsureDeleted();
        }
    }

    [Fact]
    public void JahrgangIsStoredEncryptedAndOnlyItsOwnerSeesIt()
    {
        var file = NewSqliteFile();
        var accessor = new TestUserAccessor();
        // The content context and the encryption helper get the same accessor, so setting
        // accessor.User later changes the user for both.
        ContentContext.Configure(accessor);
        DBEncryptionHelper.EncryptionServiceConfigure(accessor);
        var owner = new Benutzer { Id = Guid.NewGuid(), Benutzername = "owner", EncryptionKey = FzConfig.GetBase64String("pw-owner") };
        var other = new Benutzer { Id = Guid.NewGuid(), Benutzername = "other", EncryptionKey = FzConfig.GetBase64String("pw-other") };

        using (var context = NewSqliteContext(file))
        {
            context.Database.Migrate();
            context.Add(owner);
            context.Add(other);
            // The owner must be the current user before SaveChanges, because the content is
            // written for the user the accessor returns.
            accessor.User = owner;
            var jahrgang = new JahrgangContainer(owner, "K-1", "SL");
            jahrgang.Content = new JahrgangContent { Schulort = "Geheimstadt" };
            // UpdateContentString writes the Content object into ContentString, which is the value
            // that gets stored.
            jahrgang.UpdateContentString();
            var zeugnissatz = new ZeugnissatzContainer(jahrgang, 2024, 0, 3);
            var schueler = new SchuelerContainer(jahrgang);
            schueler.Content = new SchuelerContent { Name = "Muster", Vorname = "Erika" };
            schueler.UpdateContentString();
            context.Add(jahrgang);
            context.Add(zeugnissatz);
            context.Add(schueler);
            context.Add(new ZeugnisContainer(schueler, zeugnissatz));
            context.SaveChanges();
        }

        using (var raw = new SqliteConnection($"Data Source={file}"))
        {
            raw.Open();
            using var command = raw.CreateCommand();
            command.CommandText = "SELECT ContentString FROM SchuelerContainer";
            // Reads the stored bytes without EF Core, so the assertion sees what is on disk; the
            // plain surname must not appear in them.
            var stored = (byte[])command.ExecuteScalar()!;
            Assert.DoesNotContain("Muster", System.Text.Encoding.UTF8.GetString(stored));
        }

        using (var context = NewSqliteContext(file))
        {
            var jahrgang = context.Jahrgaenge.Include(j => j.Zeugnissaetze).ThenInclude(z => z.Zeugnisse)
                .Include(j => j.Schuelers).Single();
            Assert.Equal("Geheimstadt", jahrgang.Content.Schulort);
            Assert.Equal("Muster", jahrgang.Schuelers.Single().Content.Name);
            // The set built from 2024, 0 and 3 reads back with the Klassenstufe code 3_1.
            Assert.Equal("3_1", jahrgang.Zeugnissaetze.Single().GetKlassenstufeCode());
            Assert.Single(jahrgang.Zeugnissaetze.Single().Zeugnisse);
        }

        // With the other user current, the same file must show none of the owner's rows.
        accessor.User = other;
        using (var context = NewSqliteContext(file))
        {
            Assert.Empty(context.Jahrgaenge);
            Assert.Empty(context.Schuelers);
            Assert.Empty(context.Zeugnisse);
        }
    }

    [Fact]
    public void CloneObjectCopiesListElements()
    {
        var raster = new KPRaster { Headers = ["Kann", "Kann nicht"] };
        raster.Faecher.Add(new KPFach { Bereiche = [new KPBereich { Key = "B1", Items = [new KPItem { Text = "liest" }] }] });

        // CloneObject returns object, hence the cast; the clone must hold equal values but new
        // instances all the way down to the innermost list.
        var clone = (KPRaster)RenvodorKopierer.CloneObject(raster)!;

        Assert.Equal(raster.Headers, clone.Headers);
        var item = clone.Faecher.Single().Bereiche.Single().Items.Single();
        Assert.Equal("liest", item.Text);
        Assert.NotSame(raster.Faecher[0].Bereiche[0].Items[0], item);
    }
}
