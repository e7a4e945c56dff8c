using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DatabaseContext))]
    [Migration("20251031135522_AddedModuleHistory")]
    public partial class AddedModuleHistory : Migration
    {
    }
}
