/*
 * An Entity Framework Core migration that moves three content flags (CanCopy, CanReadAloud,
 * HasWatermark) down to each training module and to its history rows. Up adds the columns, then
 * fills them with raw SQL Server UPDATE…FROM joins that copy each row's values from its parent
 * training or training-history row. The columns must exist before those statements run, so the
 * order inside Up matters. Up also adds an index on Incidents.ComplianceDocumentId, and Down
 * removes the index and the six columns.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20260204122230_AddedIpPropsPerModule")]
    public partial class AddedIpPropsPerModule : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows need a value for a NOT NULL column, so every row starts at false until
            // the backfill below overwrites it.
            migrationBuilder.AddColumn<bool>(
                name: "CanCopy",
                table: "TrainingModules",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "CanReadAloud",
                table: "TrainingModules",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "HasWatermark",
                table: "TrainingModules",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // The history table gets the same three columns, so history rows can carry per-module
            // flags too.
            migrationBuilder.AddColumn<bool>(
                name: "CanCopy",
                table: "TrainingModuleHistories",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "CanReadAloud",
                table: "TrainingModuleHistories",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "HasWatermark",
                table: "TrainingModuleHistories",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // The inner join leaves any module without a matching Trainings row at false. A module
            // with TrainingId 5 copies CanCopy = 1 from training 5.
            migrationBuilder.Sql(@"
                UPDATE m SET
                    m.CanCopy = t.CanCopy,
                    m.CanReadAloud = t.CanReadAloud,
                    m.HasWatermark = t.HasWatermark
                FROM TrainingModules m
                INNER JOIN Trainings t ON m.TrainingId = t.Id;
            ");

            // History rows are matched through TrainingHistoryId, so they copy the values recorded
            // on their training-history row.
            migrationBuilder.Sql(@"
                UPDATE tmh SET
                    tmh.CanCopy = th.CanCopy,
                    tmh.CanReadAloud = th.CanReadAloud,
                    tmh.HasWatermark = th.HasWatermark
                FROM TrainingModuleHistories tmh
                INNER JOIN TrainingHistories th ON tmh.TrainingHistoryId = th.Id;
            ");

            // This index does not depend on the flag columns or the backfill.
            migrationBuilder.CreateIndex(
                name: "IX_Incidents_ComplianceDocumentId",
                table: "Incidents",
                column: "ComplianceDocumentId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_Incidents_ComplianceDocumentId",
                table: "Incidents");

            // Dropping the columns loses any per-module values set after Up. The parent tables
            // keep their own columns, so running Up again copies the training-level values back.
            migrationBuilder.DropColumn(
                name: "CanCopy",
                table: "TrainingModules");

            migrationBuilder.DropColumn(
                name: "CanReadAloud",
                table: "TrainingModules");

            migrationBuilder.DropColumn(
                name: "HasWatermark",
                table: "TrainingModules");

            migrationBuilder.DropColumn(
                name: "CanCopy",
                table: "TrainingModuleHistories");

            migrationBuilder.DropColumn(
                name: "CanReadAloud",
                table: "TrainingModuleHistories");

            migrationBuilder.DropColumn(
                name: "HasWatermark",
                table: "TrainingModuleHistories");
        }
    }
}
