using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using elralin.Infrastructure.Data.Context;

#nullable disable

namespace elralin.PublicApi.Migrations;

[DbContext(typeof(DatabaseContext))]
[Migration("20260303085503_RemovedDepricatedQuestionair")]
public partial class RemovedDepricatedQuestionair : Migration
{
}
