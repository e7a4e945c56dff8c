using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20251127142242_addedExpirationInCertificate")]
    public partial class addedExpirationInCertificate : Migration
    {
      
    }
}
