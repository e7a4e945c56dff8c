using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    public partial class Initial : Migration
    {
    }
}
