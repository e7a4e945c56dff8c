/*
 * Creates, reads and updates the one organization record tied to the account returned by
 * extractParent.GetParentIdAsync for the signed-in user. Each method follows the same path: it
 * gets the current user from the token, confirms that user still exists in Users, resolves the
 * parent Id, and looks up the organization whose UserId equals that parent Id. The organization
 * image is stored through the media service under the "OrganizationImages" folder, keyed by the
 * organization's Id. Every method catches all exceptions, logs them and returns them as a
 * server-error ApiResult instead of throwing.
 */
using AutoMapper;
using Google.Cloud.Storage.V1;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices;

/// <summary>
/// All three methods work through the same injected DatabaseContext, so entities loaded in one call
/// stay tracked until that call's SaveChangesAsync writes them.
/// </summary>
public class OrganizationService(IDateTimeService dateTimeService, IHashService hashService,
    ITokenClaimsService tokenClaimsService, ICurrentUserProvider currentUser, DatabaseContext context,
    IConfiguration configuration, IFileStorageService fileStorage, IMapper mapper,
    IMediaAttachmentUploadService media, IExtractParentService extractParent,
    ILogger<OrganizationService> logger) : IOrganizationService, IAppService
{
    #region Create organization
    /// <summary>
    /// Validates the request, enforces one organization per parent account, inserts the row, then
    /// uploads the optional image. The returned result carries only a message, never an
    /// OrganizationDetailResponse.
    /// </summary>
    public async Task<ApiResult<OrganizationDetailResponse>> CreateOrganizationAsync(CreateOrganizationRequest request)
    {
        try
        {
            // Validation runs before any database access, so an invalid request returns BadRequest
            // with the validator's error list and touches nothing.
            await request.ValidateAsync();
            if (!request.IsValid) return ApiResult<OrganizationDetailResponse>.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

            CurrentUser userInfo = currentUser.GetCurrentUser();

            // Check if user exists
            var existingUser = await context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
            // A token whose user Id no longer matches a Users row is treated as having no session
            // and gets Unauthorized.
            if (existingUser == null)
                return ApiResult<OrganizationDetailResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            // Find the parent Id.
            Guid parentId = await extractParent.GetParentIdAsync(userInfo.Id);

            // Check if organization already exists for this user
            var existingOrganization = await context.Organizations.Where(query => query.UserId == parentId).FirstOrDefaultAsync();
            // The duplicate check is keyed on the parent Id, not the caller, so any user who
            // resolves to the same parent gets Conflict once that parent has an organization.
            if (existingOrganization != null)
                return ApiResult<OrganizationDetailResponse>.ResponseConflict("Organization already exists! You cannot add more than one organization.");

            // UserId is set to the parent Id. A user whose parent is P therefore creates an
            // organization owned by P.
            var newOrganization = new Organization
            {
                Name = request.Name,
                NumberOfEmployees = request.NumberOfEmployees,
                UserId = parentId
            };

            // Optional fields - only set if provided
            if (!string.IsNullOrWhiteSpace(request.Email)) newOrganization.Email = request.Email;
            // Blank or whitespace-only strings count as absent and leave the property at its
            // default. The nullable Industry and FoundedDate fields are checked with HasValue
            // instead.
            if (!string.IsNullOrWhiteSpace(request.PhoneNumber)) newOrganization.PhoneNumber = request.PhoneNumber;
            if (!string.IsNullOrWhiteSpace(request.CountryCode)) newOrganization.CountryCode = request.CountryCode;
            if (request.Industry.HasValue) newOrganization.Industry = request.Industry;
            if (!string.IsNullOrWhiteSpace(request.IndustryOtherText)) newOrganization.IndustryOtherText = request.IndustryOtherText;
            if (!string.IsNullOrWhiteSpace(request.RegistrationNumber)) newOrganization.RegistrationNumber = request.RegistrationNumber;
            if (!string.IsNullOrWhiteSpace(request.LegalType)) newOrganization.LegalType = request.LegalType;
            if (request.FoundedDate.HasValue) newOrganization.FoundedDate = request.FoundedDate;
            if (!string.IsNullOrWhiteSpace(request.Timezone)) newOrganization.Timezone = request.Timezone;
            if (!string.IsNullOrWhiteSpace(request.Currency)) newOrganization.Currency = request.Currency;
            if (!string.IsNullOrWhiteSpace(request.Website)) newOrganization.Website = request.Website;
            if (!string.IsNullOrWhiteSpace(request.LinkedIn)) newOrganization.LinkedIn = request.LinkedIn;
            if (!string.IsNullOrWhiteSpace(request.Facebook)) newOrganization.Facebook = request.Facebook;
            if (!string.IsNullOrWhiteSpace(request.Instagram)) newOrganization.Instagram = request.Instagram;
            if (!string.IsNullOrWhiteSpace(request.Description)) newOrganization.Description = request.Description;
            if (!string.IsNullOrWhiteSpace(request.AdministratorName)) newOrganization.AdministratorName = request.AdministratorName;
            if (!string.IsNullOrWhiteSpace(request.Designation)) newOrganization.Designation = request.Designation;
            if (!string.IsNullOrWhiteSpace(request.Address)) newOrganization.Address = request.Address;
            if (!string.IsNullOrWhiteSpace(request.City)) newOrganization.City = request.City;
            if (!string.IsNullOrWhiteSpace(request.State)) newOrganization.State = request.State;
            if (!string.IsNullOrWhiteSpace(request.ZipCode)) newOrganization.ZipCode = request.ZipCode;
            if (!string.IsNullOrWhiteSpace(request.Country)) newOrganization.Country = request.Country;

            // The organization is saved before the image upload. A failed upload therefore leaves
            // the organization in place, and the method still reports success, only with a warning
            // message.
            context.Organizations.Add(newOrganization);
            await context.SaveChangesAsync();

            // With no image, the success message includes the new organization's name.
            if (request.OrganizationImage == null)
                return ApiResult<OrganizationDetailResponse>.ResponseSuccess("You have successfully created an organization '" + newOrganization.Name + "'!");

            // Upload or replace the organization image
            bool isAttachmentUpdated = await media.UploadOrReplaceAsync<Organization>(newOrganization.Id, "OrganizationImages", request.OrganizationImage, 1);

            // If file upload failed, then send warning alert
            if (!isAttachmentUpdated)
                return ApiResult<OrganizationDetailResponse>.ResponseSuccess("Organization created successfully, but failed to upload organization image!");

            // This is reached only when UploadOrReplaceAsync returned true.
            return ApiResult<OrganizationDetailResponse>.ResponseSuccess("Organization created successfully!");
        }
        catch (Exception ex)
        {
            // The full exception goes to the log. The caller gets the inner exception's message
            // when there is one, for example the database error wrapped inside an EF
            // DbUpdateException, and otherwise the outer message.
            logger.LogError(ex, "Error in OrganizationService: {Message}", ex.Message);
            return ApiResult<OrganizationDetailResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
    #endregion

    #region Get organization by Id
    /// <summary>
    /// Takes no Id. The organization is found through the current user's parent Id, so a caller can
    /// only read the organization of its own parent account.
    /// </summary>
    public async Task<ApiResult<OrganizationDetailResponse>> GetOrganizationByIdAsync()
    {
        try
        {
            CurrentUser userInfo = currentUser.GetCurrentUser();

            // Check if user exists
            var existingUser = await context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
            if (existingUser == null)
                return ApiResult<OrganizationDetailResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            // Find the parent Id.
            Guid parentId = await extractParent.GetParentIdAsync(userInfo.Id);

            // Find the organization for this user
            var organization = await context.Organizations.Where(query => query.UserId == parentId)
                .Include(q => q.User)
                .FirstOrDefaultAsync();

            // A valid user whose parent has no organization yet gets NotFound rather than an empty
            // response.
            if (organization == null)
                return ApiResult<OrganizationDetailResponse>.ResponseNotFound("No organization found against the authenticated user!");

            // Convert organization -> response OrganizationDetailResponse
            OrganizationDetailResponse orgResponse = mapper.Map<OrganizationDetailResponse>(organization);

            // Optional: get organization image and assign
            var orgImage = await media.GetAttachmentForAsync<Organization>(organization.Id);
            // The image path comes from the stored attachment's FilePath. When there is no
            // attachment, OrganizationImage keeps whatever the mapper produced.
            if (orgImage != null)
                orgResponse.OrganizationImage = orgImage.FilePath;

            // The response object is wrapped as data here, unlike create and update, which return
            // only messages.
            return ApiResult<OrganizationDetailResponse>.ResponseSuccess(orgResponse);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error in OrganizationService: {Message}", ex.Message);
            return ApiResult<OrganizationDetailResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
    #endregion

    #region Update organization
    /// <summary>
    /// Replaces the organization's fields with the request's values, updates the parent user's
    /// profile fields and optionally replaces the image, then saves everything in one
    /// SaveChangesAsync.
    /// </summary>
    public async Task<ApiResult<OrganizationDetailResponse>> UpdateOrganizationAsync(UpdateOrganizationRequest request)
    {
        try
        {
            // Validation again comes before any lookup, so a bad request never loads or changes
            // tracked entities.
            await request.ValidateAsync();
            if (!request.IsValid)
                return ApiResult<OrganizationDetailResponse>.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

            CurrentUser userInfo = currentUser.GetCurrentUser();

            var existingUser = await context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
            if (existingUser == null)
                return ApiResult<OrganizationDetailResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            // Find the parent Id.
            Guid parentId = await extractParent.GetParentIdAsync(userInfo.Id);

            // Find the organization for this user
            var organization = await context.Organizations
                .Where(query => query.UserId == parentId)
                .FirstOrDefaultAsync();

            if (organization == null)
                return ApiResult<OrganizationDetailResponse>.ResponseNotFound("No organization found against the authenticated user!");

            // Update fields from request
            organization.Name = request.Name;
            // Unlike create, update overwrites every field. A blank or whitespace-only value
            // clears it to null, so a Website of "  " becomes null, and omitted fields are cleared
            // as well.
            organization.NumberOfEmployees = !string.IsNullOrWhiteSpace(request.NumberOfEmployees) ? request.NumberOfEmployees : null;
            organization.Email = !string.IsNullOrWhiteSpace(request.Email) ? request.Email : null;
            organization.PhoneNumber = !string.IsNullOrWhiteSpace(request.PhoneNumber) ? request.PhoneNumber : null;
            organization.CountryCode = !string.IsNullOrWhiteSpace(request.CountryCode) ? request.CountryCode : null;
            // Industry is copied as is, so a null Industry in the request clears the stored value.
            organization.Industry = request.Industry;
            organization.IndustryOtherText = !string.IsNullOrWhiteSpace(request.IndustryOtherText) ? request.IndustryOtherText : null;
            organization.RegistrationNumber = !string.IsNullOrWhiteSpace(request.RegistrationNumber) ? request.RegistrationNumber : null;
            organization.AdministratorName = !string.IsNullOrWhiteSpace(request.AdministratorName) ? request.AdministratorName : null;
            organization.LegalType = !string.IsNullOrWhiteSpace(request.LegalType) ? request.LegalType : null;
            organization.FoundedDate = request.FoundedDate ?? null;
            organization.Timezone = !string.IsNullOrWhiteSpace(request.Timezone) ? request.Timezone : null;
            organization.Currency = !string.IsNullOrWhiteSpace(request.Currency) ? request.Currency : null;
            organization.Website = !string.IsNullOrWhiteSpace(request.Website) ? request.Website : null;
            organization.LinkedIn = !string.IsNullOrWhiteSpace(request.LinkedIn) ? request.LinkedIn : null;
            organization.Facebook = !string.IsNullOrWhiteSpace(request.Facebook) ? request.Facebook : null;
            organization.Instagram = !string.IsNullOrWhiteSpace(request.Instagram) ? request.Instagram : null;
            organization.Description = !string.IsNullOrWhiteSpace(request.Description) ? request.Description : null;
            organization.Designation = !string.IsNullOrWhiteSpace(request.Designation) ? request.Designation : null;
            organization.Address = !string.IsNullOrWhiteSpace(request.Address) ? request.Address : null;
            organization.City = !string.IsNullOrWhiteSpace(request.City) ? request.City : null;
            organization.State = !string.IsNullOrWhiteSpace(request.State) ? request.State : null;
            organization.ZipCode = !string.IsNullOrWhiteSpace(request.ZipCode) ? request.ZipCode : null;
            organization.Country = !string.IsNullOrWhiteSpace(request.Country) ? request.Country : null;

            // Upload or replace the organization profile image
            if (request.OrganizationImage != null)
            {
                // The upload runs before SaveChangesAsync. If it fails, the method returns
                // Conflict and the field changes made above are not saved by this call.
                var isAttachmentUpdated =
                    await media.UploadOrReplaceAsync<Organization>(organization.Id, "OrganizationImages",
                    request.OrganizationImage, 1);

                // If file upload failed, then send warning alert
                if (!isAttachmentUpdated)
                {
                    // A failed image upload is reported as Conflict here, while in create it only
                    // changes the success message.
                    return ApiResult<OrganizationDetailResponse>.ResponseConflict(
                        "Unable to update your profile image. Please upload a valid image file and try again.");
                }
            }

            // Update user fields
            var user = await context.Users
                .Where(q => q.Id == parentId)
                .FirstOrDefaultAsync();

            // The user row is looked up by the parent Id, so these profile fields change on the
            // parent account, not on the caller when the two differ. If no such user exists, this
            // step is skipped and the organization changes are still saved.
            if (user != null)
            {
                // These user fields are copied directly, without the blank-to-null conversion
                // applied to the organization fields.
                user.FirstName = request.UserFirstName;
                user.LastName = request.UserLastName;
                user.JobTitle = request.UserJobTitle;
                user.CountryCode = request.UserCountryCode;
                user.PhoneNumber = request.UserPhoneNumber;
            }

            // This single save writes the tracked organization and user changes together.
            await context.SaveChangesAsync();

            // The success message uses the organization name just assigned from the request.
            return ApiResult<OrganizationDetailResponse>.ResponseSuccess(
                    "You have successfully updated organization '" + organization.Name + "'!");
        }
        catch (Exception ex)
        {
            // Same error handling as create: the full exception is logged, and the inner or outer
            // message is returned as a server error.
            logger.LogError(ex, "Error in OrganizationService: {Message}", ex.Message);
            return ApiResult<OrganizationDetailResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
    #endregion
}
