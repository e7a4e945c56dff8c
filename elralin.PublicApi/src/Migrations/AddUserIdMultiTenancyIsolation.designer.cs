#pragma warning disable IDE1006
#pragma warning disable CA1062 // Validate arguments of public methods
#pragma warning disable CA1861 // Prefer static readonly fields over constant array arguments

using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    public partial class AddUserIdMultiTenancyIsolation : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_AssignedQuestionnaires_Users_UserId",
                table: "AssignedQuestionnaires");

            migrationBuilder.DropForeignKey(
                name: "FK_BreachAssessments_Users_UserId",
                table: "BreachAssessments");

            migrationBuilder.DropForeignKey(
                name: "FK_ComplianceAssessmentTemplates_Users_UserId",
                table: "ComplianceAssessmentTemplates");

            migrationBuilder.DropForeignKey(
                name: "FK_ComplianceDocuments_Users_UserId",
                table: "ComplianceDocuments");

            migrationBuilder.DropForeignKey(
                name: "FK_ComplianceSignatures_Users_UserId",
                table: "ComplianceSignatures");

            migrationBuilder.DropForeignKey(
                name: "FK_IncidentConfigurations_Users_UserId",
                table: "IncidentConfigurations");

            migrationBuilder.DropForeignKey(
                name: "FK_IncidentDeadlines_Users_UserId",
                table: "IncidentDeadlines");

            migrationBuilder.DropForeignKey(
                name: "FK_Inventories_Users_UserId",
                table: "Inventories");

            migrationBuilder.DropForeignKey(
                name: "FK_InventoryTypes_Users_UserId",
                table: "InventoryTypes");

            migrationBuilder.DropForeignKey(
                name: "FK_InvestigationNotes_Users_UserId",
                table: "InvestigationNotes");

            migrationBuilder.DropForeignKey(
                name: "FK_MediaAttachments_Users_UserId",
                table: "MediaAttachments");

            migrationBuilder.DropForeignKey(
                name: "FK_Newsletters_Users_UserId",
                table: "Newsletters");

            migrationBuilder.DropForeignKey(
                name: "FK_Policies_Users_UserId",
                table: "Policies");

            migrationBuilder.DropForeignKey(
                name: "FK_PolicyCategories_Users_UserId",
                table: "PolicyCategories");

            migrationBuilder.DropForeignKey(
                name: "FK_PolicyTypes_Users_UserId",
                table: "PolicyTypes");

            migrationBuilder.DropForeignKey(
                name: "FK_Questionnaires_Users_UserId",
                table: "Questionnaires");

            migrationBuilder.DropForeignKey(
                name: "FK_Reminders_Users_UserId",
                table: "Reminders");

            migrationBuilder.DropForeignKey(
                name: "FK_ReminderSettings_Users_UserId",
                table: "ReminderSettings");

            migrationBuilder.DropForeignKey(
                name: "FK_ServiceProviderDocuments_Users_UserId",
                table: "ServiceProviderDocuments");

            migrationBuilder.DropForeignKey(
                name: "FK_ServiceProviderHipaaDocumentations_Users_UserId",
                table: "ServiceProviderHipaaDocumentations");

            migrationBuilder.DropForeignKey(
                name: "FK_Visits_Users_UserId",
                table: "Visits");

            migrationBuilder.DropForeignKey(
                name: "FK_VisitTimes_Users_UserId",
                table: "VisitTimes");

            migrationBuilder.DropIndex(
                name: "IX_VisitTimes_UserId",
                table: "VisitTimes");

            migrationBuilder.DropIndex(
                name: "IX_Visits_UserId",
                table: "Visits");

            migrationBuilder.DropIndex(
                name: "IX_ServiceProviderHipaaDocumentations_UserId",
                table: "ServiceProviderHipaaDocumentations");

            migrationBuilder.DropIndex(
                name: "IX_ServiceProviderDocuments_UserId",
                table: "ServiceProviderDocuments");

            migrationBuilder.DropIndex(
                name: "IX_ReminderSettings_UserId",
                table: "ReminderSettings");

            migrationBuilder.DropIndex(
                name: "IX_Reminders_UserId",
                table: "Reminders");

            migrationBuilder.DropIndex(
                name: "IX_Questionnaires_UserId",
                table: "Questionnaires");

            migrationBuilder.DropIndex(
                name: "IX_PolicyTypes_UserId",
                table: "PolicyTypes");

            migrationBuilder.DropIndex(
                name: "IX_PolicyCategories_UserId",
                table: "PolicyCategories");

            migrationBuilder.DropIndex(
                name: "IX_Policies_UserId",
                table: "Policies");

            migrationBuilder.DropIndex(
                name: "IX_Newsletters_UserId",
                table: "Newsletters");

            migrationBuilder.DropIndex(
                name: "IX_MediaAttachments_UserId",
                table: "MediaAttachments");

            migrationBuilder.DropIndex(
                name: "IX_InvestigationNotes_UserId",
                table: "InvestigationNotes");

            migrationBuilder.DropIndex(
                name: "IX_InventoryTypes_UserId",
                table: "InventoryTypes");

            migrationBuilder.DropIndex(
                name: "IX_Inventories_UserId",
                table: "Inventories");

            migrationBuilder.DropIndex(
                name: "IX_IncidentDeadlines_UserId",
                table: "IncidentDeadlines");

            migrationBuilder.DropIndex(
                name: "IX_IncidentConfigurations_UserId",
                table: "IncidentConfigurations");

            migrationBuilder.DropIndex(
                name: "IX_ComplianceSignatures_UserId",
                table: "ComplianceSignatures");

            migrationBuilder.DropIndex(
                name: "IX_ComplianceAssessmentTemplates_UserId",
                table: "ComplianceAssessmentTemplates");

            migrationBuilder.DropIndex(
                name: "IX_BreachAssessments_UserId",
                table: "BreachAssessments");

            migrationBuilder.DropIndex(
                name: "IX_AssignedQuestionnaires_UserId",
                table: "AssignedQuestionnaires");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "VisitTimes");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "Visits");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "ServiceProviderHipaaDocumentations");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "ServiceProviderDocuments");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "ReminderSettings");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "Reminders");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "Questionnaires");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "PolicyTypes");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "PolicyCategories");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "Policies");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "Newsletters");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "MediaAttachments");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "InvestigationNotes");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "InventoryTypes");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "Inventories");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "IncidentDeadlines");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "IncidentConfigurations");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "ComplianceSignatures");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "ComplianceAssessmentTemplates");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "BreachAssessments");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "AssignedQuestionnaires");

            migrationBuilder.AlterColumn<Guid>(
                name: "UserId",
                table: "ComplianceDocuments",
                type: "uniqueidentifier",
                nullable: true,
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier");

            migrationBuilder.AddForeignKey(
                name: "FK_ComplianceDocuments_Users_UserId",
                table: "ComplianceDocuments",
                column: "UserId",
                principalTable: "Users",
                principalColumn: "Id");
        }
    }
}
