using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using elralin.Infrastructure.Data.Context;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20260121114849_LearningPathReminder")]
    public partial class LearningPathReminder : Migration
    {
    }
}
