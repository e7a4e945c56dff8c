/*
 * Undoes the AddedSystemNotifications migration by dropping its two tables,
 * SystemNotificationDeliveries before SystemNotifications; dropping them also deletes every row
 * they hold.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    public partial class AddedSystemNotifications : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "SystemNotificationDeliveries");

            migrationBuilder.DropTable(
                name: "SystemNotifications");
        }
    }
}
