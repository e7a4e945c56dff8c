/*
 * Summarizes one policy category with its name, a count of policies, creation and update times,
 * and the creator's id and name.
 */
using System;

namespace elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance
{
    public class PolicyCategoryResponse
    {
        public Guid Id { get; set; }
        public string? Category { get; set; }
        public int Policies { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public Guid CreatedById { get; set; }
        public string? CreatedByName { get; set; }
    }
}
