/*
 * Creates five standalone tables: two activity tables of identical shape, a maintenance-mode state
 * table, and news items with their history rows. None of them references the user or licence
 * tables, so applying or rolling back this migration leaves the data there untouched. Up creates
 * NewsItem before NewsItemHistory because of the key between them, and Down drops them in the
 * reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace PriraRen.PgsqlMigrations.Migrations
{
    /// <summary>
    /// The tables that came after the first schema: activity statistics, maintenance mode and news.
    /// </summary>
    [DbContext(typeof(PgContext))]
    [Migration("20261214000000_NewsMaintenanceActivity")]
    public partial class NewsMaintenanceActivity : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ActivityEntry and DailyActivityEntry share one shape: a uuid Id, a timestamptz
            // Timestamp and CountActiveUsers. The Id has no database default, so the inserting
            // code supplies it.
            migrationBuilder.CreateTable(
                name: "ActivityEntry",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Timestamp = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CountActiveUsers = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ActivityEntry", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "DailyActivityEntry",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Timestamp = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CountActiveUsers = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DailyActivityEntry", x => x.Id);
                });

            // Id is an identity column generated by default: PostgreSQL fills it from its sequence
            // when an insert omits it, but still accepts an explicit value. Message is limited to
            // 255 characters and ScheduledBy and DeactivatedBy to 100, and PostgreSQL rejects
            // longer values with an error rather than cutting them.
            migrationBuilder.CreateTable(
                name: "MaintenanceModeState",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    IsScheduled = table.Column<bool>(type: "boolean", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    Message = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    ActivateAtUtc = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ActivatedAtUtc = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    DeactivatedAtUtc = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ScheduledBy = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    DeactivatedBy = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MaintenanceModeState", x => x.Id);
                });

            // NewsItem uses the same identity-by-default key. CreatedAt and UpdatedAt are
            // timestamp without time zone and keep no offset, and UpdatedAt and UpdatedBy are the
            // only nullable columns.
            migrationBuilder.CreateTable(
                name: "NewsItem",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Title = table.Column<string>(type: "text", nullable: false),
                    Content = table.Column<string>(type: "text", nullable: false),
                    Platform = table.Column<string>(type: "text", nullable: false),
                    Version = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    CreatedBy = table.Column<string>(type: "text", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    UpdatedBy = table.Column<string>(type: "text", nullable: true),
                    IsPublished = table.Column<bool>(type: "boolean", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_NewsItem", x => x.Id);
                });

            // A history row repeats the NewsItem columns Title, Content, Platform and Version, and
            // adds who archived it and when, plus OriginalCreatedAt and OriginalCreatedBy, so each
            // row can be read on its own.
            migrationBuilder.CreateTable(
                name: "NewsItemHistory",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    NewsItemId = table.Column<int>(type: "integer", nullable: false),
                    Title = table.Column<string>(type: "text", nullable: false),
                    Content = table.Column<string>(type: "text", nullable: false),
                    Platform = table.Column<string>(type: "text", nullable: false),
                    Version = table.Column<string>(type: "text", nullable: false),
                    ArchivedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    ArchivedBy = table.Column<string>(type: "text", nullable: false),
                    OriginalCreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    OriginalCreatedBy = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_NewsItemHistory", x => x.Id);
                    // Cascade: deleting a NewsItem deletes all of its history rows, so no history
                    // outlives its item.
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

            // The composite index is ordered IsPublished, IsActive, Platform. It serves filters on
            // IsPublished alone, on IsPublished with IsActive, or on all three, but not on
            // Platform alone, which has its own index.
            migrationBuilder.CreateIndex(
                name: "IX_NewsItem_IsPublished_IsActive_Platform",
                table: "NewsItem",
                columns: new[] { "IsPublished", "IsActive", "Platform" });

            migrationBuilder.CreateIndex(
                name: "IX_NewsItem_Platform",
                table: "NewsItem",
                column: "Platform");

            // Supports ordering and range queries on history by archive time.
            migrationBuilder.CreateIndex(
                name: "IX_NewsItemHistory_ArchivedAt",
                table: "NewsItemHistory",
                column: "ArchivedAt");

            // PostgreSQL would not create this index for the foreign key on its own; it serves
            // per-item history lookups and the cascade from a deleted NewsItem.
            migrationBuilder.CreateIndex(
                name: "IX_NewsItemHistory_NewsItemId",
                table: "NewsItemHistory",
                column: "NewsItemId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back deletes all activity, maintenance and news data, while the tables of
            // the initial schema stay in place.
            migrationBuilder.DropTable(name: "ActivityEntry");
            migrationBuilder.DropTable(name: "DailyActivityEntry");
            migrationBuilder.DropTable(name: "MaintenanceModeState");
            // The first three tables can go in any order, but NewsItemHistory must be dropped
            // before NewsItem because of its key.
            migrationBuilder.DropTable(name: "NewsItemHistory");
            migrationBuilder.DropTable(name: "NewsItem");
        }
    }
}
