using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using System;
using System.Collections.Generic;

namespace elralin.Application.Services
{
    /// <summary>
    /// Carries a user-facing message explaining why a status change was rejected.
    /// </summary>
    public class InvalidStatusTransitionException : Exception
    {
        public InvalidStatusTransitionException(string message) : base(message) { }
    }

    /// <summary>
    /// Enforces the incident review workflow: Draft, Submitted, then PendingComplianceReview or a
    /// direct Breach or NotABreach, then Closed. Closed has no outgoing transitions.
    /// </summary>
    public class IncidentStatusTransitionService : IAppService
    {
        // Define valid status transitions for incident workflow
        private static readonly Dictionary<IncidentStatusEnum, List<IncidentStatusEnum>> AllowedTransitions = new()
        {
            // From Open: Can go to Investigating
            [IncidentStatusEnum.Open] = new List<IncidentStatusEnum>
            {
                IncidentStatusEnum.Investigating
            },

            // From Investigating: Can go to Pending Compliance Review, Breach or Not a Breach
            [IncidentStatusEnum.Investigating] = new List<IncidentStatusEnum>
            {
                IncidentStatusEnum.PendingComplianceReview,
                IncidentStatusEnum.Breach,
                IncidentStatusEnum.NotABreach
            },
            
            // From Pending Compliance Review: Can go to Breach or Not a Breach
            [IncidentStatusEnum.PendingComplianceReview] = new List<IncidentStatusEnum>
            {
                IncidentStatusEnum.Breach,
                IncidentStatusEnum.NotABreach
            },
            
            // From Breach or Not a Breach: Can become Closed (compliance officer decision)
            [IncidentStatusEnum.Breach] = new List<IncidentStatusEnum>
            {
                IncidentStatusEnum.Closed
            },
            [IncidentStatusEnum.NotABreach] = new List<IncidentStatusEnum>
            {
                IncidentStatusEnum.Closed
            },
            
            // From Closed: No further transitions (final state)
            [IncidentStatusEnum.Closed] = new List<IncidentStatusEnum>()
        };

        /// <summary>
        /// Validates if a status transition is allowed
        /// </summary>
        /// <param name="fromStatus">Current status</param>
        /// <param name="toStatus">Desired new status</param>
        /// <returns>True if transition is valid</returns>
        public bool IsTransitionAllowed(IncidentStatusEnum fromStatus, IncidentStatusEnum toStatus)
        {
            // A status missing from the table has no allowed transitions, so any move from it is
            // refused.
            if (!AllowedTransitions.ContainsKey(fromStatus))
                return false;

            // Staying in the same status is never listed, so it counts as invalid.
            return AllowedTransitions[fromStatus].Contains(toStatus);
        }

        /// <summary>
        /// Validates a status transition and throws exception if invalid
        /// </summary>
        /// <param name="fromStatus">Current status</param>
        /// <param name="toStatus">Desired new status</param>
        /// <exception cref="InvalidStatusTransitionException">Thrown when transition is not allowed</exception>
        public void ValidateTransition(IncidentStatusEnum fromStatus, IncidentStatusEnum toStatus)
        {
            if (!IsTransitionAllowed(fromStatus, toStatus))
            {
                // The message lists the allowed targets; for Closed that list is empty.
                throw new InvalidStatusTransitionException(
                    $"Invalid status transition from {fromStatus} to {toStatus}. " +
                    $"Allowed transitions from {fromStatus}: {string.Join(", ", AllowedTransitions.GetValueOrDefault(fromStatus, new List<IncidentStatusEnum>()))}"
                );
            }
        }

        /// <summary>
        /// Gets all allowed next statuses for a given current status
        /// </summary>
        /// <param name="currentStatus">Current incident status</param>
        /// <returns>List of allowed next statuses</returns>
        public List<IncidentStatusEnum> GetAllowedNextStatuses(IncidentStatusEnum currentStatus)
        {
            // Callers receive the shared list from the static table. Adding to or removing from it
            // changes the rules for every later check.
            return AllowedTransitions.GetValueOrDefault(currentStatus, new List<IncidentStatusEnum>());
        }

        /// <summary>
        /// Validates workflow-specific business rules for status transitions
        /// </summary>
        /// <param name="fromStatus">Current status</param>
        /// <param name="toStatus">Desired new status</param>
        /// <param name="hasCompletedAssessment">Whether the incident has a completed assessment</param>
        /// <param name="hasDetermination">Whether the incident has an initial determination</param>
        /// <exception cref="InvalidStatusTransitionException">Thrown when workflow rules are violated</exception>
        public void ValidateWorkflowTransition(
            IncidentStatusEnum fromStatus, 
            IncidentStatusEnum toStatus,
            bool hasCompletedAssessment = false,
            bool hasDetermination = false)
        {
            // First validate basic transition rules
            ValidateTransition(fromStatus, toStatus);

            // Additional workflow-specific validations
            if (toStatus == IncidentStatusEnum.PendingComplianceReview)
            {
                // Both flags default to false, so callers that omit them can never move an
                // incident into PendingComplianceReview.
                if (!hasCompletedAssessment)
                {
                    throw new InvalidStatusTransitionException(
                        "Assessment must be completed before submitting for compliance review."
                    );
                }
                
                // The assessment is checked first, so when both are missing only the assessment
                // message is reported.
                if (!hasDetermination)
                {
                    throw new InvalidStatusTransitionException(
                        "Initial determination must be set before transitioning to Pending Compliance Review status."
                    );
                }
            }

            // Validate breach/not a breach determinations come from the compliance workflow
            if ((toStatus == IncidentStatusEnum.Breach || toStatus == IncidentStatusEnum.NotABreach) 
                && fromStatus != IncidentStatusEnum.PendingComplianceReview)
            {
                // This is stricter than the table: Submitted to Breach or NotABreach passes
                // ValidateTransition but is refused here, so those outcomes can only come from
                // PendingComplianceReview.
                throw new InvalidStatusTransitionException(
                    "Breach/Not a Breach status can only be set after Compliance Officer review."
                );
            }

            // Validate closing requires compliance officer decision
            if (toStatus == IncidentStatusEnum.Closed 
                && fromStatus != IncidentStatusEnum.Breach && fromStatus != IncidentStatusEnum.NotABreach)
            {
                // This repeats what the table already enforces for Closed, so both must change
                // together if new closing paths are added.
                throw new InvalidStatusTransitionException(
                    "Incident can only be closed from Breach or Not a Breach status."
                );
            }
        }
    }
}
