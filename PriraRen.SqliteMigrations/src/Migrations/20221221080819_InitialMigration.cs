/*
 * Builds the whole SQLite schema from an empty database. Up first creates a license table and its
 * header table, then the user table, then everything keyed to a user, then the per-year student
 * and certificate-set tables, and last the certificate table that references both of those. Most
 * child tables link to their owner with cascading deletes, so removing one Benutzer row removes
 * its whole tree. The one cyclic link, from Benutzer to its active JahrgangContainer, is added
 * after both tables exist. Down undoes this in reverse dependency order, starting with that cyclic
 * link.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace PriraRen.SqliteMigrations.Migrations
{
    public partial class InitialMigration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Created first because it references nothing and Zeugniskopflizenz points at it. On
            // SQLite, DateTime columns are declared TEXT and int columns INTEGER, so
            // ReadOnlyRestrictedFrom is null when no restriction date is set.
            migrationBuilder.CreateTable(
                name: "Schullizenz",
                columns: table => new
                {
                    Kundennummer = table.Column<string>(type: "TEXT", nullable: false),
                    Bundesland = table.Column<string>(type: "TEXT", nullable: false),
                    ContentVersion = table.Column<int>(type: "INTEGER", nullable: false),
                    ReadOnlyRestrictedFrom = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The customer number string is itself the key, so each Kundennummer can
                    // appear in only one license row.
                    table.PrimaryKey("PK_Schullizenz", x => x.Kundennummer);
                });

            // Holds per-school-year and per-half-year certificate header settings. Its many bool
            // flags are stored as INTEGER 0 or 1, and IsFZ2011 is the only nullable flag, so it
            // can also be unset.
            migrationBuilder.CreateTable(
                name: "Zeugniskopflizenz",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchullizenzKundennummer = table.Column<string>(type: "TEXT", nullable: true),
                    Schuljahr = table.Column<int>(type: "INTEGER", nullable: false),
                    Halbjahr = table.Column<int>(type: "INTEGER", nullable: false),
                    Schulname = table.Column<string>(type: "TEXT", nullable: false),
                    Schulort = table.Column<string>(type: "TEXT", nullable: false),
                    Schuladresse = table.Column<string>(type: "TEXT", nullable: false),
                    Zeugniskopf = table.Column<string>(type: "TEXT", nullable: false),
                    Type = table.Column<int>(type: "INTEGER", nullable: false),
                    Styles = table.Column<string>(type: "TEXT", nullable: false),
                    HasKeineTeilkompetenzen = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsBilingual = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsSLSprachfoerderschule = table.Column<bool>(type: "INTEGER", nullable: false),
                    SLSchuleingangsphaseVerbal = table.Column<bool>(type: "INTEGER", nullable: false),
                    VersteckeTextRahmen = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsKostenlosTesten = table.Column<bool>(type: "INTEGER", nullable: false),
                    SchuljahrKostenlosTesten = table.Column<int>(type: "INTEGER", nullable: false),
                    IsBlocksatz = table.Column<bool>(type: "INTEGER", nullable: false),
                    Signatur = table.Column<string>(type: "TEXT", nullable: true),
                    SignaturEx = table.Column<string>(type: "TEXT", nullable: true),
                    SignaturEx2 = table.Column<string>(type: "TEXT", nullable: true),
                    Rahmen = table.Column<bool>(type: "INTEGER", nullable: false),
                    SuppressBackgroundNote = table.Column<bool>(type: "INTEGER", nullable: false),
                    NoteInZiffern = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsBWA4 = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsCloudDeactivated = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsHE4JNotenAusgeschrieben = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsFZ2011 = table.Column<bool>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Keyed by its own Guid, stored as TEXT, rather than by Schuljahr and
                    // Halbjahr. Nothing in this migration stops two rows from sharing the same
                    // year and license.
                    table.PrimaryKey("PK_Zeugniskopflizenz", x => x.Id);
                    // Declared without a delete action, unlike the user-owned tables below, so
                    // removing a license does not remove its header rows. Because
                    // SchullizenzKundennummer is nullable, a header row may belong to no license
                    // at all.
                    table.ForeignKey(
                        name: "FK_Zeugniskopflizenz_Schullizenz_SchullizenzKundennummer",
                        column: x => x.SchullizenzKundennummer,
                        principalTable: "Schullizenz",
                        principalColumn: "Kundennummer");
                });

            // Created before any table that references it. ActiveJahrgangId has no constraint yet,
            // because JahrgangContainer does not exist at this point and itself needs Benutzer.
            // The link is added at the end of Up. Kundennummer here is a plain nullable string
            // with no foreign key, so it is not checked against Schullizenz.
            migrationBuilder.CreateTable(
                name: "Benutzer",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Benutzername = table.Column<string>(type: "TEXT", nullable: false),
                    Passwort = table.Column<string>(type: "TEXT", nullable: false),
                    PasswortHash = table.Column<string>(type: "TEXT", nullable: false),
                    Kundennummer = table.Column<string>(type: "TEXT", nullable: true),
                    PasswordRecoveryRegistrationStateWert = table.Column<string>(type: "TEXT", nullable: false),
                    ActiveJahrgangId = table.Column<Guid>(type: "TEXT", nullable: true),
                    ConnectionId = table.Column<string>(type: "TEXT", nullable: false),
                    AccountActivated = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsLegacyAccount = table.Column<bool>(type: "INTEGER", nullable: false),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    Vorname = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Unterschrift = table.Column<string>(type: "TEXT", nullable: true),
                    IsConvertedToSqlite = table.Column<bool>(type: "INTEGER", nullable: false),
                    PendingEmail = table.Column<string>(type: "TEXT", nullable: true),
                    PendingEmailExpiresAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    PasswordRecoveryEmail = table.Column<string>(type: "TEXT", nullable: false),
                    PasswordRecoverySignature = table.Column<string>(type: "TEXT", nullable: false),
                    PasswordRecoveryOldPasswordHash = table.Column<string>(type: "TEXT", nullable: false),
                    PasswordRecoveryPasswordHash = table.Column<string>(type: "TEXT", nullable: false),
                    LastLogin = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    LastAction = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    RealmFileName = table.Column<string>(type: "TEXT", nullable: false),
                    TempLastMongoJahrgangId = table.Column<string>(type: "TEXT", nullable: false),
                    HasConfirmedDisclaimer = table.Column<bool>(type: "INTEGER", nullable: false),
                    Settings = table.Column<string>(type: "TEXT", nullable: false),
                    Created = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    LastUpdate = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdateCount = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Every user-owned table below points at this Id through its BesitzerId or
                    // BenutzerId column.
                    table.PrimaryKey("PK_Benutzer", x => x.Id);
                });

            // Stores one raster per owner, customer number and grade level; the unique index
            // created further down enforces this.
            migrationBuilder.CreateTable(
                name: "BenutzerKPRaster",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    BesitzerId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Kundennummer = table.Column<string>(type: "TEXT", nullable: false),
                    Klassenstufe = table.Column<string>(type: "TEXT", nullable: false),
                    Raster = table.Column<string>(type: "TEXT", nullable: false),
                    UploadTime = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    Created = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    LastUpdate = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdateCount = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The Guid Id is the row key, while uniqueness of the real combination comes
                    // from the separate composite index.
                    table.PrimaryKey("PK_BenutzerKPRaster", x => x.Id);
                    // Cascade means deleting a Benutzer row deletes every raster it owns.
                    table.ForeignKey(
                        name: "FK_BenutzerKPRaster_Benutzer_BesitzerId",
                        column: x => x.BesitzerId,
                        principalTable: "Benutzer",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Holds per-user text blocks keyed by field name. Kundennummer is nullable here,
            // unlike in BenutzerKPRaster.
            migrationBuilder.CreateTable(
                name: "BenutzerTextbaustein",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    BesitzerId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Kundennummer = table.Column<string>(type: "TEXT", nullable: true),
                    Feld = table.Column<string>(type: "TEXT", nullable: false),
                    Inhalt = table.Column<string>(type: "TEXT", nullable: false),
                    Created = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    LastUpdate = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdateCount = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The Guid key is separate from the composite uniqueness rule on owner,
                    // customer number and field.
                    table.PrimaryKey("PK_BenutzerTextbaustein", x => x.Id);
                    // Cascade removes a user's text blocks together with the user.
                    table.ForeignKey(
                        name: "FK_BenutzerTextbaustein_Benutzer_BesitzerId",
                        column: x => x.BesitzerId,
                        principalTable: "Benutzer",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // One row per school year owned by a user. Guid is a separate string column apart from
            // the Id key. IsArchived gets a database default of false, so an insert that omits it
            // stores 0.
            migrationBuilder.CreateTable(
                name: "JahrgangContainer",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    BesitzerId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Guid = table.Column<string>(type: "TEXT", nullable: false),
                    Kundennummer = table.Column<string>(type: "TEXT", nullable: true),
                    Bundesland = table.Column<string>(type: "TEXT", nullable: true),
                    IsArchived = table.Column<bool>(type: "INTEGER", nullable: false, defaultValue: false),
                    ArchivedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    TemporaryUnlockUntil = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Created = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    LastUpdate = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdateCount = table.Column<int>(type: "INTEGER", nullable: false),
                    ContentString = table.Column<byte[]>(type: "byte[]", nullable: false)
                },
                constraints: table =>
                {
                    // This Id is what SchuelerContainer, ZeugnissatzContainer and
                    // Benutzer.ActiveJahrgangId refer to.
                    table.PrimaryKey("PK_JahrgangContainer", x => x.Id);
                    // Cascade from Benutzer removes the user's school years, and through the
                    // cascades below also their students, certificate sets and certificates.
                    table.ForeignKey(
                        name: "FK_JahrgangContainer_Benutzer_BesitzerId",
                        column: x => x.BesitzerId,
                        principalTable: "Benutzer",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Holds refresh-token state per user. Revoked, RevokedByIp, ReplacedByToken and
            // ReasonRevoked stay null until the token is revoked or replaced.
            migrationBuilder.CreateTable(
                name: "RefreshToken",
                columns: table => new
                {
                    BenutzerId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Token = table.Column<string>(type: "TEXT", nullable: false),
                    Expires = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedByIp = table.Column<string>(type: "TEXT", nullable: true),
                    Revoked = table.Column<DateTime>(type: "TEXT", nullable: true),
                    RevokedByIp = table.Column<string>(type: "TEXT", nullable: true),
                    ReplacedByToken = table.Column<string>(type: "TEXT", nullable: true),
                    ReasonRevoked = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The key is BenutzerId itself, not the Token string, so the table can hold at
                    // most one row per user. A second row for the same user is rejected as a
                    // duplicate key.
                    table.PrimaryKey("PK_RefreshToken", x => x.BenutzerId);
                    // The key column is also the foreign key, so the row cannot outlive its user:
                    // cascade deletes it with the user.
                    table.ForeignKey(
                        name: "FK_RefreshToken_Benutzer_BenutzerId",
                        column: x => x.BenutzerId,
                        principalTable: "Benutzer",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Stores uploaded transfer archives as raw bytes in TransferData, along with the file
            // name and owning user.
            migrationBuilder.CreateTable(
                name: "TransferFile",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    TransferData = table.Column<byte[]>(type: "BLOB", nullable: false),
                    BesitzerId = table.Column<Guid>(type: "TEXT", nullable: false),
                    FileName = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Keyed by its own Guid, so one user may hold several transfer files, even
                    // ones with the same FileName.
                    table.PrimaryKey("PK_TransferFile", x => x.Id);
                    // Cascade removes a user's stored transfer files when the user is deleted.
                    table.ForeignKey(
                        name: "FK_TransferFile_Benutzer_BesitzerId",
                        column: x => x.BesitzerId,
                        principalTable: "Benutzer",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Created only after JahrgangContainer, which it references; the table holds one
            // student per row under a school year.
            migrationBuilder.CreateTable(
                name: "SchuelerContainer",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    JahrgangId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Created = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    LastUpdate = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdateCount = table.Column<int>(type: "INTEGER", nullable: false),
                    ContentString = table.Column<byte[]>(type: "byte[]", nullable: false)
                },
                constraints: table =>
                {
                    // This Id is the target of ZeugnisContainer.SchuelerId.
                    table.PrimaryKey("PK_SchuelerContainer", x => x.Id);
                    // Deleting a school year removes its students, and that delete cascades on to
                    // their certificates.
                    table.ForeignKey(
                        name: "FK_SchuelerContainer_JahrgangContainer_JahrgangId",
                        column: x => x.JahrgangId,
                        principalTable: "JahrgangContainer",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // One certificate set per row under a school year, described by Schuljahr, Halbjahr
            // and Klassenstufe as integers. No uniqueness is declared on that combination.
            migrationBuilder.CreateTable(
                name: "ZeugnissatzContainer",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    JahrgangId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Schuljahr = table.Column<int>(type: "INTEGER", nullable: false),
                    Halbjahr = table.Column<int>(type: "INTEGER", nullable: false),
                    Klassenstufe = table.Column<int>(type: "INTEGER", nullable: false),
                    Created = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    LastUpdate = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdateCount = table.Column<int>(type: "INTEGER", nullable: false),
                    ContentString = table.Column<byte[]>(type: "byte[]", nullable: false)
                },
                constraints: table =>
                {
                    // ZeugnisContainer.ZeugnissatzId points at this key.
                    table.PrimaryKey("PK_ZeugnissatzContainer", x => x.Id);
                    // Cascade from the school year removes its certificate sets, and with them
                    // their certificates.
                    table.ForeignKey(
                        name: "FK_ZeugnissatzContainer_JahrgangContainer_JahrgangId",
                        column: x => x.JahrgangId,
                        principalTable: "JahrgangContainer",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Created last because it needs both SchuelerContainer and ZeugnissatzContainer. Each
            // row joins one student to one certificate set.
            migrationBuilder.CreateTable(
                name: "ZeugnisContainer",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SchuelerId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ZeugnissatzId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Created = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    LastUpdate = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    UpdateCount = table.Column<int>(type: "INTEGER", nullable: false),
                    ContentString = table.Column<byte[]>(type: "byte[]", nullable: false)
                },
                constraints: table =>
                {
                    // A separate Guid key is used, so nothing here stops two certificates for the
                    // same student and the same set.
                    table.PrimaryKey("PK_ZeugnisContainer", x => x.Id);
                    // Deleting a student removes all of that student's certificates across every
                    // set.
                    table.ForeignKey(
                        name: "FK_ZeugnisContainer_SchuelerContainer_SchuelerId",
                        column: x => x.SchuelerId,
                        principalTable: "SchuelerContainer",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a certificate set removes its certificates for every student. When
                    // a whole school year is deleted, a certificate is reached along both cascade
                    // paths, and the row is removed either way.
                    table.ForeignKey(
                        name: "FK_ZeugnisContainer_ZeugnissatzContainer_ZeugnissatzId",
                        column: x => x.ZeugnissatzId,
                        principalTable: "ZeugnissatzContainer",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Supports finding which users have a given school year active. It is an index only;
            // the constraint itself is added at the end of Up.
            migrationBuilder.CreateIndex(
                name: "IX_Benutzer_ActiveJahrgangId",
                table: "Benutzer",
                column: "ActiveJahrgangId");

            // Unique across owner, customer number and grade level. Because it leads with
            // BesitzerId, it also serves lookups by owner, and no separate BesitzerId index is
            // created for this table.
            migrationBuilder.CreateIndex(
                name: "IX_BenutzerKPRaster_BesitzerId_Kundennummer_Klassenstufe",
                table: "BenutzerKPRaster",
                columns: new[] { "BesitzerId", "Kundennummer", "Klassenstufe" },
                unique: true);

            // Unique across owner, customer number and field. In SQLite, NULL values count as
            // distinct in a unique index. Two rows with the same owner and Feld but a null
            // Kundennummer are therefore both accepted.
            migrationBuilder.CreateIndex(
                name: "IX_BenutzerTextbaustein_BesitzerId_Kundennummer_Feld",
                table: "BenutzerTextbaustein",
                columns: new[] { "BesitzerId", "Kundennummer", "Feld" },
                unique: true);

            // Speeds up loading all school years of one user and the cascade from Benutzer.
            migrationBuilder.CreateIndex(
                name: "IX_JahrgangContainer_BesitzerId",
                table: "JahrgangContainer",
                column: "BesitzerId");

            // Allows filtering school years by archive state without a full scan. The column holds
            // only 0 or 1.
            migrationBuilder.CreateIndex(
                name: "IX_JahrgangContainer_IsArchived",
                table: "JahrgangContainer",
                column: "IsArchived");

            // Serves student lookups by school year and the cascade from JahrgangContainer.
            migrationBuilder.CreateIndex(
                name: "IX_SchuelerContainer_JahrgangId",
                table: "SchuelerContainer",
                column: "JahrgangId");

            // Serves listing one user's transfer files and the cascade on user deletion.
            migrationBuilder.CreateIndex(
                name: "IX_TransferFile_BesitzerId",
                table: "TransferFile",
                column: "BesitzerId");

            // Serves loading all certificates of one student and the cascade from
            // SchuelerContainer.
            migrationBuilder.CreateIndex(
                name: "IX_ZeugnisContainer_SchuelerId",
                table: "ZeugnisContainer",
                column: "SchuelerId");

            // Serves loading all certificates of one set and the cascade from
            // ZeugnissatzContainer.
            migrationBuilder.CreateIndex(
                name: "IX_ZeugnisContainer_ZeugnissatzId",
                table: "ZeugnisContainer",
                column: "ZeugnissatzId");

            // Serves finding the header rows of one license by customer number.
            migrationBuilder.CreateIndex(
                name: "IX_Zeugniskopflizenz_SchullizenzKundennummer",
                table: "Zeugniskopflizenz",
                column: "SchullizenzKundennummer");

            // Serves listing certificate sets of a school year and the cascade from
            // JahrgangContainer.
            migrationBuilder.CreateIndex(
                name: "IX_ZeugnissatzContainer_JahrgangId",
                table: "ZeugnissatzContainer",
                column: "JahrgangId");

            // Closes the cycle between Benutzer and JahrgangContainer; it can only be added once
            // both tables exist. No delete action is given, and the column is nullable, so a user
            // need not have an active school year.
            migrationBuilder.AddForeignKey(
                name: "FK_Benutzer_JahrgangContainer_ActiveJahrgangId",
                table: "Benutzer",
                column: "ActiveJahrgangId",
                principalTable: "JahrgangContainer",
                principalColumn: "Id");
        }

        /// <summary>
        /// Reverses the initial schema, so every table it created is dropped and the database is
        /// left empty of this application's tables.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The link from Benutzer to JahrgangContainer must go first; Benutzer is dropped last,
            // and this constraint would otherwise tie it to JahrgangContainer while that table is
            // removed.
            migrationBuilder.DropForeignKey(
                name: "FK_Benutzer_JahrgangContainer_ActiveJahrgangId",
                table: "Benutzer");

            // Dependent tables are dropped before the tables they reference.
            migrationBuilder.DropTable(name: "BenutzerKPRaster");
            // No other table references BenutzerTextbaustein, so its position here only needs to
            // come before Benutzer.
            migrationBuilder.DropTable(name: "BenutzerTextbaustein");
            // Its key column doubles as the link to Benutzer, so it must go before Benutzer is
            // dropped.
            migrationBuilder.DropTable(name: "RefreshToken");
            // Depends only on Benutzer, so it can go at any point before that table.
            migrationBuilder.DropTable(name: "TransferFile");
            // Goes before both SchuelerContainer and ZeugnissatzContainer, since each of its rows
            // references one of each.
            migrationBuilder.DropTable(name: "ZeugnisContainer");
            // Must go before Schullizenz, which its foreign key references.
            migrationBuilder.DropTable(name: "Zeugniskopflizenz");
            // Safe only after ZeugnisContainer is gone, and must precede JahrgangContainer.
            migrationBuilder.DropTable(name: "SchuelerContainer");
            // Also waits on ZeugnisContainer and must precede JahrgangContainer.
            migrationBuilder.DropTable(name: "ZeugnissatzContainer");
            // Dropped only after Zeugniskopflizenz no longer references it.
            migrationBuilder.DropTable(name: "Schullizenz");
            // All three of its child tables are already gone. It still references Benutzer, so it
            // must be dropped before that table.
            migrationBuilder.DropTable(name: "JahrgangContainer");
            // Last, because every other table in this schema either pointed at it or was pointed
            // at from it. The reverse link was removed at the start of Down.
            migrationBuilder.DropTable(name: "Benutzer");
        }
    }
}
