/*
 * Describes one compliance policy: its name, detail and progress, category and type, the uploaded
 * file, sender and provider signing data, publish state, creation and update times, the creator
 * and its assignees. Times are raw DateTime values, and the creation time is also given as
 * optional formatted text split into date and time parts.
 */
using elralin.Shared.Enums.Training;
using System;
using System.Collections.Generic;

namespace elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance
{
    public class PolicyResponse
    {
        public Guid Id { get; set; }
        public string? PolicyName { get; set; }
        public string? PolicyDetail { get; set; }
        public string? Progress { get; set; }
        public Guid PolicyCategoryId { get; set; }
        public string? UploadedPolicyFileName { get; set; }
        public string? SenderCompany { get; set; }
        public string? SenderName { get; set; }
        public DateTime? SentAt { get; set; }
        public string? SenderSignatureFileName { get; set; }
        public string? ProviderCompany { get; set; }
        public string? ProviderName { get; set; }
        public DateTime? ProvidedAt { get; set; }
        public string? ProviderSignatureFileName { get; set; }
        public bool IsPublished { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public string? CreatedAtFormatted { get; set; }
        public string? CreatedAtDate { get; set; }
        public string? CreatedAtTime { get; set; }
        public Guid CreatedById { get; set; }
        public string? Type { get; set; }
        /// <summary>
        /// TypeId is a string here, not a Guid.
        /// </summary>
        public string? TypeId { get; set; }
        public string? CreatedByName { get; set; }
        public string? PolicyCategoryName { get; set; }
        public string? PolicyTypeName { get; set; }
        /// <summary>
        /// Nullable, so a policy without listed assignees may carry null; AssigneeType gives the
        /// kind of assignment.
        /// </summary>
        public ICollection<AssigneeListNameResponse>? Assignees { get; set; }
        public PolicyAssigneeTypeEnum AssigneeType { get; set; }
    }
}
