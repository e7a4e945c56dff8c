/*
 * Adds a non-nullable boolean IsShuffle column to the AssessmentSettings and Assessments tables,
 * and drops both again on rollback. EF Core runs Up when applying and Down when reverting, and
 * orders this migration by its identifier.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20260206061516_AddedShuffle")]
    public partial class AddedShuffle : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Since the column is not nullable, existing rows need a value, so defaultValue false
            // lets the add succeed on populated tables.
            migrationBuilder.AddColumn<bool>(
                name: "IsShuffle",
                table: "AssessmentSettings",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // The same definition on Assessments, so existing rows there also read as false.
            migrationBuilder.AddColumn<bool>(
                name: "IsShuffle",
                table: "Assessments",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards stored IsShuffle values, and re-running Up restores them only as
            // false.
            migrationBuilder.DropColumn(
                name: "IsShuffle",
                table: "AssessmentSettings");

            migrationBuilder.DropColumn(
                name: "IsShuffle",
                table: "Assessments");
        }
    }
}
