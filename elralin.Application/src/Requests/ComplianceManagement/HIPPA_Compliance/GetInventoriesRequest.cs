/*
 * Paged query for inventories by search text, inventory type and query type; SearchQuery defaults
 * to an empty string, not null.
 */
using elralin.Application.Contracts;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance
{
    public partial class GetInventoriesRequest : PagedRequest
    {

        public string SearchQuery { get; set; } = string.Empty;
        public InventoryTypes InventoryType { get; set; }
        public GetInventoriesRequestQueryType QueryType { get; set; }



    }
}
