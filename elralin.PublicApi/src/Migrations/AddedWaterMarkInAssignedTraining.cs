/*
 * Reverts an EF Core schema change by dropping the AssetLocations and Assets tables and removing
 * the WaterMarkText column from the two assigned-training tables.
 */
#nullable disable
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    public partial class AddedWaterMarkInAssignedTraining : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // AssetLocations is dropped before Assets, and each drop discards all of that table's
            // rows.
            migrationBuilder.DropTable(
                name: "AssetLocations");

            migrationBuilder.DropTable(
                name: "Assets");

            // Dropping this column deletes every stored watermark text for assigned trainings.
            migrationBuilder.DropColumn(
                name: "WaterMarkText",
                table: "AssignedTrainings");

            migrationBuilder.DropColumn(
                name: "WaterMarkText",
                table: "AssignedTrainingCertificates");
        }
    }
}
