/*
 * Applies an Entity Framework Core schema change that adds five nullable columns to
 * ComplianceAssessmentInstances and links ServiceProviderId to ServiceProviders through an index
 * and a foreign key. Down undoes each step in reverse order, so the constraint goes before the
 * index and column it relies on.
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
    [Migration("20251216142856_ComplianceAssessmentInstances")]
    public partial class ComplianceAssessmentInstances : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every added column is nullable, so existing rows simply receive NULL and no default
            // value is needed.
            migrationBuilder.AddColumn<string>(
                name: "AccessToken",
                table: "ComplianceAssessmentInstances",
                type: "nvarchar(max)",
                nullable: true);

            // This column is capped at 100 characters, unlike the nvarchar(max) columns, so longer
            // values are rejected by the database on write.
            migrationBuilder.AddColumn<string>(
                name: "AssessmentType",
                table: "ComplianceAssessmentInstances",
                type: "nvarchar(100)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RecipientEmail",
                table: "ComplianceAssessmentInstances",
                type: "nvarchar(max)",
                nullable: true);

            // The column must exist before the index and foreign key below, since both refer to
            // it.
            migrationBuilder.AddColumn<Guid>(
                name: "ServiceProviderId",
                table: "ComplianceAssessmentInstances",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "VendorStatus",
                table: "ComplianceAssessmentInstances",
                type: "nvarchar(100)",
                nullable: true);

            // Indexes the foreign key column, which speeds lookups of instances by provider and
            // checks on provider deletes.
            migrationBuilder.CreateIndex(
                name: "IX_ComplianceAssessmentInstances_ServiceProviderId",
                table: "ComplianceAssessmentInstances",
                column: "ServiceProviderId");

            // With NoAction, deleting a ServiceProviders row that is still referenced fails
            // instead of cascading or setting the reference to NULL.
            migrationBuilder.AddForeignKey(
                name: "FK_ComplianceAssessmentInstances_ServiceProviders_ServiceProviderId",
                table: "ComplianceAssessmentInstances",
                column: "ServiceProviderId",
                principalTable: "ServiceProviders",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint is removed first because the column it references cannot be dropped
            // while it still exists.
            migrationBuilder.DropForeignKey(
                name: "FK_ComplianceAssessmentInstances_ServiceProviders_ServiceProviderId",
                table: "ComplianceAssessmentInstances");

            migrationBuilder.DropIndex(
                name: "IX_ComplianceAssessmentInstances_ServiceProviderId",
                table: "ComplianceAssessmentInstances");

            // Dropping these columns permanently discards any values stored in them since Up ran.
            migrationBuilder.DropColumn(
                name: "AccessToken",
                table: "ComplianceAssessmentInstances");

            migrationBuilder.DropColumn(
                name: "AssessmentType",
                table: "ComplianceAssessmentInstances");

            migrationBuilder.DropColumn(
                name: "RecipientEmail",
                table: "ComplianceAssessmentInstances");

            migrationBuilder.DropColumn(
                name: "ServiceProviderId",
                table: "ComplianceAssessmentInstances");

            migrationBuilder.DropColumn(
                name: "VendorStatus",
                table: "ComplianceAssessmentInstances");
        }
    }
}
