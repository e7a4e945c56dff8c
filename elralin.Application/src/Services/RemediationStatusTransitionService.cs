/*
 * Enforces a fixed state machine for compliance remediation statuses. A static table maps each
 * status to the statuses it may move to, and IsTransitionAllowed reads that table.
 * ValidateTransition turns a rejected move into an exception, and GetAllowedNextStatuses exposes
 * one row of the table.
 */
using elralin.Application.Interfaces;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Services
{
    /// <summary>
    /// Thrown by ValidateTransition with a message that names both statuses and the permitted
    /// targets, so callers can catch this type apart from other failures.
    /// </summary>
    public class InvalidRemediationStatusTransitionException : Exception
    {
        public InvalidRemediationStatusTransitionException(string message) : base(message)
        {
        }
    }

    public class RemediationStatusTransitionService : IRemediationStatusTransitionService
    {
        // Valid transitions based on business rules:
        // 1. PendingReview -> KickedBack or Approved
        // 2. KickedBack -> RemediationSubmitted
        // 3. RemediationSubmitted -> Approved
        // 4. Approved (Final - no transitions allowed)
        private static readonly Dictionary<ComplianceRemediationStatus, List<ComplianceRemediationStatus>> AllowedTransitions = new()
        {
            { ComplianceRemediationStatus.PendingReview, new List<ComplianceRemediationStatus> { ComplianceRemediationStatus.KickedBack, ComplianceRemediationStatus.Completed } },
            { ComplianceRemediationStatus.KickedBack, new List<ComplianceRemediationStatus> { ComplianceRemediationStatus.RemediationSubmitted } },
            { ComplianceRemediationStatus.RemediationSubmitted, new List<ComplianceRemediationStatus> { ComplianceRemediationStatus.Completed } },
            { ComplianceRemediationStatus.Completed, new List<ComplianceRemediationStatus>() } // Final state
        };

        public bool IsTransitionAllowed(ComplianceRemediationStatus fromStatus, ComplianceRemediationStatus toStatus)
        {
            // Guards the indexer below, which would throw KeyNotFoundException for a status
            // missing from the table; such a status yields false instead.
            if (!AllowedTransitions.ContainsKey(fromStatus))
                return false;

            return AllowedTransitions[fromStatus].Contains(toStatus);
        }

        public void ValidateTransition(ComplianceRemediationStatus fromStatus, ComplianceRemediationStatus toStatus)
        {
            if (!IsTransitionAllowed(fromStatus, toStatus))
            {
                // Example: Completed to KickedBack fails, and the message lists nothing after the
                // colon because Completed's list is empty.
                throw new InvalidRemediationStatusTransitionException(
                    $"Invalid status transition from {fromStatus} to {toStatus}. " +
                    $"Allowed transitions from {fromStatus}: {string.Join(", ", AllowedTransitions.GetValueOrDefault(fromStatus, new List<ComplianceRemediationStatus>()))}");
            }
        }

        public List<ComplianceRemediationStatus> GetAllowedNextStatuses(ComplianceRemediationStatus currentStatus)
        {
            // For a known status this is the list held in the table itself, not a copy, so changes
            // made through it affect every later check. An unknown status gets a new empty list.
            return AllowedTransitions.GetValueOrDefault(currentStatus, new List<ComplianceRemediationStatus>());
        }
    }
}
