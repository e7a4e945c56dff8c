/*
 * Adds a nullable RetakeDelay text column to the assigned training and assessment tables and to
 * their history tables. Rolling the migration back removes those columns again. EF Core runs Up
 * when migrating forward past this migration and Down when reverting to an earlier one.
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
    [Migration("20251125102438_AddedRetakeDelay")]
    public partial class AddedRetakeDelay : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing rows stay valid without a default and read as
            // null until a value is written. As nvarchar(max) text, the database places no check
            // on the value's format.
            migrationBuilder.AddColumn<string>(
                name: "RetakeDelay",
                table: "AssignedTrainings",
                type: "nvarchar(max)",
                nullable: true);

            // The history table gets the same column name, type and nullability as its live table.
            migrationBuilder.AddColumn<string>(
                name: "RetakeDelay",
                table: "AssignedTrainingHistories",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RetakeDelay",
                table: "AssignedAssessments",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RetakeDelay",
                table: "AssignedAssessmentHistories",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards every RetakeDelay value stored in them. Migrating
            // forward again recreates the columns with all values null.
            migrationBuilder.DropColumn(
                name: "RetakeDelay",
                table: "AssignedTrainings");

            migrationBuilder.DropColumn(
                name: "RetakeDelay",
                table: "AssignedTrainingHistories");

            migrationBuilder.DropColumn(
                name: "RetakeDelay",
                table: "AssignedAssessments");

            migrationBuilder.DropColumn(
                name: "RetakeDelay",
                table: "AssignedAssessmentHistories");
        }
    }
}
