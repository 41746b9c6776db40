/*
 * Creates the SQLite tables that the initial migration lacks: two Guid-keyed activity tables, a
 * maintenance-mode state table, news items and an archive of news items, plus lookup indexes on
 * the two news tables. Up creates each table with its primary key, and only then adds the indexes.
 * Down drops all five tables again, taking their indexes with them. EF Core applies migrations in
 * the order of their ids, so this one always runs after 20221221080819_InitialMigration.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace PriraRen.SqliteMigrations.Migrations
{
    /// <summary>
    /// The tables that came after the first schema: activity statistics, maintenance mode and news.
    /// </summary>
    [DbContext(typeof(SqliteContext))]
    [Migration("20261214000000_NewsMaintenanceActivity")]
    public partial class NewsMaintenanceActivity : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Guid and DateTimeOffset columns are stored as TEXT. Id has no autoincrement
            // annotation, so the database never generates it and every inserted row must already
            // carry its Guid.
            migrationBuilder.CreateTable(
                name: "ActivityEntry",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Timestamp = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    CountActiveUsers = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ActivityEntry", x => x.Id);
                });

            // These are the same three columns as ActivityEntry, in a table of their own. A later
            // change to one table's columns has to be repeated on the other by hand.
            migrationBuilder.CreateTable(
                name: "DailyActivityEntry",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Timestamp = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    CountActiveUsers = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DailyActivityEntry", x => x.Id);
                });

            // The Sqlite:Autoincrement annotation makes Id an INTEGER PRIMARY KEY AUTOINCREMENT
            // column, so SQLite hands out ids itself and never reuses the id of a deleted row.
            // SQLite does not enforce the maxLength values of 255 and 100 on TEXT columns, so
            // longer strings are stored unless EF validates them first. The three timestamps and
            // both "By" columns accept null, so a row may exist before any schedule, activation or
            // deactivation has been recorded.
            migrationBuilder.CreateTable(
                name: "MaintenanceModeState",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IsScheduled = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    Message = table.Column<string>(type: "TEXT", maxLength: 255, nullable: false),
                    ActivateAtUtc = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    ActivatedAtUtc = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    DeactivatedAtUtc = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    ScheduledBy = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    DeactivatedBy = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MaintenanceModeState", x => x.Id);
                });

            // CreatedAt and UpdatedAt are DateTime rather than the DateTimeOffset used above, so
            // no offset is stored with them. UpdatedAt and UpdatedBy are the only nullable
            // columns, which lets an item that was never edited leave them empty.
            migrationBuilder.CreateTable(
                name: "NewsItem",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    Content = table.Column<string>(type: "TEXT", nullable: false),
                    Platform = table.Column<string>(type: "TEXT", nullable: false),
                    Version = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedBy = table.Column<string>(type: "TEXT", nullable: true),
                    IsPublished = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_NewsItem", x => x.Id);
                });

            // Each row holds a copy of one item's title, content, platform and version. ArchivedAt
            // and ArchivedBy record when and by whom it was archived, and OriginalCreatedAt and
            // OriginalCreatedBy keep the item's creation data.
            migrationBuilder.CreateTable(
                name: "NewsItemHistory",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    NewsItemId = table.Column<int>(type: "INTEGER", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    Content = table.Column<string>(type: "TEXT", nullable: false),
                    Platform = table.Column<string>(type: "TEXT", nullable: false),
                    Version = table.Column<string>(type: "TEXT", nullable: false),
                    ArchivedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ArchivedBy = table.Column<string>(type: "TEXT", nullable: false),
                    OriginalCreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    OriginalCreatedBy = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_NewsItemHistory", x => x.Id);
                    // This foreign key is the reason NewsItem has to be created first. With
                    // Cascade, deleting a NewsItem also deletes all of its history rows.
                    table.ForeignKey(
                        name: "FK_NewsItemHistory_NewsItem_NewsItemId",
                        column: x => x.NewsItemId,
                        principalTable: "NewsItem",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_NewsItem_IsPublished",
                table: "NewsItem",
                column: "IsPublished");

            // Column order matters for this index: it serves filters on IsPublished, on
            // IsPublished plus IsActive, or on all three columns. It does not serve a filter on
            // Platform alone, which is what the index below is for.
            migrationBuilder.CreateIndex(
                name: "IX_NewsItem_IsPublished_IsActive_Platform",
                table: "NewsItem",
                columns: new[] { "IsPublished", "IsActive", "Platform" });

            migrationBuilder.CreateIndex(
                name: "IX_NewsItem_Platform",
                table: "NewsItem",
                column: "Platform");

            migrationBuilder.CreateIndex(
                name: "IX_NewsItemHistory_ArchivedAt",
                table: "NewsItemHistory",
                column: "ArchivedAt");

            // SQLite creates no index for a foreign-key column on its own. This one serves lookups
            // of an item's history and the deletes that the cascade issues.
            migrationBuilder.CreateIndex(
                name: "IX_NewsItemHistory_NewsItemId",
                table: "NewsItemHistory",
                column: "NewsItemId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(name: "ActivityEntry");
            migrationBuilder.DropTable(name: "DailyActivityEntry");
            migrationBuilder.DropTable(name: "MaintenanceModeState");
            // NewsItemHistory is dropped before NewsItem because its foreign key references
            // NewsItem.
            migrationBuilder.DropTable(name: "NewsItemHistory");
            migrationBuilder.DropTable(name: "NewsItem");
        }
    }
}
