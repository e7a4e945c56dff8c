/*
 * Reverses a database schema change by dropping five compliance assessment tables and removing the
 * IsCertExpirationEnabled column from three training tables; Entity Framework Core runs Down when
 * the database is migrated back past this migration.
 */
using elralin.Infrastructure.Data.Context;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    public partial class AddedComplainceAssessmentRemediation : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Answers go first and templates last, so that a table is dropped before any table it
            // might reference.
            migrationBuilder.DropTable(
                name: "ComplianceAssessmentAnswers");

            migrationBuilder.DropTable(
                name: "ComplianceRemediations");

            migrationBuilder.DropTable(
                name: "ComplianceAssessmentQuestions");

            migrationBuilder.DropTable(
                name: "ComplianceAssessmentInstances");

            migrationBuilder.DropTable(
                name: "ComplianceAssessmentTemplates");

            // Dropping these columns discards whatever expiration flags the rows held.
            migrationBuilder.DropColumn(
                name: "IsCertExpirationEnabled",
                table: "TrainingCertificates");

            migrationBuilder.DropColumn(
                name: "IsCertExpirationEnabled",
                table: "AssignedTrainings");

            migrationBuilder.DropColumn(
                name: "IsCertExpirationEnabled",
                table: "AssignedTrainingCertificates");
        }
    }
}
