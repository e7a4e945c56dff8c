/*
 * Carries an edit to one remediation item. It holds the item's text, category, status and optional
 * risk weight, the assigned users, teams, departments and locations, optional due and completion
 * dates, notes and uploaded evidence files. ValidateAsync runs UpdateRemediationRequestValidator
 * through LazyValidator and stores the result. The validator requires only the id, title and
 * description.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Extensions;
using elralin.Shared.Messages;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace elralin.Application.Requests.ComplianceManagement.ComplianceAssessment;

public class UpdateRemediationRequest : BaseRequestWithValidation
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public ComplianceRemediationCategory Category { get; set; }
    public ComplianceRemediationStatus Status { get; set; }
    public ComplianceRemediationRiskWeight? HhsRiskWeight { get; set; }
    public ICollection<Guid> UserIds { get; set; }
    public ICollection<Guid> TeamIds { get; set; }
    public ICollection<Guid> DepartmentIds { get; set; }
    public ICollection<Guid> LocationIds { get; set; }
    public DateTime? DueDate { get; set; }
    public string Notes { get; set; }
    public List<IFormFile> EvidenceFiles { get; set; }
    public DateTime? DateCompleted { get; set; }


    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<UpdateRemediationRequestValidator>(this);
    }
}

public class UpdateRemediationRequestValidator : AbstractValidator<UpdateRemediationRequest>
{
    public UpdateRemediationRequestValidator()
    {
        // NotEmpty on a Guid fails for Guid.Empty, which is the default Guid value.
        RuleFor(x => x.Id)
            .NotEmpty().WithMessage("Remediation ID is required.");
                  
        // NotEmpty on a string also fails on whitespace-only text. These messages are fixed text
        // rather than {PropertyName} templates.
        RuleFor(x => x.Title)
            .NotEmpty().WithMessage("Title is required.");

        RuleFor(x => x.Description)
            .NotEmpty().WithMessage("Description is required.");
    }
}
