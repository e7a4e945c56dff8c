using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Interfaces
{
    /// <summary>
    /// Not an IAppService, unlike the other services here.
    /// </summary>
    public interface IRemediationStatusTransitionService
    {
        /// <summary>
        /// Determines if a status transition is valid
        /// </summary>
        bool IsTransitionAllowed(ComplianceRemediationStatus fromStatus, ComplianceRemediationStatus toStatus);

        /// <summary>
        /// Validates a transition
        /// </summary>
        void ValidateTransition(ComplianceRemediationStatus fromStatus, ComplianceRemediationStatus toStatus);

        /// <summary>
        /// Gets all valid next statuses from the current status
        /// </summary>
        List<ComplianceRemediationStatus> GetAllowedNextStatuses(ComplianceRemediationStatus currentStatus);
    }
}
