/*
 * EF Core migration for DatabaseContext that renames the Assets table's DataClassification column
 * to DataSensitivity, with Down undoing the rename.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20260107091310_UpdatedAssetsdbModel")]
    public partial class UpdatedAssetsdbModel : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A rename rather than a drop and add keeps each row's existing value in the column.
            migrationBuilder.RenameColumn(
                name: "DataClassification",
                table: "Assets",
                newName: "DataSensitivity");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Restores the earlier column name, keeping data intact on rollback.
            migrationBuilder.RenameColumn(
                name: "DataSensitivity",
                table: "Assets",
                newName: "DataClassification");
        }
    }
}
