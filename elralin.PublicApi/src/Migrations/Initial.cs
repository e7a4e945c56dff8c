/*
 * Reverts the initial schema by deleting its tables, and every row in them, from the database.
 * Foreign keys that point at Users, plus the one from Trainings to Assessments, are removed first.
 * That lets Users and Assessments be dropped while tables that referred to them still exist. The
 * tables are then dropped one at a time. A relational database refuses to drop a table that a
 * remaining foreign key still points at, so the order of these calls must be kept.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // These nine constraint drops must come before any DropTable call. Each belongs to a
            // table that is dropped after Users or Assessments below; with the constraint still in
            // place, the drop of Users or Assessments would be rejected.
            migrationBuilder.DropForeignKey(
                name: "FK_Assessments_Users_CreatedById",
                table: "Assessments");

            migrationBuilder.DropForeignKey(
                name: "FK_Assessments_Users_UserId",
                table: "Assessments");

            migrationBuilder.DropForeignKey(
                name: "FK_AssignedTrainings_Users_UserId",
                table: "AssignedTrainings");

            migrationBuilder.DropForeignKey(
                name: "FK_Certificates_Users_UserId",
                table: "Certificates");

            migrationBuilder.DropForeignKey(
                name: "FK_Signatures_Users_UserId",
                table: "Signatures");

            migrationBuilder.DropForeignKey(
                name: "FK_Teams_Users_UserId",
                table: "Teams");

            migrationBuilder.DropForeignKey(
                name: "FK_Trainings_Users_CreatedById",
                table: "Trainings");

            migrationBuilder.DropForeignKey(
                name: "FK_Trainings_Users_UserId",
                table: "Trainings");

            // Trainings is dropped after Assessments, so its AssessmentId key to Assessments has
            // to be removed here rather than along with the Trainings table.
            migrationBuilder.DropForeignKey(
                name: "FK_Trainings_Assessments_AssessmentId",
                table: "Trainings");

            // A table can be dropped only once no remaining table refers to it. A table added to
            // this list has to be placed above every table it references.
            migrationBuilder.DropTable(
                name: "Agreements");

            migrationBuilder.DropTable(
                name: "AssessmentResults");

            migrationBuilder.DropTable(
                name: "AssessmentSettings");

            migrationBuilder.DropTable(
                name: "AssignedQuestions");

            migrationBuilder.DropTable(
                name: "AttestationTrackings");

            migrationBuilder.DropTable(
                name: "CertificateCoordinates");

            migrationBuilder.DropTable(
                name: "ComplianceDocuments");

            migrationBuilder.DropTable(
                name: "ComplianceOfficers");

            migrationBuilder.DropTable(
                name: "ComplianceSignatures");

            migrationBuilder.DropTable(
                name: "ContentAttachments");

            migrationBuilder.DropTable(
                name: "DepartmentAssessments");

            migrationBuilder.DropTable(
                name: "DepartmentLearnings");

            migrationBuilder.DropTable(
                name: "DepartmentLocations");

            migrationBuilder.DropTable(
                name: "DepartmentTeams");

            migrationBuilder.DropTable(
                name: "DepartmentTrainings");

            migrationBuilder.DropTable(
                name: "EmbedLinks");

            migrationBuilder.DropTable(
                name: "IncidentCategories");

            migrationBuilder.DropTable(
                name: "InventoryLocations");

            migrationBuilder.DropTable(
                name: "InventoryTypes");

            migrationBuilder.DropTable(
                name: "LearningSequences");

            migrationBuilder.DropTable(
                name: "MediaAttachments");

            migrationBuilder.DropTable(
                name: "Newsletters");

            migrationBuilder.DropTable(
                name: "OtpCodes");

            migrationBuilder.DropTable(
                name: "PolicyUsers");

            migrationBuilder.DropTable(
                name: "QuestionAnswers");

            migrationBuilder.DropTable(
                name: "Questions");

            migrationBuilder.DropTable(
                name: "ReminderSettings");

            migrationBuilder.DropTable(
                name: "RetakeTrainingAssesments");

            migrationBuilder.DropTable(
                name: "RolePermissions");

            migrationBuilder.DropTable(
                name: "ServiceProviderDocuments");

            migrationBuilder.DropTable(
                name: "ServiceProviderTemplates");

            migrationBuilder.DropTable(
                name: "Settings");

            migrationBuilder.DropTable(
                name: "TeamAssessments");

            migrationBuilder.DropTable(
                name: "TeamLearnings");

            migrationBuilder.DropTable(
                name: "TeamTrainings");

            migrationBuilder.DropTable(
                name: "TeamUsers");

            migrationBuilder.DropTable(
                name: "Tokens");

            migrationBuilder.DropTable(
                name: "UserAssessments");

            migrationBuilder.DropTable(
                name: "UserLearnings");

            migrationBuilder.DropTable(
                name: "UserRoles");

            migrationBuilder.DropTable(
                name: "UserTrainings");

            migrationBuilder.DropTable(
                name: "VisitTimes");

            // Moving a table in this stretch, such as AssignedAssessmentAttempts or
            // AssignedQuestionnaires, above a table that still points at it would make the
            // database reject the drop and the rollback fail.
            migrationBuilder.DropTable(
                name: "AssignedAssessmentAttempts");

            migrationBuilder.DropTable(
                name: "AssignedQuestionnaires");

            migrationBuilder.DropTable(
                name: "Incidents");

            migrationBuilder.DropTable(
                name: "ComplianceRoles");

            migrationBuilder.DropTable(
                name: "Inventories");

            migrationBuilder.DropTable(
                name: "PolicyDepartments");

            migrationBuilder.DropTable(
                name: "PolicyTeams");

            migrationBuilder.DropTable(
                name: "AssessmentQuestions");

            migrationBuilder.DropTable(
                name: "Questionnaires");

            migrationBuilder.DropTable(
                name: "TrainingReminders");

            migrationBuilder.DropTable(
                name: "Permissions");

            migrationBuilder.DropTable(
                name: "ServiceProviderCategories");

            migrationBuilder.DropTable(
                name: "LearningPaths");

            migrationBuilder.DropTable(
                name: "Roles");

            migrationBuilder.DropTable(
                name: "Visits");

            migrationBuilder.DropTable(
                name: "AssignedAssessments");

            migrationBuilder.DropTable(
                name: "ServiceProviders");

            migrationBuilder.DropTable(
                name: "Departments");

            migrationBuilder.DropTable(
                name: "Policies");

            migrationBuilder.DropTable(
                name: "AssignedTrainingModules");

            migrationBuilder.DropTable(
                name: "Locations");

            migrationBuilder.DropTable(
                name: "PolicyCategories");

            migrationBuilder.DropTable(
                name: "PolicyTypes");

            migrationBuilder.DropTable(
                name: "Organizations");

            // Users can be dropped here even though Teams, Assessments, AssignedTrainings,
            // Trainings, Certificates and Signatures still exist, because their foreign keys to
            // Users were removed at the top of the method.
            migrationBuilder.DropTable(
                name: "Users");

            migrationBuilder.DropTable(
                name: "Teams");

            // Assessments goes before Trainings only because the constraint from Trainings to
            // Assessments was already dropped; with it still present, this call would fail.
            migrationBuilder.DropTable(
                name: "Assessments");

            migrationBuilder.DropTable(
                name: "TrainingModules");

            migrationBuilder.DropTable(
                name: "AssignedTrainings");

            // By this point Assessments and Users are gone, and the constraints Trainings held to
            // both were removed at the start.
            migrationBuilder.DropTable(
                name: "Trainings");

            migrationBuilder.DropTable(
                name: "Certificates");

            // Signatures is dropped last. Its key to Users was removed at the start, and every
            // other table in this list is already gone, so nothing here still refers to it.
            migrationBuilder.DropTable(
                name: "Signatures");
        }
    }
}
