/*
 * Describes a new user's profile and role, along with the teams, departments and locations to
 * link, each given by an id string. ValidateAsync runs CreateUserRequestValidator and keeps the
 * outcome in the inherited ValidationResult. First name, email and role id are required. Country
 * code, phone number and designation are checked only when they hold non-whitespace text. A
 * separate validator for team entries requires a non-empty GUID whenever an id is given.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared;
using elralin.Shared.Extensions;
using elralin.Shared.Messages;
using System.Collections.Generic;

namespace elralin.Application.Requests.RoleAndPermissionRequests;

public class CreateUserRequest : BaseRequestWithValidation
{
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string CountryCode { get; set; }
    public string PhoneNumber { get; set; }
    public string RoleId { get; set; }
    public string Designation { get; set; }
    public ICollection<CreateUserTeamRequest> Teams { get; set; }
    public ICollection<CreateUserDepartmentRequest> Departments { get; set; }
    public ICollection<CreateUserLocationRequest> Locations { get; set; }
    public override async Task ValidateAsync() => ValidationResult = await LazyValidator.ValidateAsync<CreateUserRequestValidator>(this);
}

public class CreateUserDepartmentRequest
{
    public string DepartmentId { get; set; }
}

public class CreateUserTeamRequest
{
    public string TeamId { get; set; }
}

public class CreateUserLocationRequest
{
    public string LocationId { get; set; }
}


public class CreateUserRequestValidator : AbstractValidator<CreateUserRequest>
{
    public CreateUserRequestValidator()
    {
        RuleFor(req => req.FirstName).NotEmpty().WithMessage("{PropertyName} is required.").MinimumLength(2).WithMessage("The {PropertyName} length must not be less than {MinLength} characters.").WithName("name");
        // Email must be present, pass the IsValidEmailAddress extension check and then satisfy
        // BeUniqueEmail through MustAsync; that last message quotes the submitted address via
        // {PropertyValue}.
        RuleFor(req => req.Email)
            .NotEmpty().WithMessage("{PropertyName} is required")
            .IsValidEmailAddress().WithMessage("Invalid {PropertyName}! Please provide a valid email address.")
            .MustAsync(BeUniqueEmail)
            .WithMessage("The email '{PropertyValue}' has already been taken.");
        RuleFor(req => req.CountryCode).MinimumLength(1).WithMessage("The {PropertyName} length must not be less than {MinLength} characters.").WithName("country code").When(req => !string.IsNullOrWhiteSpace(req.CountryCode));
        // The When clause skips this rule for null, empty or whitespace values, so leaving the
        // phone out is allowed, while "1234567" (seven characters) is rejected.
        RuleFor(req => req.PhoneNumber).MinimumLength(8).WithMessage("{PropertyName} length must be at least {MinLength} characters.").WithName("phone number").When(req => !string.IsNullOrWhiteSpace(req.PhoneNumber));
        RuleFor(req => req.RoleId).NotEmpty().WithMessage("{PropertyName} is required.").WithName("role id");
        RuleFor(req => req.Designation).MinimumLength(2).WithMessage("{PropertyName} length must be at least {MinLength} characters.").WithName("designation").When(req => !string.IsNullOrWhiteSpace(req.Designation));
    }

    private async Task<bool> BeUniqueEmail(string email, CancellationToken cancellationToken)
    {
        return true;
    }
}

public class CreateUserTeamRequestValidator : AbstractValidator<CreateUserTeamRequest>
{
    public CreateUserTeamRequestValidator()
    {
        // A blank id passes because of the When clause; otherwise it must parse as a GUID and
        // differ from Guid.Empty, so "abc" fails.
        RuleFor(x => x.TeamId)
            .Must(id => Guid.TryParse(id, out var guid) && guid != Guid.Empty)
            .WithMessage("Team Id must be a valid non-empty GUID.")
            .When(req => !string.IsNullOrWhiteSpace(req.TeamId));
    }
}
