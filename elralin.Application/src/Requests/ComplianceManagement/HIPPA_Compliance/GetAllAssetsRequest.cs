/*
 * Extends PagedRequest with the filters for listing assets: inventory type, search text and query
 * type, plus nullable filters for locations, risk, hardware and software type, hosting, ownership
 * and HIPAA agreement status. No validation is declared here.
 */
using elralin.Application.Contracts;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance
{
    public class GetAllAssetsRequest : PagedRequest
    {

        public InventoryTypes InventoryType { get; set; }
        public string? SearchQuery { get; set; }
        public GetAllAssetsRequestQueryType QueryType { get; set; }
        public List<Guid>? LocationIds { get; set; }
        public RiskLevel? RiskLevel { get; set; }
        public HardwareTypeEnum? HardwareType { get; set; }
        public SoftwareSystemTypeEnum? SoftwareSystemType { get; set; }
        public HostingEnvironmentEnum? HostingEnvironment { get; set; }
        public SystemOwnershipTypeEnum? SystemOwnershipType { get; set; }
        public HipaaAgreementStatusEnum? HipaaAgreementStatus { get; set; }


    }
}
