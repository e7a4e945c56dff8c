using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20260107091310_UpdatedAssetsdbModel")]
    public partial class UpdatedAssetsdbModel : Migration
    {
    }
}
