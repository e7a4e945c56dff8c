using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace elralin.PublicApi.Migrations
{
    /// <inheritdoc />
    public partial class UpdateAgreementTypeEnumValues : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Update existing Agreement records
            // Keep existing BAAs, move DPAs/NDAs/Confidentiality -> VendorHipaaTermsDpaSecurityAddendum (1), Other -> OtherHipaaEquivalentAgreement (2)
            migrationBuilder.Sql(@"
                UPDATE Agreements
                SET AgreementType = CASE 
                    WHEN AgreementType = 0 THEN 0  -- BusinessAssociateAgreement -> BusinessAssociateAgreement (no change)
                    WHEN AgreementType = 1 THEN 1  -- DataProcessingAgreement -> VendorHipaaTermsDpaSecurityAddendum
                    WHEN AgreementType = 2 THEN 1  -- NonDisclosureAgreement -> VendorHipaaTermsDpaSecurityAddendum
                    WHEN AgreementType = 3 THEN 1  -- ConfidentialityAgreement -> VendorHipaaTermsDpaSecurityAddendum
                    WHEN AgreementType = 4 THEN 2  -- Other -> OtherHipaaEquivalentAgreement
                    ELSE AgreementType  -- Keep existing value if it doesn't match (shouldn't happen, but safe)
                END
                WHERE AgreementType IN (1, 2, 3, 4);
            ", suppressTransaction: false);

            // Update existing ServiceProvider records the same way
            migrationBuilder.Sql(@"
                UPDATE ServiceProviders
                SET AgreementType = CASE 
                    WHEN AgreementType = 0 THEN 0  -- BusinessAssociateAgreement -> BusinessAssociateAgreement (no change)
                    WHEN AgreementType = 1 THEN 1  -- DataProcessingAgreement -> VendorHipaaTermsDpaSecurityAddendum
                    WHEN AgreementType = 2 THEN 1  -- NonDisclosureAgreement -> VendorHipaaTermsDpaSecurityAddendum
                    WHEN AgreementType = 3 THEN 1  -- ConfidentialityAgreement -> VendorHipaaTermsDpaSecurityAddendum
                    WHEN AgreementType = 4 THEN 2  -- Other -> OtherHipaaEquivalentAgreement
                    ELSE AgreementType  -- Keep existing value if it doesn't match (shouldn't happen, but safe)
                END
                WHERE AgreementType IS NOT NULL AND AgreementType IN (1, 2, 3, 4);
            ", suppressTransaction: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Revert Agreement records (best effort - some data loss is acceptable)
            migrationBuilder.Sql(@"
                UPDATE Agreements
                SET AgreementType = CASE 
                    WHEN AgreementType = 0 THEN 0  -- BusinessAssociateAgreement -> BusinessAssociateAgreement
                    WHEN AgreementType = 1 THEN 1  -- VendorHipaaTermsDpaSecurityAddendum -> DataProcessingAgreement (best guess)
                    WHEN AgreementType = 2 THEN 4  -- OtherHipaaEquivalentAgreement -> Other
                    ELSE AgreementType
                END
                WHERE AgreementType IN (1, 2);
            ", suppressTransaction: false);

            // Revert ServiceProvider values
            migrationBuilder.Sql(@"
                UPDATE ServiceProviders
                SET AgreementType = CASE 
                    WHEN AgreementType = 0 THEN 0  -- BusinessAssociateAgreement -> BusinessAssociateAgreement
                    WHEN AgreementType = 1 THEN 1  -- VendorHipaaTermsDpaSecurityAddendum -> DataProcessingAgreement (best guess)
                    WHEN AgreementType = 2 THEN 4  -- OtherHipaaEquivalentAgreement -> Other
                    ELSE AgreementType
                END
                WHERE AgreementType IS NOT NULL AND AgreementType IN (1, 2);
            ", suppressTransaction: false);
        }
    }
}
