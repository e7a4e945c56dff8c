/*
 * Reverts a schema change in an Entity Framework Core migration by tearing down the
 * assessment-history links and restoring the earlier shape of the training and assessment tables.
 * Down works in dependency order: it removes foreign keys first, then the four history tables,
 * then indexes, then columns, then it restores column types and nullability and finally rebuilds
 * the audit-log index and the two audit-log foreign keys. The order matters because SQL Server
 * refuses to drop or alter columns that constraints or indexes still reference.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace elralin.PublicApi.Migrations;

/// <inheritdoc />
public partial class AddedAssessmentHistory : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Each foreign key goes first, since the tables and columns dropped below cannot be
        // removed while a constraint still points at them.
        migrationBuilder.DropForeignKey(
            name: "FK_AssessmentHistories_Users_UserId",
            table: "AssessmentHistories");

        migrationBuilder.DropForeignKey(
            name: "FK_AssignedAssessmentHistories_Users_UserId",
            table: "AssignedAssessmentHistories");

        migrationBuilder.DropForeignKey(
            name: "FK_TrainingAuditLogs_AssessmentHistories_AssessmentHistoryId",
            table: "TrainingAuditLogs");

        migrationBuilder.DropForeignKey(
            name: "FK_TrainingAuditLogs_Assessments_AssessmentId",
            table: "TrainingAuditLogs");

        migrationBuilder.DropForeignKey(
            name: "FK_TrainingAuditLogs_TrainingHistories_TrainingHistoryId",
            table: "TrainingAuditLogs");

        migrationBuilder.DropForeignKey(
            name: "FK_TrainingAuditLogs_Trainings_TrainingId",
            table: "TrainingAuditLogs");

        migrationBuilder.DropForeignKey(
            name: "FK_TrainingHistories_AssessmentHistories_AssessmentHistoryId",
            table: "TrainingHistories");

        // Four history tables go here, after the constraints from other tables that point at
        // AssessmentHistories are gone.
        migrationBuilder.DropTable(
            name: "AssessmentResultHistory");

        migrationBuilder.DropTable(
            name: "DepartmentAssessmentHistories");

        migrationBuilder.DropTable(
            name: "LearningPathHistories");

        migrationBuilder.DropTable(
            name: "TeamAssessmentHistories");

        // Indexes on the columns dropped below are removed first, because SQL Server will not drop
        // an indexed column.
        migrationBuilder.DropIndex(
            name: "IX_TrainingHistories_AssessmentHistoryId",
            table: "TrainingHistories");

        // IX_TrainingAuditLogs_TrainingHistoryId is dropped alongside these even though its column
        // stays, so the column can be altered below and the index rebuilt afterwards.
        migrationBuilder.DropIndex(
            name: "IX_TrainingAuditLogs_AssessmentHistoryId",
            table: "TrainingAuditLogs");

        migrationBuilder.DropIndex(
            name: "IX_TrainingAuditLogs_AssessmentId",
            table: "TrainingAuditLogs");

        migrationBuilder.DropIndex(
            name: "IX_TrainingAuditLogs_TrainingHistoryId",
            table: "TrainingAuditLogs");

        migrationBuilder.DropIndex(
            name: "IX_AssignedAssessmentHistories_UserId",
            table: "AssignedAssessmentHistories");

        migrationBuilder.DropIndex(
            name: "IX_AssessmentHistories_UserId",
            table: "AssessmentHistories");

        // These columns exist only for the assessment-history links, and dropping them discards
        // any data they hold.
        migrationBuilder.DropColumn(
            name: "AssessmentHistoryId",
            table: "TrainingHistories");

        migrationBuilder.DropColumn(
            name: "AssessmentHistoryId",
            table: "TrainingAuditLogs");

        migrationBuilder.DropColumn(
            name: "AssessmentId",
            table: "TrainingAuditLogs");

        migrationBuilder.DropColumn(
            name: "UserId",
            table: "AssignedAssessmentHistories");

        migrationBuilder.DropColumn(
            name: "AssessmentCreationType",
            table: "AssessmentHistories");

        migrationBuilder.DropColumn(
            name: "AssessmentType",
            table: "AssessmentHistories");

        migrationBuilder.DropColumn(
            name: "AssigneeType",
            table: "AssessmentHistories");

        migrationBuilder.DropColumn(
            name: "Description",
            table: "AssessmentHistories");

        migrationBuilder.DropColumn(
            name: "TrainingAuditLogId",
            table: "AssessmentHistories");

        migrationBuilder.DropColumn(
            name: "UserId",
            table: "AssessmentHistories");

        migrationBuilder.DropColumn(
            name: "Version",
            table: "AssessmentHistories");

        migrationBuilder.DropColumn(
            name: "VisibilityStatus",
            table: "AssessmentHistories");

        // TrainingAuditLogId becomes non-nullable again, and the supplied default covers rows that
        // cannot stay null.
        migrationBuilder.AlterColumn<Guid>(
            name: "TrainingAuditLogId",
            table: "TrainingHistories",
            type: "uniqueidentifier",
            nullable: false,
            defaultValue: new Guid("00000000-0000-0000-0000-000000000000"),
            oldClrType: typeof(Guid),
            oldType: "uniqueidentifier",
            oldNullable: true);

        // TrainingId and TrainingHistoryId return to required columns, with the same default for
        // rows that lack a value.
        migrationBuilder.AlterColumn<Guid>(
            name: "TrainingId",
            table: "TrainingAuditLogs",
            type: "uniqueidentifier",
            nullable: false,
            defaultValue: new Guid("00000000-0000-0000-0000-000000000000"),
            oldClrType: typeof(Guid),
            oldType: "uniqueidentifier",
            oldNullable: true);

        migrationBuilder.AlterColumn<Guid>(
            name: "TrainingHistoryId",
            table: "TrainingAuditLogs",
            type: "uniqueidentifier",
            nullable: false,
            defaultValue: new Guid("00000000-0000-0000-0000-000000000000"),
            oldClrType: typeof(Guid),
            oldType: "uniqueidentifier",
            oldNullable: true);

        // VisibilityStatus goes from nvarchar(100) back to int, which succeeds only when every
        // stored value converts to a number.
        migrationBuilder.AlterColumn<int>(
            name: "VisibilityStatus",
            table: "Assessments",
            type: "int",
            nullable: false,
            oldClrType: typeof(string),
            oldType: "nvarchar(100)");

        // SourceAssessmentId becomes required again in the same way as the audit-log keys above.
        migrationBuilder.AlterColumn<Guid>(
            name: "SourceAssessmentId",
            table: "AssessmentHistories",
            type: "uniqueidentifier",
            nullable: false,
            defaultValue: new Guid("00000000-0000-0000-0000-000000000000"),
            oldClrType: typeof(Guid),
            oldType: "uniqueidentifier",
            oldNullable: true);

        // The unique index is rebuilt after the alter, so each training history has at most one
        // audit log.
        migrationBuilder.CreateIndex(
            name: "IX_TrainingAuditLogs_TrainingHistoryId",
            table: "TrainingAuditLogs",
            column: "TrainingHistoryId",
            unique: true);

        // Cascade means that deleting a training history also deletes its audit log.
        migrationBuilder.AddForeignKey(
            name: "FK_TrainingAuditLogs_TrainingHistories_TrainingHistoryId",
            table: "TrainingAuditLogs",
            column: "TrainingHistoryId",
            principalTable: "TrainingHistories",
            principalColumn: "Id",
            onDelete: ReferentialAction.Cascade);

        // Restrict blocks deleting a training while any audit log still references it.
        migrationBuilder.AddForeignKey(
            name: "FK_TrainingAuditLogs_Trainings_TrainingId",
            table: "TrainingAuditLogs",
            column: "TrainingId",
            principalTable: "Trainings",
            principalColumn: "Id",
            onDelete: ReferentialAction.Restrict);
    }
}
