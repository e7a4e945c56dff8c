/*
 * Changes the IncidentId index on ComplianceDocuments from unique to non-unique so an incident can
 * hold several documents, and Down restores the unique rule.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    public partial class IncidentMultipleSupportiveDocuments : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The old index is dropped first because its replacement reuses the same name.
            migrationBuilder.DropIndex(
                name: "IX_ComplianceDocuments_IncidentId",
                table: "ComplianceDocuments");

            migrationBuilder.CreateIndex(
                name: "IX_ComplianceDocuments_IncidentId",
                table: "ComplianceDocuments",
                column: "IncidentId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_ComplianceDocuments_IncidentId",
                table: "ComplianceDocuments");

            // Filtered so uniqueness covers only non-null IncidentId values; creating it fails if
            // rows already share an IncidentId.
            migrationBuilder.CreateIndex(
                name: "IX_ComplianceDocuments_IncidentId",
                table: "ComplianceDocuments",
                column: "IncidentId",
                unique: true,
                filter: "[IncidentId] IS NOT NULL");
        }
    }
}
