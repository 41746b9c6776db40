/*
 * Creates the first PostgreSQL schema for the data context. It builds the school licence and
 * report-header licence tables, the Benutzer table, and per-user tables for text blocks,
 * BenutzerKPRaster, year containers, refresh tokens and transfer files. Student, report set and
 * report containers hang off each year container. Most child tables point at their owner with
 * cascading foreign keys, so deleting one Benutzer row removes everything beneath it. Up creates
 * principal tables before the tables that reference them, and Down drops them in the reverse
 * order.
 */
using PriraRen.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace PriraRen.PgsqlMigrations.Migrations
{
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Schullizenz is keyed by its Kundennummer text rather than a generated id, so the
            // same customer number cannot be stored twice.
            migrationBuilder.CreateTable(
                name: "Schullizenz",
                columns: table => new
                {
                    Kundennummer = table.Column<string>(type: "text", nullable: false),
                    Bundesland = table.Column<string>(type: "text", nullable: false),
                    ContentVersion = table.Column<int>(type: "integer", nullable: false),
                    ReadOnlyRestrictedFrom = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Schullizenz", x => x.Kundennummer);
                });

            // One column per Zeugniskopflizenz property. Styles is a single text column holding
            // the serialised style list, and Type is an integer. Schulname, Schulort, Schuladresse
            // and Zeugniskopf are non-null, which matches the entity defaulting them to empty
            // strings.
            migrationBuilder.CreateTable(
                name: "Zeugniskopflizenz",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchullizenzKundennummer = table.Column<string>(type: "text", nullable: true),
                    Schuljahr = table.Column<int>(type: "integer", nullable: false),
                    Halbjahr = table.Column<int>(type: "integer", nullable: false),
                    Schulname = table.Column<string>(type: "text", nullable: false),
                    Schulort = table.Column<string>(type: "text", nullable: false),
                    Schuladresse = table.Column<string>(type: "text", nullable: false),
                    Zeugniskopf = table.Column<string>(type: "text", nullable: false),
                    Type = table.Column<int>(type: "integer", nullable: false),
                    Styles = table.Column<string>(type: "text", nullable: false),
                    HasKeineTeilkompetenzen = table.Column<bool>(type: "boolean", nullable: false),
                    IsBilingual = table.Column<bool>(type: "boolean", nullable: false),
                    IsSLSprachfoerderschule = table.Column<bool>(type: "boolean", nullable: false),
                    SLSchuleingangsphaseVerbal = table.Column<bool>(type: "boolean", nullable: false),
                    VersteckeTextRahmen = table.Column<bool>(type: "boolean", nullable: false),
                    IsKostenlosTesten = table.Column<bool>(type: "boolean", nullable: false),
                    SchuljahrKostenlosTesten = table.Column<int>(type: "integer", nullable: false),
                    IsBlocksatz = table.Column<bool>(type: "boolean", nullable: false),
                    Signatur = table.Column<string>(type: "text", nullable: true),
                    SignaturEx = table.Column<string>(type: "text", nullable: true),
                    SignaturEx2 = table.Column<string>(type: "text", nullable: true),
                    Rahmen = table.Column<bool>(type: "boolean", nullable: false),
                    SuppressBackgroundNote = table.Column<bool>(type: "boolean", nullable: false),
                    NoteInZiffern = table.Column<bool>(type: "boolean", nullable: false),
                    IsBWA4 = table.Column<bool>(type: "boolean", nullable: false),
                    IsCloudDeactivated = table.Column<bool>(type: "boolean", nullable: false),
                    IsHE4JNotenAusgeschrieben = table.Column<bool>(type: "boolean", nullable: false),
                    IsFZ2011 = table.Column<bool>(type: "boolean", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Zeugniskopflizenz", x => x.Id);
                    // No onDelete is given, so the key uses no action: a Schullizenz row cannot be
                    // deleted while header licences still name its Kundennummer. A null
                    // SchullizenzKundennummer is allowed and links to nothing.
                    table.ForeignKey(
                        name: "FK_Zeugniskopflizenz_Schullizenz_SchullizenzKundennummer",
                        column: x => x.SchullizenzKundennummer,
                        principalTable: "Schullizenz",
                        principalColumn: "Kundennummer");
                });

            // Benutzer gets no foreign keys here. Its Kundennummer is plain text that the database
            // never checks against Schullizenz, and ActiveJahrgangId gets its key only at the end
            // of Up. LastLogin and LastAction are non-null, so every row needs a value for them
            // from the start.
            migrationBuilder.CreateTable(
                name: "Benutzer",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Benutzername = table.Column<string>(type: "text", nullable: false),
                    Passwort = table.Column<string>(type: "text", nullable: false),
                    PasswortHash = table.Column<string>(type: "text", nullable: false),
                    Kundennummer = table.Column<string>(type: "text", nullable: true),
                    PasswordRecoveryRegistrationStateWert = table.Column<string>(type: "text", nullable: false),
                    ActiveJahrgangId = table.Column<Guid>(type: "uuid", nullable: true),
                    ConnectionId = table.Column<string>(type: "text", nullable: false),
                    AccountActivated = table.Column<bool>(type: "boolean", nullable: false),
                    IsLegacyAccount = table.Column<bool>(type: "boolean", nullable: false),
                    Email = table.Column<string>(type: "text", nullable: true),
                    Vorname = table.Column<string>(type: "text", nullable: true),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Unterschrift = table.Column<string>(type: "text", nullable: true),
                    IsConvertedToSqlite = table.Column<bool>(type: "boolean", nullable: false),
                    PendingEmail = table.Column<string>(type: "text", nullable: true),
                    PendingEmailExpiresAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PasswordRecoveryEmail = table.Column<string>(type: "text", nullable: false),
                    PasswordRecoverySignature = table.Column<string>(type: "text", nullable: false),
                    PasswordRecoveryOldPasswordHash = table.Column<string>(type: "text", nullable: false),
                    PasswordRecoveryPasswordHash = table.Column<string>(type: "text", nullable: false),
                    LastLogin = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    LastAction = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    RealmFileName = table.Column<string>(type: "text", nullable: false),
                    TempLastMongoJahrgangId = table.Column<string>(type: "text", nullable: false),
                    HasConfirmedDisclaimer = table.Column<bool>(type: "boolean", nullable: false),
                    Settings = table.Column<string>(type: "text", nullable: false),
                    Created = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    LastUpdate = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdateCount = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Benutzer", x => x.Id);
                });

            // Created, LastUpdate and UpdateCount recur on this and the later per-user tables with
            // no database defaults, so the writing code must fill them. As timestamp with time
            // zone, PostgreSQL keeps the instant but not the original offset.
            migrationBuilder.CreateTable(
                name: "BenutzerKPRaster",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    BesitzerId = table.Column<Guid>(type: "uuid", nullable: false),
                    Kundennummer = table.Column<string>(type: "text", nullable: false),
                    Klassenstufe = table.Column<string>(type: "text", nullable: false),
                    Raster = table.Column<string>(type: "text", nullable: false),
                    UploadTime = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    Created = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    LastUpdate = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdateCount = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BenutzerKPRaster", x => x.Id);
                    // Cascade: deleting a Benutzer deletes its raster rows in the same statement.
                    table.ForeignKey(
                        name: "FK_BenutzerKPRaster_Benutzer_BesitzerId",
                        column: x => x.BesitzerId,
                        principalTable: "Benutzer",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Kundennummer is nullable here, unlike in BenutzerKPRaster, which changes how the
            // unique index below behaves.
            migrationBuilder.CreateTable(
                name: "BenutzerTextbaustein",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    BesitzerId = table.Column<Guid>(type: "uuid", nullable: false),
                    Kundennummer = table.Column<string>(type: "text", nullable: true),
                    Feld = table.Column<string>(type: "text", nullable: false),
                    Inhalt = table.Column<string>(type: "text", nullable: false),
                    Created = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    LastUpdate = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdateCount = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BenutzerTextbaustein", x => x.Id);
                    table.ForeignKey(
                        name: "FK_BenutzerTextbaustein_Benutzer_BesitzerId",
                        column: x => x.BesitzerId,
                        principalTable: "Benutzer",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // One row per year container owned by a Benutzer. The content lives as raw bytes in
            // ContentString, while Kundennummer and Bundesland are nullable text without foreign
            // keys.
            migrationBuilder.CreateTable(
                name: "JahrgangContainer",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    BesitzerId = table.Column<Guid>(type: "uuid", nullable: false),
                    Guid = table.Column<string>(type: "text", nullable: false),
                    Kundennummer = table.Column<string>(type: "text", nullable: true),
                    Bundesland = table.Column<string>(type: "text", nullable: true),
                    IsArchived = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    ArchivedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TemporaryUnlockUntil = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Created = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    LastUpdate = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdateCount = table.Column<int>(type: "integer", nullable: false),
                    ContentString = table.Column<byte[]>(type: "bytea", nullable: false)
                },
                constraints: table =>
                {
                    // IsArchived has a database default of false, so an insert that leaves the
                    // column out stores an unarchived container.
                    table.PrimaryKey("PK_JahrgangContainer", x => x.Id);
                    // Cascade: removing a Benutzer removes its year containers, and through the
                    // keys below also their students, report sets and reports.
                    table.ForeignKey(
                        name: "FK_JahrgangContainer_Benutzer_BesitzerId",
                        column: x => x.BesitzerId,
                        principalTable: "Benutzer",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The primary key of RefreshToken is BenutzerId itself, so each user has at most one
            // refresh-token row. Storing a new token for the same user has to replace that row
            // rather than add another.
            migrationBuilder.CreateTable(
                name: "RefreshToken",
                columns: table => new
                {
                    BenutzerId = table.Column<Guid>(type: "uuid", nullable: false),
                    Token = table.Column<string>(type: "text", nullable: false),
                    Expires = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Created = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    CreatedByIp = table.Column<string>(type: "text", nullable: true),
                    Revoked = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    RevokedByIp = table.Column<string>(type: "text", nullable: true),
                    ReplacedByToken = table.Column<string>(type: "text", nullable: true),
                    ReasonRevoked = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // These times are timestamp without time zone, unlike the DateTimeOffset
                    // columns elsewhere. They carry no offset, and whether they mean UTC or local
                    // time depends on the code that writes them.
                    table.PrimaryKey("PK_RefreshToken", x => x.BenutzerId);
                    table.ForeignKey(
                        name: "FK_RefreshToken_Benutzer_BenutzerId",
                        column: x => x.BenutzerId,
                        principalTable: "Benutzer",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // TransferFile keeps bytes in TransferData with a FileName for each owner, and the
            // cascading key below deletes them along with the Benutzer.
            migrationBuilder.CreateTable(
                name: "TransferFile",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    TransferData = table.Column<byte[]>(type: "bytea", nullable: false),
                    BesitzerId = table.Column<Guid>(type: "uuid", nullable: false),
                    FileName = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TransferFile", x => x.Id);
                    table.ForeignKey(
                        name: "FK_TransferFile_Benutzer_BesitzerId",
                        column: x => x.BesitzerId,
                        principalTable: "Benutzer",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Students belong to a year container through JahrgangId, not directly to a user.
            // Every container table keeps its payload in a non-null bytea ContentString that the
            // database never looks inside.
            migrationBuilder.CreateTable(
                name: "SchuelerContainer",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    JahrgangId = table.Column<Guid>(type: "uuid", nullable: false),
                    Created = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    LastUpdate = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdateCount = table.Column<int>(type: "integer", nullable: false),
                    ContentString = table.Column<byte[]>(type: "bytea", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchuelerContainer", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SchuelerContainer_JahrgangContainer_JahrgangId",
                        column: x => x.JahrgangId,
                        principalTable: "JahrgangContainer",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Report sets also hang off a year container. Schuljahr, Halbjahr and Klassenstufe sit
            // in integer columns beside the byte content, so they can be queried without reading
            // ContentString.
            migrationBuilder.CreateTable(
                name: "ZeugnissatzContainer",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    JahrgangId = table.Column<Guid>(type: "uuid", nullable: false),
                    Schuljahr = table.Column<int>(type: "integer", nullable: false),
                    Halbjahr = table.Column<int>(type: "integer", nullable: false),
                    Klassenstufe = table.Column<int>(type: "integer", nullable: false),
                    Created = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    LastUpdate = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdateCount = table.Column<int>(type: "integer", nullable: false),
                    ContentString = table.Column<byte[]>(type: "bytea", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ZeugnissatzContainer", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ZeugnissatzContainer_JahrgangContainer_JahrgangId",
                        column: x => x.JahrgangId,
                        principalTable: "JahrgangContainer",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // A report row belongs both to a student and to a report set, each through its own
            // key.
            migrationBuilder.CreateTable(
                name: "ZeugnisContainer",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SchuelerId = table.Column<Guid>(type: "uuid", nullable: false),
                    ZeugnissatzId = table.Column<Guid>(type: "uuid", nullable: false),
                    Created = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    LastUpdate = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdateCount = table.Column<int>(type: "integer", nullable: false),
                    ContentString = table.Column<byte[]>(type: "bytea", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ZeugnisContainer", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ZeugnisContainer_SchuelerContainer_SchuelerId",
                        column: x => x.SchuelerId,
                        principalTable: "SchuelerContainer",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // With cascades on both keys, a report row is deleted when either its
                    // SchuelerContainer or its ZeugnissatzContainer row is deleted. PostgreSQL
                    // accepts these two cascade paths, although both start at JahrgangContainer.
                    table.ForeignKey(
                        name: "FK_ZeugnisContainer_ZeugnissatzContainer_ZeugnissatzId",
                        column: x => x.ZeugnissatzId,
                        principalTable: "ZeugnissatzContainer",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // PostgreSQL creates no index for a referencing column by itself, so these plain
            // indexes serve lookups by the key column and the checks that run during cascading
            // deletes.
            migrationBuilder.CreateIndex(
                name: "IX_Benutzer_ActiveJahrgangId",
                table: "Benutzer",
                column: "ActiveJahrgangId");

            // Unique: one raster per owner, Kundennummer and Klassenstufe, so a second insert with
            // the same three values fails. Because the index leads with BesitzerId, it also serves
            // lookups by owner, and no separate BesitzerId index is made.
            migrationBuilder.CreateIndex(
                name: "IX_BenutzerKPRaster_BesitzerId_Kundennummer_Klassenstufe",
                table: "BenutzerKPRaster",
                columns: new[] { "BesitzerId", "Kundennummer", "Klassenstufe" },
                unique: true);

            // Unique over owner, Kundennummer and Feld. Kundennummer is nullable, and PostgreSQL
            // treats nulls as distinct in this index, so rows with a null Kundennummer never
            // collide and one owner may hold several of them for the same Feld.
            migrationBuilder.CreateIndex(
                name: "IX_BenutzerTextbaustein_BesitzerId_Kundennummer_Feld",
                table: "BenutzerTextbaustein",
                columns: new[] { "BesitzerId", "Kundennummer", "Feld" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_JahrgangContainer_BesitzerId",
                table: "JahrgangContainer",
                column: "BesitzerId");

            // Lets queries filter year containers on the archive flag through an index.
            migrationBuilder.CreateIndex(
                name: "IX_JahrgangContainer_IsArchived",
                table: "JahrgangContainer",
                column: "IsArchived");

            // Lets the cascade from a deleted year container find its students through an index;
            // the JahrgangId index on ZeugnissatzContainer does the same for report sets.
            migrationBuilder.CreateIndex(
                name: "IX_SchuelerContainer_JahrgangId",
                table: "SchuelerContainer",
                column: "JahrgangId");

            migrationBuilder.CreateIndex(
                name: "IX_TransferFile_BesitzerId",
                table: "TransferFile",
                column: "BesitzerId");

            // ZeugnisContainer gets one index for each of its keys, since each cascade path finds
            // rows by a different column.
            migrationBuilder.CreateIndex(
                name: "IX_ZeugnisContainer_SchuelerId",
                table: "ZeugnisContainer",
                column: "SchuelerId");

            migrationBuilder.CreateIndex(
                name: "IX_ZeugnisContainer_ZeugnissatzId",
                table: "ZeugnisContainer",
                column: "ZeugnissatzId");

            // Serves lookups of a school licence's header licences and the key check when a
            // Schullizenz row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Zeugniskopflizenz_SchullizenzKundennummer",
                table: "Zeugniskopflizenz",
                column: "SchullizenzKundennummer");

            migrationBuilder.CreateIndex(
                name: "IX_ZeugnissatzContainer_JahrgangId",
                table: "ZeugnissatzContainer",
                column: "JahrgangId");

            // Added last because Benutzer is created before JahrgangContainer, which itself
            // references Benutzer. With no onDelete given, deleting a JahrgangContainer fails
            // while a remaining Benutzer row still points at it through ActiveJahrgangId.
            migrationBuilder.AddForeignKey(
                name: "FK_Benutzer_JahrgangContainer_ActiveJahrgangId",
                table: "Benutzer",
                column: "ActiveJahrgangId",
                principalTable: "JahrgangContainer",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping this key first breaks the cycle between Benutzer and JahrgangContainer;
            // while it exists, neither table can be dropped before the other.
            migrationBuilder.DropForeignKey(
                name: "FK_Benutzer_JahrgangContainer_ActiveJahrgangId",
                table: "Benutzer");

            // Tables that nothing references go first: the per-user tables, then ZeugnisContainer
            // before the student and report-set tables it points to.
            migrationBuilder.DropTable(
                name: "BenutzerKPRaster");

            migrationBuilder.DropTable(
                name: "BenutzerTextbaustein");

            migrationBuilder.DropTable(
                name: "RefreshToken");

            migrationBuilder.DropTable(
                name: "TransferFile");

            migrationBuilder.DropTable(
                name: "ZeugnisContainer");

            // Zeugniskopflizenz has to go before Schullizenz, which its key references.
            migrationBuilder.DropTable(
                name: "Zeugniskopflizenz");

            migrationBuilder.DropTable(
                name: "SchuelerContainer");

            migrationBuilder.DropTable(
                name: "ZeugnissatzContainer");

            migrationBuilder.DropTable(
                name: "Schullizenz");

            // JahrgangContainer and Benutzer come last, once every table pointing at them is gone;
            // this drops all stored user content.
            migrationBuilder.DropTable(
                name: "JahrgangContainer");

            migrationBuilder.DropTable(
                name: "Benutzer");
        }
    }
}
