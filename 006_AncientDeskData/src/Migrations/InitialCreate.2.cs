using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace AncientDesk.Data.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        // Creates the nine tables of AncientDeskDbContext with the keys, indexes and delete rules
        // that its OnModelCreating configures; Down drops the same tables.
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "CoinTypes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    ExternalId = table.Column<string>(type: "TEXT", nullable: true),
                    SourceName = table.Column<string>(type: "TEXT", nullable: true),
                    SourceUrl = table.Column<string>(type: "TEXT", nullable: true),
                    ImportedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Culture = table.Column<int>(type: "INTEGER", nullable: false),
                    Authority = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    Ruler = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    Tribe = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    DateFrom = table.Column<int>(type: "INTEGER", nullable: true),
                    DateTo = table.Column<int>(type: "INTEGER", nullable: true),
                    Denomination = table.Column<string>(type: "TEXT", maxLength: 120, nullable: true),
                    Material = table.Column<string>(type: "TEXT", maxLength: 80, nullable: true),
                    Mint = table.Column<string>(type: "TEXT", maxLength: 120, nullable: true),
                    Region = table.Column<string>(type: "TEXT", nullable: true),
                    TypeFormat = table.Column<string>(type: "TEXT", nullable: true),
                    WeightGrams = table.Column<decimal>(type: "TEXT", nullable: true),
                    DiameterMm = table.Column<decimal>(type: "TEXT", nullable: true),
                    AxisHours = table.Column<int>(type: "INTEGER", nullable: true),
                    ObverseLegend = table.Column<string>(type: "TEXT", nullable: true),
                    ReverseLegend = table.Column<string>(type: "TEXT", nullable: true),
                    ObverseDescription = table.Column<string>(type: "TEXT", nullable: true),
                    ReverseDescription = table.Column<string>(type: "TEXT", nullable: true),
                    OriginalDescription = table.Column<string>(type: "TEXT", nullable: true),
                    FrenchDisplayDescription = table.Column<string>(type: "TEXT", nullable: true),
                    ReferencePrimary = table.Column<string>(type: "TEXT", nullable: true),
                    RicReference = table.Column<string>(type: "TEXT", nullable: true),
                    CrawfordReference = table.Column<string>(type: "TEXT", nullable: true),
                    NomismaAuthorityUri = table.Column<string>(type: "TEXT", nullable: true),
                    NomismaMintUri = table.Column<string>(type: "TEXT", nullable: true),
                    NomismaDenominationUri = table.Column<string>(type: "TEXT", nullable: true),
                    Notes = table.Column<string>(type: "TEXT", nullable: true),
                    IsWanted = table.Column<bool>(type: "INTEGER", nullable: false),
                    WantedNotes = table.Column<string>(type: "TEXT", nullable: true),
                    TargetPrice = table.Column<decimal>(type: "TEXT", precision: 18, scale: 2, nullable: true),
                    WantedPriority = table.Column<int>(type: "INTEGER", nullable: true),
                    SourceUpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CoinTypes", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "SourceRecords",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Provider = table.Column<string>(type: "TEXT", maxLength: 60, nullable: false),
                    ExternalId = table.Column<string>(type: "TEXT", nullable: false),
                    RecordUrl = table.Column<string>(type: "TEXT", nullable: false),
                    License = table.Column<string>(type: "TEXT", nullable: false),
                    LicenseUrl = table.Column<string>(type: "TEXT", nullable: true),
                    RawPayloadPath = table.Column<string>(type: "TEXT", nullable: false),
                    PayloadSha256 = table.Column<string>(type: "TEXT", nullable: false),
                    RetrievedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SourceRecords", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Trays",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 120, nullable: false),
                    Rows = table.Column<int>(type: "INTEGER", nullable: false),
                    Columns = table.Column<int>(type: "INTEGER", nullable: false),
                    PhysicalLocation = table.Column<string>(type: "TEXT", nullable: true),
                    ColorStyle = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Trays", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "CoinReferences",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CoinTypeId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Catalogue = table.Column<string>(type: "TEXT", maxLength: 60, nullable: false),
                    Reference = table.Column<string>(type: "TEXT", maxLength: 120, nullable: false),
                    Url = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CoinReferences", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CoinReferences_CoinTypes_CoinTypeId",
                        column: x => x.CoinTypeId,
                        principalTable: "CoinTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "ExternalIdentifiers",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CoinTypeId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Scheme = table.Column<string>(type: "TEXT", maxLength: 60, nullable: false),
                    Value = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ExternalIdentifiers", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ExternalIdentifiers_CoinTypes_CoinTypeId",
                        column: x => x.CoinTypeId,
                        principalTable: "CoinTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "CollectionCoins",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CoinTypeId = table.Column<Guid>(type: "TEXT", nullable: true),
                    InventoryNumber = table.Column<string>(type: "TEXT", maxLength: 60, nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    WeightGrams = table.Column<decimal>(type: "TEXT", precision: 10, scale: 3, nullable: true),
                    DiameterMm = table.Column<decimal>(type: "TEXT", precision: 10, scale: 2, nullable: true),
                    AxisHours = table.Column<int>(type: "INTEGER", nullable: true),
                    Grade = table.Column<string>(type: "TEXT", nullable: true),
                    Surface = table.Column<string>(type: "TEXT", nullable: true),
                    Patina = table.Column<string>(type: "TEXT", nullable: true),
                    PurchasePrice = table.Column<decimal>(type: "TEXT", precision: 18, scale: 2, nullable: true),
                    PurchaseCurrency = table.Column<string>(type: "TEXT", nullable: true),
                    PurchaseDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    EstimatedValue = table.Column<decimal>(type: "TEXT", precision: 18, scale: 2, nullable: true),
                    EstimatedCurrency = table.Column<string>(type: "TEXT", nullable: true),
                    EstimatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Seller = table.Column<string>(type: "TEXT", nullable: true),
                    AuctionHouse = table.Column<string>(type: "TEXT", nullable: true),
                    AuctionName = table.Column<string>(type: "TEXT", nullable: true),
                    LotNumber = table.Column<string>(type: "TEXT", nullable: true),
                    TrayId = table.Column<Guid>(type: "TEXT", nullable: true),
                    TrayPosition = table.Column<int>(type: "INTEGER", nullable: true),
                    IsFavorite = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsForSale = table.Column<bool>(type: "INTEGER", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", nullable: true),
                    Authority = table.Column<string>(type: "TEXT", nullable: true),
                    Denomination = table.Column<string>(type: "TEXT", nullable: true),
                    Material = table.Column<string>(type: "TEXT", nullable: true),
                    DateText = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    ObverseLegend = table.Column<string>(type: "TEXT", nullable: true),
                    ReverseLegend = table.Column<string>(type: "TEXT", nullable: true),
                    PresumedMetal = table.Column<string>(type: "TEXT", nullable: true),
                    ReadableLegend = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CollectionCoins", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CollectionCoins_CoinTypes_CoinTypeId",
                        column: x => x.CoinTypeId,
                        principalTable: "CoinTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_CollectionCoins_Trays_TrayId",
                        column: x => x.TrayId,
                        principalTable: "Trays",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            migrationBuilder.CreateTable(
                name: "ImageAssets",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CoinTypeId = table.Column<Guid>(type: "TEXT", nullable: true),
                    CollectionCoinId = table.Column<Guid>(type: "TEXT", nullable: true),
                    Side = table.Column<int>(type: "INTEGER", nullable: false),
                    LocalPath = table.Column<string>(type: "TEXT", maxLength: 500, nullable: false),
                    Source = table.Column<string>(type: "TEXT", nullable: true),
                    SourceUrl = table.Column<string>(type: "TEXT", nullable: true),
                    Creator = table.Column<string>(type: "TEXT", nullable: true),
                    CreditLine = table.Column<string>(type: "TEXT", nullable: true),
                    LicenseName = table.Column<string>(type: "TEXT", nullable: true),
                    LicenseUrl = table.Column<string>(type: "TEXT", nullable: true),
                    CommercialUseAllowed = table.Column<bool>(type: "INTEGER", nullable: false),
                    RequiresAttribution = table.Column<bool>(type: "INTEGER", nullable: false),
                    ThumbnailPath = table.Column<string>(type: "TEXT", nullable: true),
                    Sha256 = table.Column<string>(type: "TEXT", nullable: true),
                    RetrievedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IsUserOwned = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ImageAssets", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ImageAssets_CoinTypes_CoinTypeId",
                        column: x => x.CoinTypeId,
                        principalTable: "CoinTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_ImageAssets_CollectionCoins_CollectionCoinId",
                        column: x => x.CollectionCoinId,
                        principalTable: "CollectionCoins",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "ProvenanceEvents",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CollectionCoinId = table.Column<Guid>(type: "TEXT", nullable: false),
                    EventType = table.Column<int>(type: "INTEGER", nullable: false),
                    Seller = table.Column<string>(type: "TEXT", nullable: true),
                    AuctionHouse = table.Column<string>(type: "TEXT", nullable: true),
                    Collection = table.Column<string>(type: "TEXT", nullable: true),
                    LotNumber = table.Column<string>(type: "TEXT", nullable: true),
                    Date = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Url = table.Column<string>(type: "TEXT", nullable: true),
                    Price = table.Column<decimal>(type: "TEXT", precision: 18, scale: 2, nullable: true),
                    Currency = table.Column<string>(type: "TEXT", nullable: true),
                    DocumentPath = table.Column<string>(type: "TEXT", nullable: true),
                    Notes = table.Column<string>(type: "TEXT", nullable: true),
                    Order = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProvenanceEvents", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ProvenanceEvents_CollectionCoins_CollectionCoinId",
                        column: x => x.CollectionCoinId,
                        principalTable: "CollectionCoins",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "ValuationEntries",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CollectionCoinId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Amount = table.Column<decimal>(type: "TEXT", precision: 18, scale: 2, nullable: false),
                    Currency = table.Column<string>(type: "TEXT", nullable: false),
                    Source = table.Column<string>(type: "TEXT", nullable: false),
                    SourceUrl = table.Column<string>(type: "TEXT", nullable: true),
                    ValuationDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    GradeAtValuation = table.Column<string>(type: "TEXT", nullable: true),
                    Notes = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ValuationEntries", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ValuationEntries_CollectionCoins_CollectionCoinId",
                        column: x => x.CollectionCoinId,
                        principalTable: "CollectionCoins",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_CoinReferences_Catalogue_Reference",
                table: "CoinReferences",
                columns: new[] { "Catalogue", "Reference" });

            migrationBuilder.CreateIndex(
                name: "IX_CoinReferences_CoinTypeId",
                table: "CoinReferences",
                column: "CoinTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_CoinTypes_Authority",
                table: "CoinTypes",
                column: "Authority");

            migrationBuilder.CreateIndex(
                name: "IX_CoinTypes_Culture",
                table: "CoinTypes",
                column: "Culture");

            migrationBuilder.CreateIndex(
                name: "IX_CoinTypes_ExternalId",
                table: "CoinTypes",
                column: "ExternalId");

            migrationBuilder.CreateIndex(
                name: "IX_CoinTypes_IsWanted",
                table: "CoinTypes",
                column: "IsWanted");

            migrationBuilder.CreateIndex(
                name: "IX_CoinTypes_Mint",
                table: "CoinTypes",
                column: "Mint");

            migrationBuilder.CreateIndex(
                name: "IX_CollectionCoins_CoinTypeId",
                table: "CollectionCoins",
                column: "CoinTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_CollectionCoins_InventoryNumber",
                table: "CollectionCoins",
                column: "InventoryNumber");

            migrationBuilder.CreateIndex(
                name: "IX_CollectionCoins_Status",
                table: "CollectionCoins",
                column: "Status");

            migrationBuilder.CreateIndex(
                name: "IX_CollectionCoins_TrayId",
                table: "CollectionCoins",
                column: "TrayId");

            migrationBuilder.CreateIndex(
                name: "IX_ExternalIdentifiers_CoinTypeId",
                table: "ExternalIdentifiers",
                column: "CoinTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_ExternalIdentifiers_Scheme_Value",
                table: "ExternalIdentifiers",
                columns: new[] { "Scheme", "Value" });

            migrationBuilder.CreateIndex(
                name: "IX_ImageAssets_CoinTypeId",
                table: "ImageAssets",
                column: "CoinTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_ImageAssets_CollectionCoinId",
                table: "ImageAssets",
                column: "CollectionCoinId");

            migrationBuilder.CreateIndex(
                name: "IX_ProvenanceEvents_CollectionCoinId",
                table: "ProvenanceEvents",
                column: "CollectionCoinId");

            migrationBuilder.CreateIndex(
                name: "IX_SourceRecords_Provider_ExternalId",
                table: "SourceRecords",
                columns: new[] { "Provider", "ExternalId" });

            migrationBuilder.CreateIndex(
                name: "IX_ValuationEntries_CollectionCoinId",
                table: "ValuationEntries",
                column: "CollectionCoinId");
        }
    }
}
