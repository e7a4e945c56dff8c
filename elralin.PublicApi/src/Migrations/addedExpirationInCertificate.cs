/*
 * Reverses which side owns the one-to-one link between trainings and certificates. Up drops the
 * foreign key from TrainingCertificates.TrainingId to Trainings and makes that column nullable. It
 * then adds a nullable Trainings.TrainingCertificateId with a filtered unique index and a foreign
 * key back to TrainingCertificates. It also adds nullable issue and expiration dates to
 * AssignedTrainingCertificates and makes its AssignedTrainingId index unique. Down undoes each
 * change, dropping dependent keys and indexes before the columns they use.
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
    [Migration("20251127142242_addedExpirationInCertificate")]
    public partial class addedExpirationInCertificate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping this foreign key first frees TrainingId so its index and nullability can
            // change below, and the relationship is recreated in the opposite direction at the end
            // of Up.
            migrationBuilder.DropForeignKey(
                name: "FK_TrainingCertificates_Trainings_TrainingId",
                table: "TrainingCertificates");

            migrationBuilder.DropIndex(
                name: "IX_TrainingCertificates_TrainingId",
                table: "TrainingCertificates");

            // Uniqueness of an index cannot be altered in place, so it is dropped here and created
            // again as unique further down.
            migrationBuilder.DropIndex(
                name: "IX_AssignedTrainingCertificates_AssignedTrainingId",
                table: "AssignedTrainingCertificates");

            // Nullable, so existing Trainings rows need no value when the column is added.
            migrationBuilder.AddColumn<Guid>(
                name: "TrainingCertificateId",
                table: "Trainings",
                type: "uniqueidentifier",
                nullable: true);

            // Existing TrainingId values are kept, but a certificate row may now leave it empty.
            migrationBuilder.AlterColumn<Guid>(
                name: "TrainingId",
                table: "TrainingCertificates",
                type: "uniqueidentifier",
                nullable: true,
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier");

            // Nullable, so assigned certificates already in the table stay valid without dates.
            migrationBuilder.AddColumn<DateTime>(
                name: "ExpirationDate",
                table: "AssignedTrainingCertificates",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "IssueDate",
                table: "AssignedTrainingCertificates",
                type: "datetime2",
                nullable: true);

            // The filter applies uniqueness only to non-null values, so any number of trainings
            // can have no certificate while each certificate links to at most one training.
            migrationBuilder.CreateIndex(
                name: "IX_Trainings_TrainingCertificateId",
                table: "Trainings",
                column: "TrainingCertificateId",
                unique: true,
                filter: "[TrainingCertificateId] IS NOT NULL");

            // Creating this unique index fails if two rows already share an AssignedTrainingId.
            migrationBuilder.CreateIndex(
                name: "IX_AssignedTrainingCertificates_AssignedTrainingId",
                table: "AssignedTrainingCertificates",
                column: "AssignedTrainingId",
                unique: true);

            // No onDelete is given, so EF Core uses its default of NoAction for this key.
            migrationBuilder.AddForeignKey(
                name: "FK_Trainings_TrainingCertificates_TrainingCertificateId",
                table: "Trainings",
                column: "TrainingCertificateId",
                principalTable: "TrainingCertificates",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key goes first so the index and column it relies on can be removed.
            migrationBuilder.DropForeignKey(
                name: "FK_Trainings_TrainingCertificates_TrainingCertificateId",
                table: "Trainings");

            migrationBuilder.DropIndex(
                name: "IX_Trainings_TrainingCertificateId",
                table: "Trainings");

            migrationBuilder.DropIndex(
                name: "IX_AssignedTrainingCertificates_AssignedTrainingId",
                table: "AssignedTrainingCertificates");

            // Links stored in this column are discarded and are not copied back into
            // TrainingCertificates.TrainingId.
            migrationBuilder.DropColumn(
                name: "TrainingCertificateId",
                table: "Trainings");

            migrationBuilder.DropColumn(
                name: "ExpirationDate",
                table: "AssignedTrainingCertificates");

            migrationBuilder.DropColumn(
                name: "IssueDate",
                table: "AssignedTrainingCertificates");

            // The column becomes non-nullable again, with defaultValue supplying a value for the
            // change.
            migrationBuilder.AlterColumn<Guid>(
                name: "TrainingId",
                table: "TrainingCertificates",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"),
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier",
                oldNullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_TrainingCertificates_TrainingId",
                table: "TrainingCertificates",
                column: "TrainingId",
                unique: true);

            // Recreated without uniqueness, matching the index as it was before Up.
            migrationBuilder.CreateIndex(
                name: "IX_AssignedTrainingCertificates_AssignedTrainingId",
                table: "AssignedTrainingCertificates",
                column: "AssignedTrainingId");

            // Restrict prevents deleting a Training while a certificate still references it.
            migrationBuilder.AddForeignKey(
                name: "FK_TrainingCertificates_Trainings_TrainingId",
                table: "TrainingCertificates",
                column: "TrainingId",
                principalTable: "Trainings",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
