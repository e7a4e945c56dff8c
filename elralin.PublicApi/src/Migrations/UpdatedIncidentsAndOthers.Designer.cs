using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Newtonsoft.Json;
using elralin.Domain.Entities;
using elralin.Domain.Entities.Files;
using elralin.Domain.Enums;
using elralin.Infrastructure.Data.Context;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    public partial class UpdatedIncidentsAndOthers : Migration
    {
    }
}
