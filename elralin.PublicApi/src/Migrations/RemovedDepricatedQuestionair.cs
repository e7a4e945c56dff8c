/*
 * An Entity Framework Core migration for DatabaseContext whose Up step drops six question and
 * questionnaire tables, with all rows they hold.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20260303085503_RemovedDepricatedQuestionair")]
    public partial class RemovedDepricatedQuestionair : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Drops run in the order written, each history table before its assigned table and
            // each assigned table before its base table; keep that order if foreign keys link
            // them.
            migrationBuilder.DropTable(
                name: "AssignedQuestionHistories");

            migrationBuilder.DropTable(
                name: "AssignedQuestions");

            migrationBuilder.DropTable(
                name: "Questions");

            migrationBuilder.DropTable(
                name: "AssignedQuestionnaireHistories");

            migrationBuilder.DropTable(
                name: "AssignedQuestionnaires");

            migrationBuilder.DropTable(
                name: "Questionnaires");
        }
    }
}
