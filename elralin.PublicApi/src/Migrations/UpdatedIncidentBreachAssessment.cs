/*
 * Changes the index on BreachAssessments.IncidentId from unique to non-unique, so one incident can
 * have several breach assessments; Down restores the unique index.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20260206103223_UpdatedIncidentBreachAssessment")]
    public partial class UpdatedIncidentBreachAssessment : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Drop first, because the recreated index keeps the same name and creation would fail
            // while the old one exists.
            migrationBuilder.DropIndex(
                name: "IX_BreachAssessments_IncidentId",
                table: "BreachAssessments");

            migrationBuilder.CreateIndex(
                name: "IX_BreachAssessments_IncidentId",
                table: "BreachAssessments",
                column: "IncidentId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_BreachAssessments_IncidentId",
                table: "BreachAssessments");

            // Rolling back needs at most one assessment per IncidentId, since the database rejects
            // a unique index over duplicate values.
            migrationBuilder.CreateIndex(
                name: "IX_BreachAssessments_IncidentId",
                table: "BreachAssessments",
                column: "IncidentId",
                unique: true);
        }
    }
}
