/*
 * Declares the field selector for inventory lists, with All beside InventoryId through RiskLevel,
 * and a validator for GetInventoriesRequest that defines no rules.
 */
using elralin.Application.Abstractions;
using FluentValidation;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System.ComponentModel.DataAnnotations;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance
{
    public partial class GetInventoriesRequest
    {
    }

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
    /// Derives directly from AbstractValidator rather than GetRequestValidator, and adds nothing.
    /// </summary>
    public class GetInventoriesRequestValidator : AbstractValidator<GetInventoriesRequest>
    {
        public GetInventoriesRequestValidator()
        {
        }
    }
}
