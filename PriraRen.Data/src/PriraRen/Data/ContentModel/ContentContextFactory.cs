/*
 * Builds Entity Framework Core ContentContext instances. One overload ignores its args and uses a
 * fixed SQLite data source. The other picks PostgreSQL or SQLite from FzConfig and applies the
 * requested query splitting behavior.
 */
using PriraRen.Server.Config;
using PriraRen.Server.ContentModel;
using Microsoft.EntityFrameworkCore;
using System;
using System.IO;

namespace PriraRen.Data.ContentModel;

public static class ContentContextFactory
{
    public static ContentContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<ContentContext>();
        optionsBuilder.UseSqlite("Data Source=Dummy");
        return new ContentContext(optionsBuilder.Options);
    }

    /// <summary>
    /// Defaults to SingleQuery, so related data loads in one SQL statement unless a caller asks for
    /// split queries.
    /// </summary>
    public static IApplicationDbContext CreateDbContext(QuerySplittingBehavior querySplittingBehavior = QuerySplittingBehavior.SingleQuery)
    {
        var provider = FzConfig.DbProvider;

        var optionsBuilder = new DbContextOptionsBuilder<ContentContext>();
       
        // The provider string must match exactly, including case; any other value, including null,
        // reaches the default branch and throws.
        switch (provider)
        {
            case "Pgsql":
                var connectionString = FzConfig.DbConnectionString;
                optionsBuilder.UseNpgsql(connectionString, o => { o.UseQuerySplittingBehavior(querySplittingBehavior); });
                break;            
            case "Sqlite":
                // The SQLite file is DbName inside DataPath, not a connection string taken from
                // configuration.
                string dbpath = Path.Combine(FzConfig.DataPath, FzConfig.DbName);
                optionsBuilder.UseSqlite("Data Source=" + dbpath, o => { o.UseQuerySplittingBehavior(querySplittingBehavior); });
                break;
            default:
                throw new Exception("Unsupported provider: " + provider);
        }
        return new ContentContext(optionsBuilder.Options);

    }
}
