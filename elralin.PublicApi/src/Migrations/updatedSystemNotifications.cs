using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20260128101107_updatedSystemNotifications")]
    public partial class updatedSystemNotifications : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<int>(
                name: "Audience",
                table: "SystemNotifications",
                type: "int",
                nullable: false,
                defaultValue: 0);
            migrationBuilder.Sql(@"
UPDATE [SystemNotifications]
SET [Audience] = 1 -- NotificationAudienceEnum.Admin
WHERE [NotificationType] IN (10, 16);
", suppressTransaction: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "Audience",
                table: "SystemNotifications");
        }
    }
}
