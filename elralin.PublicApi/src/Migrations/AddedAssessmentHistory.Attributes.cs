using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20251125073934_AddedAssessmentHistory")]
    public partial class AddedAssessmentHistory : Migration
    {
    }
}
