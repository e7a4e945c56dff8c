/*
 * Carries an edit to an existing incident: its id, type, date, title, category and detail, plus
 * newly uploaded files and URLs of files already attached. Its rules come from
 * UpdateIncidentRequestValidator, and the outcome is stored in ValidationResult.
 */
using Microsoft.AspNetCore.Http;
using elralin.Shared;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Messages;
using elralin.Application.Requests.ComplianceManagement.Incident;

namespace elralin.Application.Requests.ComplianceManagement.Incident
{
    public class UpdateIncidentRequest : BaseRequestWithValidation
    {
        public Guid Id { get; set; }
        public IncidentTypeEnum IncidentType { get; set; }
        public DateTime DateOfIncident { get; set; }
        /// <summary>
        /// null! only quiets the nullable warning; the validator still rejects a null or empty
        /// title.
        /// </summary>
        public string Title { get; set; } = null!;
        public IncidentCategoryEnum Category { get; set; }
        public string IncidentDetail { get; set; } = null!;
        /// <summary>
        /// Both file collections are optional and have no rules, so null is accepted.
        /// </summary>
        public ICollection<IFormFile>? SupportiveDocuments { get; set; }
        public ICollection<string>? ExistingFileUrls { get; set; }

        /// <summary>
        /// Validates the incident request to ensure all required fields and constraints are met.
        /// </summary>
        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<UpdateIncidentRequestValidator>(this);
        }
    }
}
