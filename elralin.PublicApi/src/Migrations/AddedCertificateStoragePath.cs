using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

namespace elralin.PublicApi.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20260304120000_AddedCertificateStoragePath")]
    public partial class AddedCertificateStoragePath
        : Migration
    {
    }
}
