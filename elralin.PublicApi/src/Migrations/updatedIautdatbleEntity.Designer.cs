#pragma warning disable 1591

namespace elralin.PublicApi.Migrations
{
    public partial class updatedIautdatbleEntity : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        protected override void Down(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "UserTrainings", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "UserTrainingHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "Users", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "UserAssessmentHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "Trainings", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "TrainingReminders", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "TrainingReminderHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "TrainingModules", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "TrainingModuleHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "TrainingHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "TeamTrainings", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "TeamTrainingHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "Teams", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "Signatures", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "Settings", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "ServiceProviderTemplates", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "ServiceProviders", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "ServiceProviderDocuments", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "ServiceProviderCategories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "Roles", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "RetakeTrainingAssessmentHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "RetakeTrainingAssesments", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "ReminderSettings", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "Questions", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "Questionnaires", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "QuestionAnswers", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "PolicyUsers", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "PolicyTypes", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "PolicyTeams", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "PolicyDepartments", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "PolicyCategories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "Policies", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "Permissions", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "OtpCodes", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "Organizations", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "Newsletters", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "MediaAttachments", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "LocationTraining", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "Locations", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "LearningSequences", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "LearningPaths", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "InventoryTypes", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "InventoryLocations", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "Inventories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "Incidents", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "IncidentCategories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "EmbedLinks", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "EmbedLinkHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "DepartmentTrainings", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "DepartmentTrainingHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "Departments", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "ContentAttachments", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "ContentAttachmentHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "ComplianceSignatures", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "ComplianceRoles", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "ComplianceOfficers", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "ComplianceDocuments", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "Certificates", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "CertificateHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "CertificateCoordinates", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AttestationTrackings", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AssignedTrainings", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AssignedTrainingModules", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AssignedTrainingModuleHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AssignedTrainingHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AssignedQuestions", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AssignedQuestionnaires", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AssignedQuestionnaireHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AssignedQuestionHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AssignedAssessments", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AssignedAssessmentHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AssignedAssessmentAttempts", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AssignedAssessmentAttemptHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AssessmentSettings", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AssessmentSettingHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "Assessments", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AssessmentResults", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AssessmentQuestions", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AssessmentQuestionHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AssessmentQuestionAnswerHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AssessmentHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "Agreements", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);

            migrationBuilder.AlterColumn<global::System.DateTime>(name: "UpdatedAt", table: "AgreementAssignedHistories", type: "datetime2", nullable: false, defaultValue: new global::System.DateTime(1, 1, 1, 0, 0, 0, 0, global::System.DateTimeKind.Unspecified), oldClrType: typeof(global::System.DateTime), oldType: "datetime2", oldNullable: true);
        }
    }
}
