/*
 * Reshapes the breach-assessment schema and back-fills it from existing rows when the migration is
 * applied. Up first renames four BreachAssessments factor columns and inverts the values of one of
 * them. It then adds nullable determination columns to Incidents and required factor and flag
 * columns to BreachAssessments, and creates the BreachNotificationSettings table with its keys and
 * indexes. Raw SQL at the end copies existing assessment results into the new Incidents initial
 * and final determination fields, sets the assessment flags and seeds DiscoveryDate. Those
 * statements read and write columns added earlier in Up, so the order of the calls matters.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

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
            // This rename and the three that follow give the stored values the new column names.
            // Existing rows therefore carry their old answers under the new factor names. Here, for
            // example, the old mitigation value becomes the safeguards value. Only the not-accessed
            // answer, whose new question asks the opposite, has its Yes and No swapped.
            migrationBuilder.RenameColumn(
                name: "Factor4HasMitigationOccurred",
                table: "BreachAssessments",
                newName: "Factor4WereSafeguardsInPlace");

            // Moves a factor 3 answer under factor 4; the stored values stay as they are, and only
            // the column name and the factor it is counted under change.
            migrationBuilder.RenameColumn(
                name: "Factor3PHIReturnedOrDestroyed",
                table: "BreachAssessments",
                newName: "Factor4WereMitigationStepsTakenPromptly");

            // This rename has to run before the UPDATE below, which refers to the column only by
            // its new name; with the order reversed, the UPDATE would fail on an unknown column.
            migrationBuilder.RenameColumn(
                name: "Factor3EvidencePHINotAccessed",
                table: "BreachAssessments",
                newName: "Factor3EvidencePHIWasViewedOrUnderstood");

            // Inverts the answer to fit the reversed question: 1 - value turns 0 into 1 and 1 into
            // 0, so a row that answered Yes (0) to not accessed now reads No (1) to viewed or
            // understood. Without the IN filter, an Unsure row would become 1 - 2 = -1, and NULL
            // rows would be touched as well.
            migrationBuilder.Sql(@"
                UPDATE BreachAssessments
                SET Factor3EvidencePHIWasViewedOrUnderstood = 1 - Factor3EvidencePHIWasViewedOrUnderstood
                WHERE Factor3EvidencePHIWasViewedOrUnderstood IN (0, 1); -- Yes = 0, No = 1, Unsure = 2 stays
            ");

            // With the old factor 1 column renamed, the factor 1 questions added below are new
            // columns and take none of their values from this one.
            migrationBuilder.RenameColumn(
                name: "Factor1IsEncryptedOrMasked",
                table: "BreachAssessments",
                newName: "Factor3EvidencePHIWasUsedInHarmfulManner");

            // Every Incidents column added from here on is nullable, so existing incidents get
            // NULL; the SQL at the end fills only the initial, final and discovery fields, and
            // only for rows that match its filters.
            migrationBuilder.AddColumn<int>(
                name: "BreachSizeClassification",
                table: "Incidents",
                type: "int",
                nullable: true);

            // No statement in Up writes this column, so every existing incident keeps NULL here.
            migrationBuilder.AddColumn<string>(
                name: "DeterminationRevisionReason",
                table: "Incidents",
                type: "nvarchar(max)",
                nullable: true);

            // The last statement seeds this from DateReported, but only for incidents with Status
            // 3 that have a DateReported; all others stay NULL.
            migrationBuilder.AddColumn<DateTime>(
                name: "DiscoveryDate",
                table: "Incidents",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "FinalDeterminationDate",
                table: "Incidents",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "FinalDeterminationNarrative",
                table: "Incidents",
                type: "nvarchar(max)",
                nullable: true);

            // Filled from BreachAssessments.Result only for incidents with Status 3, 4 or 5. A
            // Result of 2 is skipped, and so is a NULL Result, because both the IS NOT NULL test
            // and the != 2 test reject it.
            migrationBuilder.AddColumn<int>(
                name: "FinalDeterminationResult",
                table: "Incidents",
                type: "int",
                nullable: true);

            // The foreign key and index created further down point this column at Users.Id, so the
            // column must exist before either of them is created.
            migrationBuilder.AddColumn<Guid>(
                name: "FinalDeterminerId",
                table: "Incidents",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "InitialDeterminationDate",
                table: "Incidents",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "InitialDeterminationNarrative",
                table: "Incidents",
                type: "nvarchar(max)",
                nullable: true);

            // Receives the Result of a non-deleted assessment for every incident that has one,
            // whatever the incident's status; unlike the final result, a Result of 2 is not
            // filtered out here.
            migrationBuilder.AddColumn<int>(
                name: "InitialDeterminationResult",
                table: "Incidents",
                type: "int",
                nullable: true);

            // A required integer column needs a default so that existing BreachAssessments rows
            // can be filled. Each of these four columns starts at 0 on existing rows, and no later
            // statement in Up changes them.
            migrationBuilder.AddColumn<int>(
                name: "Factor1PotentiallyInvolvesMoreThan500",
                table: "BreachAssessments",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "Factor1WasPHIUnreadableOrUnusable",
                table: "BreachAssessments",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "Factor2WasPHIAccessedByMaliciousActor",
                table: "BreachAssessments",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "Factor3EvidencePHIWasCopiedDownloadedOrExfiltrated",
                table: "BreachAssessments",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Starts false on every row. The SQL at the end sets it to 1 only for non-deleted
            // assessments of incidents in Status 3, 4 or 5 whose Result is not 2; a NULL Result
            // also fails that test, because comparing NULL yields unknown.
            migrationBuilder.AddColumn<bool>(
                name: "IsFinalDetermination",
                table: "BreachAssessments",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Starts false, then the first data statement sets it to 1 on every non-deleted
            // assessment, which leaves deleted rows as the only ones still at 0.
            migrationBuilder.AddColumn<bool>(
                name: "IsInitialDetermination",
                table: "BreachAssessments",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Each row links notification details to one incident and one user through required
            // keys, and may point to an optional proof file in MediaAttachments.
            migrationBuilder.CreateTable(
                name: "BreachNotificationSettings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    IncidentId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Total150 = table.Column<int>(type: "int", nullable: false),
                    NotificationMethod = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    SubmittedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    IsSubmitted = table.Column<bool>(type: "bit", nullable: false),
                    ConfirmationNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    NotificationStatus = table.Column<int>(type: "int", nullable: false),
                    NotificationDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    AdditionalNotes = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ProofOfNotificationFileId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    UserId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    // No database default is declared for Id, so every insert must supply the Guid
                    // itself.
                    table.PrimaryKey("PK_BreachNotificationSettings", x => x.Id);
                    // With Restrict, deleting an incident that still has settings rows is refused
                    // instead of cascading to those rows.
                    table.ForeignKey(
                        name: "FK_BreachNotificationSettings_Incidents_IncidentId",
                        column: x => x.IncidentId,
                        principalTable: "Incidents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // NoAction also blocks deleting an attachment that a row still references.
                    // Because the column is nullable, rows without a proof file hold NULL and are
                    // not checked against MediaAttachments.
                    table.ForeignKey(
                        name: "FK_BreachNotificationSettings_MediaAttachments_ProofOfNotificationFileId",
                        column: x => x.ProofOfNotificationFileId,
                        principalTable: "MediaAttachments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.NoAction);
                    // The same rule applies to users: a user referenced here cannot be deleted
                    // while the row remains.
                    table.ForeignKey(
                        name: "FK_BreachNotificationSettings_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each of these indexes covers one foreign key column, which supports joins from the
            // parent tables and the constraint checks made when a parent row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Incidents_FinalDeterminerId",
                table: "Incidents",
                column: "FinalDeterminerId");

            migrationBuilder.CreateIndex(
                name: "IX_BreachNotificationSettings_IncidentId",
                table: "BreachNotificationSettings",
                column: "IncidentId");

            migrationBuilder.CreateIndex(
                name: "IX_BreachNotificationSettings_ProofOfNotificationFileId",
                table: "BreachNotificationSettings",
                column: "ProofOfNotificationFileId");

            migrationBuilder.CreateIndex(
                name: "IX_BreachNotificationSettings_UserId",
                table: "BreachNotificationSettings",
                column: "UserId");

            // This is added as a separate step because Incidents already exists. The
            // final-determination SQL below copies AssessorId into this column, so every such
            // value must match an existing user or that UPDATE fails. With NoAction, a user named
            // as final determiner cannot be deleted while incidents still point at them.
            migrationBuilder.AddForeignKey(
                name: "FK_Incidents_Users_FinalDeterminerId",
                table: "Incidents",
                column: "FinalDeterminerId",
                principalTable: "Users",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            // Data migrations
            // Initialize existing BreachAssessments as initial determinations (preserve historical data)
            migrationBuilder.Sql(@"
                UPDATE BreachAssessments
                SET IsInitialDetermination = 1
                WHERE IsDeleted = 0 AND IsInitialDetermination = 0;
            ");

            // For incidents with existing assessment results, populate initial determination fields
            // This treats historical assessments as initial determinations (data preservation)
            migrationBuilder.Sql(@"
                UPDATE i
                SET 
                    InitialDeterminationResult = ba.Result,
                    InitialDeterminationDate = ba.DeterminedAt,
                    InitialDeterminationNarrative = ba.Justification
                FROM Incidents i
                INNER JOIN BreachAssessments ba ON i.Id = ba.IncidentId
                WHERE ba.IsDeleted = 0
                    AND i.InitialDeterminationResult IS NULL
                    AND ba.Result IS NOT NULL;
            ");

            // For incidents with final determinations (status = Breach/NotABreach/Closed), 
            // populate final determination fields
            migrationBuilder.Sql(@"
                UPDATE i
                SET 
                    FinalDeterminationResult = ba.Result,
                    FinalDeterminationDate = ba.DeterminedAt,
                    FinalDeterminationNarrative = ba.Justification,
                    FinalDeterminerId = ba.AssessorId
                FROM Incidents i
                INNER JOIN BreachAssessments ba ON i.Id = ba.IncidentId
                WHERE ba.IsDeleted = 0
                    AND i.Status IN (3, 4, 5) -- Breach = 3, NotABreach = 4, Closed = 5 (based on IncidentStatusEnum)
                    AND i.FinalDeterminationResult IS NULL
                    AND ba.Result IS NOT NULL
                    AND ba.Result != 2; -- Exclude Pending (2) results
            ");

            // Set IsFinalDetermination flag for assessments that match final determination result
            migrationBuilder.Sql(@"
                UPDATE ba
                SET IsFinalDetermination = 1
                FROM BreachAssessments ba
                INNER JOIN Incidents i ON ba.IncidentId = i.Id
                WHERE ba.IsDeleted = 0
                    AND i.Status IN (3, 4, 5) -- Breach = 3, NotABreach = 4, Closed = 5
                    AND ba.IsFinalDetermination = 0
                    AND ba.Result != 2; -- Exclude Pending (2) results
            ");

            // Initialize DiscoveryDate from DateReported for existing Breach incidents (data preservation)
            migrationBuilder.Sql(@"
                UPDATE Incidents
                SET DiscoveryDate = DateReported
                WHERE Status = 3 -- Breach = 3
                    AND DiscoveryDate IS NULL
                    AND DateReported IS NOT NULL;
            ");

        }
    }
}
