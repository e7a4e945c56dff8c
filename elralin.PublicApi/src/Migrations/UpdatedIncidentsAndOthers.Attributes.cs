#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20251217085229_UpdatedIncidentsAndOthers")]
    public partial class UpdatedIncidentsAndOthers : Migration
    {
    }
}
