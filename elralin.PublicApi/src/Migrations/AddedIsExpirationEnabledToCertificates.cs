/*
 * Adds a non-nullable boolean column IsCertExpirationEnabled, stored as SQL Server bit, to three
 * certificate and training tables when migrating up. Down removes the same column from those three
 * tables.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace elralin.PublicApi.Migrations
{
    public class AddedIsExpirationEnabledToCertificates : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so existing rows need a value: the default of true means
            // every row already present reads as expiration enabled after the upgrade.
            migrationBuilder.AddColumn<bool>(
                name: "IsCertExpirationEnabled",
                table: "TrainingCertificates",
                type: "bit",
                nullable: false,
                defaultValue: true);

            migrationBuilder.AddColumn<bool>(
                name: "IsCertExpirationEnabled",
                table: "AssignedTrainingCertificates",
                type: "bit",
                nullable: false,
                defaultValue: true);

            migrationBuilder.AddColumn<bool>(
                name: "IsCertExpirationEnabled",
                table: "AssignedTrainings",
                type: "bit",
                nullable: false,
                defaultValue: true);
        }

        /// <summary>
        /// Dropping the columns discards whatever flag values rows had stored.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(name: "IsCertExpirationEnabled", table: "TrainingCertificates");
            migrationBuilder.DropColumn(name: "IsCertExpirationEnabled", table: "AssignedTrainingCertificates");
            migrationBuilder.DropColumn(name: "IsCertExpirationEnabled", table: "AssignedTrainings");
        }
    }
}
