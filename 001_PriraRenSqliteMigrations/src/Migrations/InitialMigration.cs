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
            migrationBuilder.DropTable(name: "BenutzerTextbaustein");
            migrationBuilder.DropTable(name: "RefreshToken");
            migrationBuilder.DropTable(name: "TransferFile");
            migrationBuilder.DropTable(name: "ZeugnisContainer");
            migrationBuilder.DropTable(name: "Zeugniskopflizenz");
            migrationBuilder.DropTable(name: "SchuelerContainer");
            migrationBuilder.DropTable(name: "ZeugnissatzContainer");
            migrationBuilder.DropTable(name: "Schullizenz");
            migrationBuilder.DropTable(name: "JahrgangContainer");
            migrationBuilder.DropTable(name: "Benutzer");
        }
    }
}
