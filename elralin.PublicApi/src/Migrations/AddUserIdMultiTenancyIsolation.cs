using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    public partial class AddUserIdMultiTenancyIsolation : Migration
    {
    }
}
