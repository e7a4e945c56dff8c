/*
 * Defines the paged location-list query with an optional QueryType selector whose members carry
 * Display names, and a validator for it that adds no rules.
 */
using elralin.Application.Abstractions;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System.ComponentModel.DataAnnotations;

namespace elralin.Application.Requests.AdminRequests.LocationRequests;

public class GetLocationsRequest : PaginatedQueryRequestBase
{
    public LocationQueryType? QueryType { get; set; }
}

public enum LocationQueryType
{
    /// <summary>
    /// Each Display name equals its member's identifier, so shown labels match the enum names.
    /// </summary>
    [Display(Name = "Location")]
    Location,

    [Display(Name = "Manager")]
    Manager,

    [Display(Name = "Phone")]
    Phone,

    [Display(Name = "Status")]
    Status
}

/// <summary>
/// Validates GetLocationsRequest; the empty constructor adds nothing to the base rules.
/// </summary>
public class LocationQueryTypeValidator : GetRequestValidator<GetLocationsRequest>
{
    public LocationQueryTypeValidator()
    {
    }
}
