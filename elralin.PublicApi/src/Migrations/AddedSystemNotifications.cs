/*
 * Creates two tables, one for notifications and one for each notification's delivery over a
 * channel, and indexes them. It then copies every IncidentNotifications row into both tables with
 * one raw SQL batch. The schema steps come first in Up, so that the later INSERT statements find
 * their target tables and columns. Each copied notification keeps its source Id and gets two
 * deliveries: an in-app delivery that carries its read and dismissed times, and an email delivery
 * marked pending. NOT EXISTS guards make each INSERT skip rows that are already present, so
 * running the batch again adds no duplicates.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20260120072921_AddedSystemNotifications")]
    public partial class AddedSystemNotifications : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // AssociatedItemType is nvarchar(450) rather than nvarchar(max) because it is a key
            // column of an index below, and SQL Server cannot use nvarchar(max) as an index key.
            migrationBuilder.CreateTable(
                name: "SystemNotifications",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    UserId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    NotificationType = table.Column<int>(type: "int", nullable: false),
                    Module = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Priority = table.Column<int>(type: "int", nullable: false),
                    LabelsJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TriggeringEvent = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    AssociatedItemType = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    AssociatedItemId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    AssociatedItemTitle = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    GeneratedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    // The backfill writes the incident notification's own Id into this key. The
                    // step 1 guard compares on Id to tell whether a source row was already copied.
                    table.PrimaryKey("PK_SystemNotifications", x => x.Id);
                    // Restrict makes deleting a user fail at the database while any notification
                    // still references that user.
                    table.ForeignKey(
                        name: "FK_SystemNotifications_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each row records one channel's attempt for one notification. The backfill gives each
            // notification one row per channel.
            migrationBuilder.CreateTable(
                name: "SystemNotificationDeliveries",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    SystemNotificationId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    DeliveryChannel = table.Column<int>(type: "int", nullable: false),
                    DeliveryStatus = table.Column<int>(type: "int", nullable: false),
                    DeliveredAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ReadAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DismissedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ErrorMessage = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    // Delivery Ids are not taken from the source; the backfill generates them with
                    // NEWID().
                    table.PrimaryKey("PK_SystemNotificationDeliveries", x => x.Id);
                    // Cascade removes a notification's delivery rows along with it. A user delete
                    // is still blocked by the Restrict key on SystemNotifications.
                    table.ForeignKey(
                        name: "FK_SystemNotificationDeliveries_SystemNotifications_SystemNotificationId",
                        column: x => x.SystemNotificationId,
                        principalTable: "SystemNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This index serves the lookups on notification and channel made by the step 2 and
            // step 3 guards. It is not unique, so the database would accept a second delivery on
            // the same channel; only those guards prevent one during the backfill.
            migrationBuilder.CreateIndex(
                name: "IX_SystemNotificationDeliveries_SystemNotificationId_DeliveryChannel",
                table: "SystemNotificationDeliveries",
                columns: new[] { "SystemNotificationId", "DeliveryChannel" },
                unique: false);

            // Supports finding notifications by the item they concern. The backfill sets the type
            // to 'Incident' and the Id to the source IncidentId.
            migrationBuilder.CreateIndex(
                name: "IX_SystemNotifications_AssociatedItemType_AssociatedItemId",
                table: "SystemNotifications",
                columns: new[] { "AssociatedItemType", "AssociatedItemId" },
                unique: false);

            // Column order puts UserId first, so one user's notifications can be read from this
            // index ordered by GeneratedAt.
            migrationBuilder.CreateIndex(
                name: "IX_SystemNotifications_UserId_GeneratedAt",
                table: "SystemNotifications",
                columns: new[] { "UserId", "GeneratedAt" },
                unique: false);

            // These integers are concatenated into the SQL text below as literals, so a change
            // here changes the stored value for every backfilled row. Source Type 0 to 3 maps to
            // 29 to 31 and 32. For example, Type 2 becomes 31, and any other Type falls back to
            // the created value 29.
            int incidentModule = 3;
            int incidentCreatedType = 29;
            int incidentUpdatedType = 30;
            int incidentClosedType = 31;
            int incidentReadyForClosureType = 32;
            // In-app deliveries are written with the delivered status and DeliveredAt set to the
            // source CreatedAt. Email deliveries are written as pending, with null times and a
            // fixed ErrorMessage.
            int emailChannel = 0;
            int inAppChannel = 1;
            // ReadAt and DismissedAt come from IsRead and IsDeleted, using UpdatedAt or, when that
            // is null, CreatedAt. A read row with no UpdatedAt therefore gets ReadAt equal to its
            // CreatedAt.
            int deliveredStatus = 1;
            // The copied notification always gets IsDeleted 0, even when the source row was
            // deleted; that state survives only as DismissedAt on the in-app delivery.
            // AssociatedItemTitle is null for a null or blank IncidentNumber, and 'Incident #42'
            // for the number 42. Steps 2 and 3 run only for source Ids found in
            // SystemNotifications, so a delivery never points at a missing notification.
            int pendingStatus = 2;

            // --- Legacy backfill: IncidentNotifications -> SystemNotifications + Deliveries
            // Notes:
            // - We preserve the legacy IncidentNotifications.Id as SystemNotifications.Id for traceability.
            // - We backfill delivery state (read/dismissed/delivered) so the new system is immediately consistent.
            // - This is data-only (no schema-breaking changes).
            migrationBuilder.Sql(@"
DECLARE @TriggeringEvent NVARCHAR(200) = N'LegacyIncidentNotificationBackfill:20260120072921_AddedSystemNotifications';

-- 1) Create SystemNotifications (preserve legacy Id)
INSERT INTO [SystemNotifications]
(
    [Id],
    [UserId],
    [NotificationType],
    [Module],
    [Title],
    [Description],
    [Priority],
    [LabelsJson],
    [TriggeringEvent],
    [AssociatedItemType],
    [AssociatedItemId],
    [AssociatedItemTitle],
    [GeneratedAt],
    [CreatedAt],
    [UpdatedAt],
    [IsDeleted]
)
SELECT
    [in].[Id],
    [in].[UserId],
    CASE [in].[Type]
        WHEN 0 THEN " + incidentCreatedType.ToString() + @"
        WHEN 1 THEN " + incidentUpdatedType.ToString() + @"
        WHEN 2 THEN " + incidentClosedType.ToString() + @"
        WHEN 3 THEN " + incidentReadyForClosureType.ToString() + @"
        ELSE " + incidentCreatedType.ToString() + @"
    END AS [NotificationType],
    " + incidentModule.ToString() + @" AS [Module],
    [in].[Title],
    [in].[Description],
    [in].[Priority],
    [in].[LabelsJson],
    @TriggeringEvent AS [TriggeringEvent],
    N'Incident' AS [AssociatedItemType],
    [in].[IncidentId] AS [AssociatedItemId],
    CASE
        WHEN [in].[IncidentNumber] IS NULL OR LTRIM(RTRIM([in].[IncidentNumber])) = N'' THEN NULL
        ELSE CONCAT(N'Incident #', [in].[IncidentNumber])
    END AS [AssociatedItemTitle],
    [in].[CreatedAt] AS [GeneratedAt],
    [in].[CreatedAt] AS [CreatedAt],
    [in].[UpdatedAt] AS [UpdatedAt],
    0 AS [IsDeleted] -- audit log must remain; view-level dismissal is captured on delivery
FROM [IncidentNotifications] AS [in]
WHERE NOT EXISTS (
    SELECT 1 FROM [SystemNotifications] AS [sn]
    WHERE [sn].[Id] = [in].[Id]
);

-- 2) Create InApp delivery records (read/dismissal state preserved)
INSERT INTO [SystemNotificationDeliveries]
(
    [Id],
    [SystemNotificationId],
    [DeliveryChannel],
    [DeliveryStatus],
    [DeliveredAt],
    [ReadAt],
    [DismissedAt],
    [ErrorMessage],
    [CreatedAt],
    [UpdatedAt],
    [IsDeleted]
)
SELECT
    NEWID() AS [Id],
    [in].[Id] AS [SystemNotificationId],
    " + inAppChannel.ToString() + @" AS [DeliveryChannel],
    " + deliveredStatus.ToString() + @" AS [DeliveryStatus],
    [in].[CreatedAt] AS [DeliveredAt],
    CASE WHEN [in].[IsRead] = 1 THEN COALESCE([in].[UpdatedAt], [in].[CreatedAt]) ELSE NULL END AS [ReadAt],
    CASE WHEN [in].[IsDeleted] = 1 THEN COALESCE([in].[UpdatedAt], [in].[CreatedAt]) ELSE NULL END AS [DismissedAt],
    NULL AS [ErrorMessage],
    [in].[CreatedAt] AS [CreatedAt],
    [in].[UpdatedAt] AS [UpdatedAt],
    0 AS [IsDeleted]
FROM [IncidentNotifications] AS [in]
WHERE EXISTS (
    SELECT 1 FROM [SystemNotifications] AS [sn]
    WHERE [sn].[Id] = [in].[Id]
)
AND NOT EXISTS (
    SELECT 1 FROM [SystemNotificationDeliveries] AS [d]
    WHERE [d].[SystemNotificationId] = [in].[Id]
      AND [d].[DeliveryChannel] = " + inAppChannel.ToString() + @"
);

-- 3) Create Email delivery records (legacy delivery status is unknown)
INSERT INTO [SystemNotificationDeliveries]
(
    [Id],
    [SystemNotificationId],
    [DeliveryChannel],
    [DeliveryStatus],
    [DeliveredAt],
    [ReadAt],
    [DismissedAt],
    [ErrorMessage],
    [CreatedAt],
    [UpdatedAt],
    [IsDeleted]
)
SELECT
    NEWID() AS [Id],
    [in].[Id] AS [SystemNotificationId],
    " + emailChannel.ToString() + @" AS [DeliveryChannel],
    " + pendingStatus.ToString() + @" AS [DeliveryStatus],
    NULL AS [DeliveredAt],
    NULL AS [ReadAt],
    NULL AS [DismissedAt],
    N'Legacy backfill: email delivery status unknown' AS [ErrorMessage],
    [in].[CreatedAt] AS [CreatedAt],
    [in].[UpdatedAt] AS [UpdatedAt],
    0 AS [IsDeleted]
FROM [IncidentNotifications] AS [in]
WHERE EXISTS (
    SELECT 1 FROM [SystemNotifications] AS [sn]
    WHERE [sn].[Id] = [in].[Id]
)
AND NOT EXISTS (
    SELECT 1 FROM [SystemNotificationDeliveries] AS [d]
    WHERE [d].[SystemNotificationId] = [in].[Id]
      AND [d].[DeliveryChannel] = " + emailChannel.ToString() + @"
);
");
        }
    }
}
