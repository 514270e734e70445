using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace AncientDesk.Data.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
    }
}
