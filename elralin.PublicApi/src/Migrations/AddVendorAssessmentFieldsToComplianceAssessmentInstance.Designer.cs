#nullable disable

using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using elralin.Infrastructure.Data.Context;

namespace elralin.PublicApi.Migrations
{
    public class AddVendorAssessmentFieldsToComplianceAssessmentInstance : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<Guid>(
                name: "ServiceProviderId",
                table: "ComplianceAssessmentInstances",
                type: "uniqueidentifier",
                nullable: true);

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

            migrationBuilder.AddColumn<string>(
                name: "AccessToken",
                table: "ComplianceAssessmentInstances",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "VendorStatus",
                table: "ComplianceAssessmentInstances",
                type: "nvarchar(100)",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_ComplianceAssessmentInstances_ServiceProviderId",
                table: "ComplianceAssessmentInstances",
                column: "ServiceProviderId");

            migrationBuilder.AddForeignKey(
                name: "FK_ComplianceAssessmentInstances_ServiceProviders_ServiceProviderId",
                table: "ComplianceAssessmentInstances",
                column: "ServiceProviderId",
                principalTable: "ServiceProviders",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_ComplianceAssessmentInstances_ServiceProviders_ServiceProviderId",
                table: "ComplianceAssessmentInstances");

            migrationBuilder.DropIndex(
                name: "IX_ComplianceAssessmentInstances_ServiceProviderId",
                table: "ComplianceAssessmentInstances");

            migrationBuilder.DropColumn(
                name: "ServiceProviderId",
                table: "ComplianceAssessmentInstances");

            migrationBuilder.DropColumn(
                name: "AssessmentType",
                table: "ComplianceAssessmentInstances");

            migrationBuilder.DropColumn(
                name: "RecipientEmail",
                table: "ComplianceAssessmentInstances");

            migrationBuilder.DropColumn(
                name: "AccessToken",
                table: "ComplianceAssessmentInstances");

            migrationBuilder.DropColumn(
                name: "VendorStatus",
                table: "ComplianceAssessmentInstances");
        }
    }
}
