/*
 * Reverses an EF Core schema change during rollback. Down drops the AssignedTrainingCertificates
 * and TrainingCertificates tables, then removes four columns from the Certificates table while
 * keeping that table itself.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    public partial class AddedNewCertificate : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "AssignedTrainingCertificates");

            migrationBuilder.DropTable(
                name: "TrainingCertificates");

            // Dropping a column discards its stored data, so a rollback permanently loses any
            // values written to these four columns while the migration was applied.
            migrationBuilder.DropColumn(
                name: "IsNewCertificate",
                table: "Certificates");

            migrationBuilder.DropColumn(
                name: "PrimaryColor",
                table: "Certificates");

            migrationBuilder.DropColumn(
                name: "SecondaryColor",
                table: "Certificates");

            migrationBuilder.DropColumn(
                name: "hasWatermark",
                table: "Certificates");
        }
    }
}
