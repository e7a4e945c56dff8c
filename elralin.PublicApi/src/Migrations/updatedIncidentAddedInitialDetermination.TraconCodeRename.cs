/*
 * Renames one column of the incidents table when Entity Framework Core applies this migration; the
 * attributes bind it to DatabaseContext and give its identifier in the migration history.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20260116113208_updatedIncidentAddedInitialDetermination")]
    public partial class updatedIncidentAddedInitialDetermination : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Renaming keeps the column's data and type; queries or mappings still using the old
            // name stop matching once this runs.
            migrationBuilder.RenameColumn(
                name: "tracon_code",
                schema: "incidents",
                table: "incidents",
                newName: "tarcone_code");
        }
    }
}
