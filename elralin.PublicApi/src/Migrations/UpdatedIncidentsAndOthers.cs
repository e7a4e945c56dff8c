#nullable disable

using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using elralin.Infrastructure.Data.Context;

namespace elralin.PublicApi.Migrations
{
    public partial class UpdatedIncidentsAndOthers : Migration
    {
    }
}
