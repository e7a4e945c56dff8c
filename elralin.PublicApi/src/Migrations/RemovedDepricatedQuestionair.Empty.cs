using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    public partial class RemovedDepricatedQuestionair : Migration
    {
    }
}
