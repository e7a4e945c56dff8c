using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20251126123234_AddedNewCertificate")]
    public partial class AddedNewCertificate : Migration
    {
    }
}
