using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

#nullable disable

namespace elralin.PublicApi.Migrations;

/// <inheritdoc />
[DbContext(typeof(DatabaseContext))]
[Migration("20251224091022_AddedMFA")]
public partial class AddedMFA : Migration
{
}
