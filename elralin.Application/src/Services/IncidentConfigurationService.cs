/*
 * Reads and updates the incident settings record of the caller's organization. Both methods find
 * the organization the same way: they look up the current user's Id in Users, and GetParentIdAsync
 * maps that user to the Id matched against OrganizationId. Reading creates and saves a default
 * record when none exists. Updating creates a record from the supplied values when none exists. In
 * both methods, errors are logged and returned as an ApiResult instead of being thrown.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Abstractions;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Result;

namespace elralin.Application.Services;

public class IncidentConfigurationService : IAppService
{
    private readonly DatabaseContext _context;
    private readonly IExtractParentService _extractParent;
    private readonly ICurrentUserProvider _currentUser;
    private readonly ILogger<IncidentConfigurationService> _logger;

    public IncidentConfigurationService(
        DatabaseContext context,
        IExtractParentService extractParent,
        ICurrentUserProvider currentUser,
        ILogger<IncidentConfigurationService> logger)
    {
        _context = context;
        _extractParent = extractParent;
        _currentUser = currentUser;
        _logger = logger;
    }

    /// <summary>
    /// Gets configuration for the current organization, creates default if not found
    /// </summary>
    public async Task<ApiResult<IncidentConfiguration>> GetConfigurationAsync()
    {
        try
        {
            // Get current user
            var userInfo = _currentUser.GetCurrentUser();
            
            // Get active user directly by Id
            var activeUser = await _context.Users
                .FirstOrDefaultAsync(u => u.Id == userInfo.Id);

            // A current-user Id with no matching row in Users is answered as unauthorized rather
            // than as a server error.
            if (activeUser is null)
            {
                return ApiResult<IncidentConfiguration>.ResponseUnauthorized("No active user session found.");
            }

            var parentId = await _extractParent.GetParentIdAsync(activeUser.Id);

            // Find configuration for this organization
            var configuration = await _context.IncidentConfigurations
                .FirstOrDefaultAsync(c => c.OrganizationId == parentId && !c.IsDeleted);

            // Create default configuration if not found
            if (configuration is null)
            {
                // The default record lets users view submitted incidents and has no required-field
                // JSON. RequireComplianceOfficerReview is not set here, so it keeps whatever
                // default the entity gives it. Because the record is saved immediately, a read
                // call writes to the database the first time an organization asks for its
                // settings.
                configuration = new IncidentConfiguration
                {
                    OrganizationId = parentId,
                    UsersCanViewSubmittedIncidents = true,
                    RequiredFieldsJson = null,
                    CreatedAt = DateTime.UtcNow
                };

                _context.IncidentConfigurations.Add(configuration);
                await _context.SaveChangesAsync();
            }

            return ApiResult<IncidentConfiguration>.ResponseSuccess(configuration);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in GetConfigurationAsync: {Message}", ex.Message);
            // Preferring the inner exception's message brings out the underlying database error
            // when EF Core wraps it in an update exception whose own message is generic.
            return ApiResult<IncidentConfiguration>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Updates configuration
    /// </summary>
    public async Task<ApiResult> UpdateConfigurationAsync(
        bool? usersCanViewSubmittedIncidents,
        string? requiredFieldsJson,
        bool? requireComplianceOfficerReview = null)
    {
        try
        {
            // Get current user
            var userInfo = _currentUser.GetCurrentUser();
            
            // Get active user directly by Id
            var activeUser = await _context.Users
                .FirstOrDefaultAsync(u => u.Id == userInfo.Id);

            if (activeUser is null)
            {
                return ApiResult.ResponseUnauthorized("No active user session found.");
            }

            var parentId = await _extractParent.GetParentIdAsync(activeUser.Id);

            // Find or create configuration for this organization
            var configuration = await _context.IncidentConfigurations
                .FirstOrDefaultAsync(c => c.OrganizationId == parentId && !c.IsDeleted);

            // When no record is stored, null arguments fall back to true for viewing and false for
            // officer review. requiredFieldsJson is stored as given, including null.
            if (configuration is null)
            {
                // Create new configuration
                configuration = new IncidentConfiguration
                {
                    OrganizationId = parentId,
                    UsersCanViewSubmittedIncidents = usersCanViewSubmittedIncidents ?? true,
                    RequiredFieldsJson = requiredFieldsJson,
                    RequireComplianceOfficerReview = requireComplianceOfficerReview ?? false,
                    CreatedAt = DateTime.UtcNow
                };
                _context.IncidentConfigurations.Add(configuration);
            }
            else
            {
                // Update existing configuration
                if (usersCanViewSubmittedIncidents.HasValue)
                {
                    configuration.UsersCanViewSubmittedIncidents = usersCanViewSubmittedIncidents.Value;
                }

                // As with the two booleans, null means leave unchanged, so on an existing record a
                // null argument never overwrites the stored RequiredFieldsJson.
                if (requiredFieldsJson != null)
                {
                    configuration.RequiredFieldsJson = requiredFieldsJson;
                }

                if (requireComplianceOfficerReview.HasValue)
                {
                    configuration.RequireComplianceOfficerReview = requireComplianceOfficerReview.Value;
                }

                // UpdatedAt is stamped even when every argument was null and nothing else changed.
                // New records get only CreatedAt.
                configuration.UpdatedAt = DateTime.UtcNow;
            }

            // One save covers both branches: the insert of a new record, or the tracked edits to
            // the loaded one.
            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("Configuration updated successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in UpdateConfigurationAsync: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
