/*
 * Adds a required UserId column, tied to Users, to both OrganizationalHierarchies and
 * OrganizationCharts. Up runs in a fixed order: it adds nullable columns, backfills them with SQL,
 * makes them NOT NULL, and only then adds foreign keys and indexes. Changing the order would fail
 * on existing rows, since NOT NULL rejects any remaining null and a foreign key rejects values
 * missing from Users.Id. Down undoes these steps in reverse.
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
    [Migration("20260108132927_AddedUserIdInOrganizationChartAndHeirarchi")]
    public partial class AddedUserIdInOrganizationChartAndHeirarchi : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Step 1: Add UserId columns WITHOUT foreign key constraints first
            migrationBuilder.AddColumn<Guid>(
                name: "UserId",
                table: "OrganizationalHierarchies",
                type: "uniqueidentifier",
                nullable: true);

            // Added as nullable so existing chart rows can take the column before any value is
            // known.
            migrationBuilder.AddColumn<Guid>(
                name: "UserId",
                table: "OrganizationCharts",
                type: "uniqueidentifier",
                nullable: true);

            // Step 2: Populate UserId with valid user IDs
            // For OrganizationalHierarchies: use the manager's parent user, or the manager itself
            migrationBuilder.Sql(@"
                UPDATE oh
                SET oh.UserId = COALESCE(
                    m.ParentId,
                    m.Id
                )
                FROM OrganizationalHierarchies oh
                LEFT JOIN Users m ON oh.ManagerId = m.Id
                WHERE oh.UserId IS NULL
            ");

            // For OrganizationCharts: use the CEO's parent user, or the CEO itself
            migrationBuilder.Sql(@"
                UPDATE oc
                SET oc.UserId = COALESCE(
                    ceo.ParentId,
                    ceo.Id
                )
                FROM OrganizationCharts oc
                LEFT JOIN Users ceo ON oc.CeoUserId = ceo.Id
                WHERE oc.UserId IS NULL
            ");

            // If any NULL values remain, set them to ManagerId (fallback)
            migrationBuilder.Sql(@"
                UPDATE OrganizationalHierarchies
                SET UserId = ManagerId
                WHERE UserId IS NULL
            ");

            // Chart rows still null after the join update take CeoUserId directly. For example, a
            // CEO user whose ParentId is P gives UserId P, and one with no ParentId gives the
            // CEO's own Id. A CeoUserId with no matching Users row leaves COALESCE with two NULLs,
            // and this statement then copies CeoUserId.
            migrationBuilder.Sql(@"
                UPDATE OrganizationCharts
                SET UserId = CeoUserId
                WHERE UserId IS NULL
            ");

            // Step 3: Make columns NOT NULL
            migrationBuilder.AlterColumn<Guid>(
                name: "UserId",
                table: "OrganizationalHierarchies",
                type: "uniqueidentifier",
                nullable: false,
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier",
                oldNullable: true);

            // Succeeds only if the backfill above left no chart row with a null UserId.
            migrationBuilder.AlterColumn<Guid>(
                name: "UserId",
                table: "OrganizationCharts",
                type: "uniqueidentifier",
                nullable: false,
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier",
                oldNullable: true);

            // Step 4: NOW add the foreign key constraints
            migrationBuilder.AddForeignKey(
                name: "FK_OrganizationalHierarchies_Users_UserId",
                table: "OrganizationalHierarchies",
                column: "UserId",
                principalTable: "Users",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Restrict makes the database refuse to delete a user that any chart row still
            // references through UserId.
            migrationBuilder.AddForeignKey(
                name: "FK_OrganizationCharts_Users_UserId",
                table: "OrganizationCharts",
                column: "UserId",
                principalTable: "Users",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Step 5: Create indexes
            migrationBuilder.CreateIndex(
                name: "IX_OrganizationalHierarchies_UserId",
                table: "OrganizationalHierarchies",
                column: "UserId");

            // Not unique, so several charts may point at the same user.
            migrationBuilder.CreateIndex(
                name: "IX_OrganizationCharts_UserId",
                table: "OrganizationCharts",
                column: "UserId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Indexes and constraints are removed before the columns, because SQL Server will not
            // drop a column that an index or foreign key still uses.
            migrationBuilder.DropIndex(
                name: "IX_OrganizationalHierarchies_UserId",
                table: "OrganizationalHierarchies");

            migrationBuilder.DropIndex(
                name: "IX_OrganizationCharts_UserId",
                table: "OrganizationCharts");

            // Removing this constraint lets users be deleted again without checking hierarchy
            // rows.
            migrationBuilder.DropForeignKey(
                name: "FK_OrganizationalHierarchies_Users_UserId",
                table: "OrganizationalHierarchies");

            migrationBuilder.DropForeignKey(
                name: "FK_OrganizationCharts_Users_UserId",
                table: "OrganizationCharts");

            // Dropping the column discards the backfilled values, so running Up again recomputes
            // them from the current Users data.
            migrationBuilder.DropColumn(
                name: "UserId",
                table: "OrganizationalHierarchies");

            // Removed last, after its index and foreign key are already gone.
            migrationBuilder.DropColumn(
                name: "UserId",
                table: "OrganizationCharts");
        }
    }
}
