/*
 * Describes one policy type with its name, creation time, optional update time, and the creator's
 * id and name.
 */
using System;

namespace elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance
{
    public class PolicyTypeResponse
    {
        public Guid Id { get; set; }
        public string? Type { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public Guid CreatedById { get; set; }
        public string? CreatedByName { get; set; }
    }
}
