/*
 * Entity Framework Core migration for DatabaseContext that renames the CategoryId column of the
 * Incidents table to Category when applied, and back when rolled back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20260116140956_updatedIncidentCategory")]
    public partial class updatedIncidentCategory : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Renaming rather than dropping and re-adding keeps the existing column values.
            migrationBuilder.RenameColumn(
                name: "CategoryId",
                table: "Incidents",
                newName: "Category");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Mirrors Up exactly so that rolling back restores the previous column name.
            migrationBuilder.RenameColumn(
                name: "Category",
                table: "Incidents",
                newName: "CategoryId");
        }
    }
}
