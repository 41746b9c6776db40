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
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_Benutzer_JahrgangContainer_ActiveJahrgangId",
                table: "Benutzer");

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

            migrationBuilder.DropTable(
                name: "Zeugniskopflizenz");

            migrationBuilder.DropTable(
                name: "SchuelerContainer");

            migrationBuilder.DropTable(
                name: "ZeugnissatzContainer");

            migrationBuilder.DropTable(
                name: "Schullizenz");

            migrationBuilder.DropTable(
                name: "JahrgangContainer");

            migrationBuilder.DropTable(
                name: "Benutzer");
        }
    }
}
