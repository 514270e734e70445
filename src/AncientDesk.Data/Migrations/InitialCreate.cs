/*
 * Undoes the initial schema by dropping each of its nine tables in a fixed order, so rolling back
 * leaves none of them in the database.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace AncientDesk.Data.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "CoinReferences");

            migrationBuilder.DropTable(
                name: "ExternalIdentifiers");

            migrationBuilder.DropTable(
                name: "ImageAssets");

            migrationBuilder.DropTable(
                name: "ProvenanceEvents");

            migrationBuilder.DropTable(
                name: "SourceRecords");

            migrationBuilder.DropTable(
                name: "ValuationEntries");

            // These last three tables are dropped after the other six, so any earlier table that
            // references one of them is already gone and cannot block the drop.
            migrationBuilder.DropTable(
                name: "CollectionCoins");

            migrationBuilder.DropTable(
                name: "CoinTypes");

            migrationBuilder.DropTable(
                name: "Trays");
        }
    }
}
