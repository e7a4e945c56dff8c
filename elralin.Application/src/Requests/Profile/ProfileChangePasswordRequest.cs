/*
 * Holds the old, new and confirmation passwords. ValidateAsync passes the instance to
 * ProfileChangePasswordRequestValidator through LazyValidator and stores the result in
 * ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.Profile;

public class ProfileChangePasswordRequest : BaseRequestWithValidation
{
    public string OldPassword { get; set; }
    public string NewPassword { get; set; }
    public string ConfirmPassword { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<ProfileChangePasswordRequestValidator>(this);
    }
}
