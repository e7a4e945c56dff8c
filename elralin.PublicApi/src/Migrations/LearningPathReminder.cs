/*
 * Changes the keys of the join tables that link learning paths and trainings to categories. Up
 * drops all four foreign keys, rebuilds each table's composite primary key with the owning
 * entity's id first, and re-adds the foreign keys with new delete rules. Down runs the same
 * sequence to restore the earlier column order and delete rules. A table's foreign keys are
 * re-added only after its new primary key exists.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    public partial class LearningPathReminder : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // All four constraints go first, so no foreign key still refers to columns whose key
            // is dropped and rebuilt below.
            migrationBuilder.DropForeignKey(
                name: "FK_LearningPathCategories_Categories_CategoryId",
                table: "LearningPathCategories");

            migrationBuilder.DropForeignKey(
                name: "FK_LearningPathCategories_LearningPaths_LearningPathId",
                table: "LearningPathCategories");

            migrationBuilder.DropForeignKey(
                name: "FK_TrainingCategories_Categories_CategoryId",
                table: "TrainingCategories");

            migrationBuilder.DropForeignKey(
                name: "FK_TrainingCategories_Trainings_TrainingId",
                table: "TrainingCategories");

            // The columns stay the same; only their order in the key changes.
            migrationBuilder.DropPrimaryKey(
                name: "PK_LearningPathCategories",
                table: "LearningPathCategories");

            // With LearningPathId leading, rows for one path sit together in the key's index, so
            // finding every category of path 5 is a range on the first column.
            migrationBuilder.AddPrimaryKey(
                name: "PK_LearningPathCategories",
                table: "LearningPathCategories",
                columns: new[] { "LearningPathId", "CategoryId" });

            // Restrict makes deleting a category fail while any learning path still links to it.
            migrationBuilder.AddForeignKey(
                name: "FK_LearningPathCategories_Categories_CategoryId",
                table: "LearningPathCategories",
                column: "CategoryId",
                principalTable: "Categories",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Restrict here too, so a learning path that still has category links cannot be
            // deleted until those rows are removed.
            migrationBuilder.AddForeignKey(
                name: "FK_LearningPathCategories_LearningPaths_LearningPathId",
                table: "LearningPathCategories",
                column: "LearningPathId",
                principalTable: "LearningPaths",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.DropPrimaryKey(
                name: "PK_TrainingCategories",
                table: "TrainingCategories");

            // Same reordering as above: TrainingId now leads, so a training's category rows are
            // found by the key's first column.
            migrationBuilder.AddPrimaryKey(
                name: "PK_TrainingCategories",
                table: "TrainingCategories",
                columns: new[] { "TrainingId", "CategoryId" });

            // A category still linked to a training cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_TrainingCategories_Categories_CategoryId",
                table: "TrainingCategories",
                column: "CategoryId",
                principalTable: "Categories",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Unlike the learning path side, deleting a training removes its TrainingCategories
            // rows along with it.
            migrationBuilder.AddForeignKey(
                name: "FK_TrainingCategories_Trainings_TrainingId",
                table: "TrainingCategories",
                column: "TrainingId",
                principalTable: "Trainings",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down repeats Up's sequence: constraints off, keys rebuilt, constraints back on.
            migrationBuilder.DropForeignKey(
                name: "FK_LearningPathCategories_Categories_CategoryId",
                table: "LearningPathCategories");

            migrationBuilder.DropForeignKey(
                name: "FK_LearningPathCategories_LearningPaths_LearningPathId",
                table: "LearningPathCategories");

            migrationBuilder.DropForeignKey(
                name: "FK_TrainingCategories_Categories_CategoryId",
                table: "TrainingCategories");

            migrationBuilder.DropForeignKey(
                name: "FK_TrainingCategories_Trainings_TrainingId",
                table: "TrainingCategories");

            migrationBuilder.DropPrimaryKey(
                name: "PK_LearningPathCategories",
                table: "LearningPathCategories");

            // Puts CategoryId back in the leading position, reversing the order Up set.
            migrationBuilder.AddPrimaryKey(
                name: "PK_LearningPathCategories",
                table: "LearningPathCategories",
                columns: new[] { "CategoryId", "LearningPathId" });

            // Both learning path links return to Cascade, so deleting either a category or a
            // learning path removes the matching join rows.
            migrationBuilder.AddForeignKey(
                name: "FK_LearningPathCategories_Categories_CategoryId",
                table: "LearningPathCategories",
                column: "CategoryId",
                principalTable: "Categories",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_LearningPathCategories_LearningPaths_LearningPathId",
                table: "LearningPathCategories",
                column: "LearningPathId",
                principalTable: "LearningPaths",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.DropPrimaryKey(
                name: "PK_TrainingCategories",
                table: "TrainingCategories");

            // CategoryId leads again, as before Up ran.
            migrationBuilder.AddPrimaryKey(
                name: "PK_TrainingCategories",
                table: "TrainingCategories",
                columns: new[] { "CategoryId", "TrainingId" });

            // Deleting a category removes its training links, where Up made such a delete fail.
            migrationBuilder.AddForeignKey(
                name: "FK_TrainingCategories_Categories_CategoryId",
                table: "TrainingCategories",
                column: "CategoryId",
                principalTable: "Categories",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // The training side goes back to Restrict, the reverse of Up's Cascade, so a training
            // with category links cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_TrainingCategories_Trainings_TrainingId",
                table: "TrainingCategories",
                column: "TrainingId",
                principalTable: "Trainings",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
