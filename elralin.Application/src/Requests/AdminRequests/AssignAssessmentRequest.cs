/*
 * Carries one assessment id and four Guid collections naming the users, teams, departments and
 * locations it targets. ValidateAsync passes the request to LazyValidator with
 * AssignAssessmentRequestValidator as type argument and stores the result in the inherited
 * ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace elralin.Application.Requests.AdminRequests;

public class AssignAssessmentRequest : BaseRequestWithValidation
{
    public Guid AssessmentId { get; set; }
    public ICollection<Guid> UserIds { get; set; }
    public ICollection<Guid> TeamIds { get; set; }
    public ICollection<Guid> DepartmentIds { get; set; }
    public ICollection<Guid> LocationIds { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<AssignAssessmentRequestValidator>(this);
    }
}
