using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    public partial class AddedMFATimeOutMinutesInUsers : Migration
    {
    }
}
