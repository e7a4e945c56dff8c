using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    public partial class AddedSystemNotifications : Migration
    {
    }
}
