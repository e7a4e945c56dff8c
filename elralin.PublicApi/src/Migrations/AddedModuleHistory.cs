/*
 * Moves the migrated database between two schema states: Up drops the TrainingId link from
 * AssignedTrainingHistories and links its AssignedById column to Users instead, adds a Version
 * column and two AttestationStatus columns, and widens RevisionSummary. Down undoes these steps in
 * roughly reverse order, so that each constraint is removed before the index and column it depends
 * on.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;
#nullable disable

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20251031135522_AddedModuleHistory")]
    public partial class AddedModuleHistory : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The foreign key and then its index must go first, because the TrainingId column
            // cannot be dropped while they still refer to it.
            migrationBuilder.DropForeignKey(
                name: "FK_AssignedTrainingHistories_TrainingHistories_TrainingId",
                table: "AssignedTrainingHistories");

            migrationBuilder.DropIndex(
                name: "IX_AssignedTrainingHistories_TrainingId",
                table: "AssignedTrainingHistories");

            // Any TrainingId values are discarded here, and Down re-adds the column without them.
            migrationBuilder.DropColumn(
                name: "TrainingId",
                table: "AssignedTrainingHistories");

            // Existing TrainingHistories rows get an empty string, because a non-nullable column
            // added to a populated table needs a default.
            migrationBuilder.AddColumn<string>(
                name: "Version",
                table: "TrainingHistories",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "");

            // Widening from 500 characters to max keeps every existing value intact.
            migrationBuilder.AlterColumn<string>(
                name: "RevisionSummary",
                table: "TrainingAuditLogs",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(500)",
                oldNullable: true);

            // Existing assignment rows start with AttestationStatus 0, and the history table below
            // gets the same default so that both tables stay aligned.
            migrationBuilder.AddColumn<int>(
                name: "AttestationStatus",
                table: "AssignedTrainings",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "AttestationStatus",
                table: "AssignedTrainingHistories",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // The index is created before the foreign key on the same column, mirroring the order
            // in which Down removes them.
            migrationBuilder.CreateIndex(
                name: "IX_AssignedTrainingHistories_AssignedById",
                table: "AssignedTrainingHistories",
                column: "AssignedById");

            // With Restrict, the database refuses to delete a user who is still referenced by
            // AssignedById.
            migrationBuilder.AddForeignKey(
                name: "FK_AssignedTrainingHistories_Users_AssignedById",
                table: "AssignedTrainingHistories",
                column: "AssignedById",
                principalTable: "Users",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_AssignedTrainingHistories_Users_AssignedById",
                table: "AssignedTrainingHistories");

            migrationBuilder.DropIndex(
                name: "IX_AssignedTrainingHistories_AssignedById",
                table: "AssignedTrainingHistories");

            migrationBuilder.DropColumn(
                name: "Version",
                table: "TrainingHistories");

            migrationBuilder.DropColumn(
                name: "AttestationStatus",
                table: "AssignedTrainings");

            migrationBuilder.DropColumn(
                name: "AttestationStatus",
                table: "AssignedTrainingHistories");

            // Narrowing back to nvarchar(500) fails if any stored summary is longer than 500
            // characters.
            migrationBuilder.AlterColumn<string>(
                name: "RevisionSummary",
                table: "TrainingAuditLogs",
                type: "nvarchar(500)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)",
                oldNullable: true);

            // The column comes back as nullable so it can be added to existing rows, which all get
            // null.
            migrationBuilder.AddColumn<Guid>(
                name: "TrainingId",
                table: "AssignedTrainingHistories",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_AssignedTrainingHistories_TrainingId",
                table: "AssignedTrainingHistories",
                column: "TrainingId");

            // No onDelete action is given here, unlike the Restrict set on the Users key in Up.
            migrationBuilder.AddForeignKey(
                name: "FK_AssignedTrainingHistories_TrainingHistories_TrainingId",
                table: "AssignedTrainingHistories",
                column: "TrainingId",
                principalTable: "TrainingHistories",
                principalColumn: "Id");
        }
    }
}
