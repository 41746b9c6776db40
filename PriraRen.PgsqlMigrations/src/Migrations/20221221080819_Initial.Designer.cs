using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace PriraRen.PgsqlMigrations.Migrations
{
    [DbContext(typeof(PgContext))]
    [Migration("20221221080819_Initial")]
    public partial class Initial : Migration
    {
    }
}
