using elralin.Application.Abstractions;
using elralin.Application.Constants;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System.ComponentModel.DataAnnotations;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance
{
    /// <summary>
    /// Paged query over inventory assets.
    /// </summary>
    public class GetInventoriesRequest : PaginatedQueryRequestBase, IQuery<PagedResult<GetInventoriesResponse>>
    {
        public GetInventoriesRequestQueryType? QueryType { get; set; }
    }

    /// <summary>
    /// Searchable inventory columns. All is 0, the default.
    /// </summary>
    public enum GetInventoriesRequestQueryType
    {
        All,
        InventoryId,
        AssetName,
        InventoryType,
        Locations,
        RiskLevel,
    }

    /// <summary>
    /// Only the inherited base rules apply to this list.
    /// </summary>
    public class GetInventoriesRequestValidator : GetRequestValidator<GetInventoriesRequest>
    {
        public GetInventoriesRequestValidator()
        {
        }
    }
}
