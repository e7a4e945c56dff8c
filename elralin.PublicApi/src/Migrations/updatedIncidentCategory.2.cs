using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using elralin.Infrastructure.Data.Context;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20260116140956_updatedIncidentCategory")]
    /// <inheritdoc />
    public partial class updatedIncidentCategory : Migration
    {
    }
}
