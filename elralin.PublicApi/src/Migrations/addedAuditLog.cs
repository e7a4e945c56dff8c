/*
 * EF Core migration for DatabaseContext whose Up sets a database-wide SQL Server identity default
 * and whose Down removes it again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20260205064330_addedAuditLog")]
    public partial class addedAuditLog : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Seed 1000001, step 1: identity columns with no setting of their own start numbering
            // at 1000001 and rise by one.
            migrationBuilder.AlterDatabase()
                .Annotation("SqlServer:Identity", "1000001, 1");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Only the old value is given, with no new one, so reverting removes the database
            // identity annotation rather than setting another.
            migrationBuilder.AlterDatabase()
                .OldAnnotation("SqlServer:Identity", "1000001, 1");
        }
    }
}
