using elralin.Shared.Abstractions;
using elralin.Application.Requests.ComplianceManagement.Incident;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces.UserInterfaces;

/// <summary>
/// Service interface for user-scoped incident operations.
/// Users can only manage their own reported incidents.
/// </summary>
public interface IUserIncidentService : IAppService
{
    /// <summary>
    /// Gets paginated list of incidents reported by the current user.
    /// </summary>
    Task<ApiResult<Shared.Responses.PagedResult<IncidentResponse>>> GetUserIncidentsAsync(GetUserIncidentsRequest request);

    /// <summary>
    /// Gets a specific incident by ID (only if reported by current user).
    /// </summary>
    Task<ApiResult<IncidentDetailResponse>> GetUserIncidentByIdAsync(Guid incidentId);

    /// <summary>
    /// Gets a specific incident by id for user editing (only if reported by current user).
    /// </summary>
    Task<ApiResult<IncidentDetailResponse>> GetUserIncidentByIdForEditAsync(Guid incidentId);

    /// <summary>
    /// Reports a new incident by the current user.
    /// </summary>
    Task<ApiResult> ReportIncidentAsync(ReportIncidentRequest request);

    /// <summary>
    /// Updates an incident reported by the current user.
    /// </summary>
    Task<ApiResult> UpdateUserIncidentAsync(Guid incidentId, ReportIncidentRequest request);

    /// <summary>
    /// Deletes an incident reported by the current user.
    /// </summary>
    Task<ApiResult> DeleteUserIncidentAsync(Guid incidentId);
}
