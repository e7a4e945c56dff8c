/*
 * Lets an admin edit, delete and resend service-provider agreements and list service-provider
 * categories, always scoped to the parent account that the current user resolves to. Each method
 * loads the caller from the database, gets the parent id from the extract-parent helper, and then
 * only finds agreements, providers and categories whose UserId matches that parent. Update and
 * resend change tracked entities, attach an AgreementAssigned domain event where needed, save, and
 * then notify the compliance dashboard. Every method catches all exceptions and turns them into a
 * server-error result.
 */
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Domain.Repositories;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Result;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace elralin.Application.Services
{
    public partial class AdminServiceProviderService : IAdminServiceProviderService, IAppService
    {
        /// <summary>
        /// Updates an existing agreement owned by the current user's parent account; a non-draft
        /// save also marks it assigned and may queue an assignment event.
        /// </summary>
        public async Task<ApiResult> UpdateAgreementAsync(UpdateAgreementRequest request)
        {
            // Any exception below, including a missing config path or a failed database save, is
            // logged and returned as a server error rather than thrown.
            try
            {
                // CURRENT USER
                var userInfo = _currentUser.GetCurrentUser();
                // The token's user id must still exist in the database; otherwise the call is
                // treated as having no session.
                var user = await _context.Users
                    .Where(query => query.Id == userInfo.Id)
                    .FirstOrDefaultAsync();
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // Every later lookup uses this parent id, so a sub-user acts on the parent
                // account's organisation, providers and agreements.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // ORGANIZATION
                var organization = await _context.Organizations
                    .Where(query => query.UserId == parentId).FirstOrDefaultAsync();
                // The organisation is required because its name is copied onto the agreement as
                // the sender company below.
                if (organization == null) return ApiResult.ResponseNotFound("Please add an organization first before assigning any agreement!");

                // The target provider must also belong to the same parent, so an agreement can
                // only be pointed at that account's own providers.
                var provider = await _context.ServiceProviders.Where(q => q.Id == request.ServiceProviderId && q.UserId == parentId).FirstOrDefaultAsync();
                if (provider == null) return ApiResult.ResponseNotFound("No such provider found on the server!");

                // Agreements are owned by the organisation's parent id, so they are looked up by
                // the parent id rather than the caller's own user id.
                var agreement = await _context.Agreements.Where(q => q.UserId == parentId && q.Id == request.Id).Include(q => q.ServiceProvider).FirstOrDefaultAsync();

                if (agreement == null) return ApiResult.ResponseNotFound("No such agreement found on the server!");

                agreement.Title = request.Title;
                agreement.Type = request.UploadType;
                agreement.AgreementType = request.Type;
                agreement.RecipientEmail = request.RecipientEmail;
                // For Create the body holds the agreement text, and a null body becomes an empty
                // string; for Upload with no PDF sent, Body keeps its existing file path.
                if (request.UploadType == ServiceProviderUploadTypeEnum.Create) agreement.Body = request.Body ?? "";
                else if (request.UploadType == ServiceProviderUploadTypeEnum.Upload && request.PdfFile != null)
                {
                    // UPLOAD PDF
                    var agreementFolder = _configuration["FilePaths:Signature"];
                    // The GUID prefix keeps two uploads with the same client file name from
                    // overwriting each other, and only the last path segment of the client name is
                    // kept.
                    var fileName = $"{Guid.NewGuid()}_{Path.GetFileName(request.PdfFile.FileName)}";
                    // PDFs are stored under the FilePaths:Signature folder; if that key is
                    // missing, Path.Combine throws and the catch block returns a server error.
                    var fullFilePath = Path.Combine(agreementFolder!, fileName);
                    var result = await _fileStorage.UploadFileAsync(request.PdfFile, fullFilePath);
                    // Body only changes when the upload reports status 200; a failed upload fails
                    // the request and nothing is saved.
                    if (result.Status == 200)
                    {
                        agreement.Body = fullFilePath;
                    }
                    else
                    {
                        return ApiResult.ResponseServerError("Failed to upload the file. Please try again.");
                    }
                }

                // This is the provider checked above, so the agreement can be moved to another
                // provider that the parent owns.
                agreement.ServiceProviderId = request.ServiceProviderId;

                // A draft gets Draft status whatever the upload type, and no assignment event is
                // attached.
                if (request.IsDraft)
                {
                    if (request.UploadType == ServiceProviderUploadTypeEnum.Upload)
                        agreement.Status = AgreementStatusEnum.Draft;
                    else agreement.Status = AgreementStatusEnum.Draft;
                }
                else
                {
                    // A non-draft save marks the agreement Sent, but only Create agreements get an
                    // AssignmentAssigned event here; an uploaded PDF becomes Sent with no event.
                    agreement.Status = AgreementStatusEnum.Sent;
                    if (request.UploadType == ServiceProviderUploadTypeEnum.Create)
                    {
                        // Only null falls back to the provider's email; an empty string is kept as
                        // the recipient.
                        var recipientEmail = request.RecipientEmail ?? provider.Email;
                        agreement.AddDomainEvent(new AgreementAssigned(agreement, recipientEmail));
                    }
                }

                // Sender and provider names are copied onto the agreement on every update, so
                // later renames of the organisation, user or provider show only after the next
                // update.
                agreement.SenderCompanyName = organization.Name;
                // Trim removes the extra space when one name part is empty, for example "Ann" with
                // an empty last name gives "Ann".
                agreement.SenderName = $"{user.FirstName} {user.LastName}".Trim();

                agreement.ProviderCompanyName = provider.Name;
                agreement.ProviderName = $"{provider.FirstName} {provider.LastName}";

                // The existing signature and its signed-at time change only when a new signature
                // file is sent and its upload succeeds.
                if (request.SenderSignature != null)
                {
                    var agreementFolder = _configuration["FilePaths:Signature"];
                    var fileName = $"{Guid.NewGuid()}_{Path.GetFileName(request.SenderSignature.FileName)}";
                    var fullFilePath = Path.Combine(agreementFolder!, fileName);
                    var result = await _fileStorage.UploadFileAsync(request.SenderSignature, fullFilePath);
                    // As with the PDF, a failed signature upload fails the request and nothing is
                    // saved.
                    if (result.Status == 200)
                    {
                        agreement.SenderSignature = fullFilePath;
                        agreement.SenderSignedAt = request.SenderSignedAt;
                    }
                    else
                    {
                        return ApiResult.ResponseServerError("Failed to upload the file. Please try again.");
                    }
                }

                // The save comes before the dashboard notification, so the notification follows
                // the stored state; drafts also trigger it.
                await _context.SaveChangesAsync();
                await _complianceDashboardRepository.NotifyComplianceDashboardUpdateAsync();

                if (request.IsDraft) return ApiResult.ResponseSuccess("Your agreement has been successfully saved as draft!");

                return ApiResult.ResponseSuccess("Congrats! You have successfully updated & assigned agreement to the selected provider.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
                // The inner exception's message is preferred because wrapped errors, such as a
                // failed database update, carry the useful detail there.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Deletes an agreement owned by the caller's parent account; unlike update and resend, it
        /// does not notify the compliance dashboard.
        /// </summary>
        public async Task<ApiResult> DeleteAgreementAsync(Guid id)
        {
            try
            {
                // CURRENT USER
                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users
                    .Where(query => query.Id == userInfo.Id)
                    .FirstOrDefaultAsync();
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // PARENT ID
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Same ownership rule as the update: agreements are owned by the organisation's
                // parent id.
                var agreement = await _context.Agreements.Where(q => q.UserId == parentId && q.Id == id).Include(q => q.ServiceProvider).FirstOrDefaultAsync();
                if (agreement == null) return ApiResult.ResponseNotFound("No such agreement found on the server!");

                // Only the agreement is removed explicitly; what happens to related rows depends
                // on the model's delete configuration.
                _context.Agreements.Remove(agreement);

                await _context.SaveChangesAsync();

                return ApiResult.ResponseSuccess("Congrats! You have successfully deleted the agreement.");

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Re-attaches an AgreementAssigned event for an existing agreement and leaves its status
        /// and recipient fields unchanged, so it runs for drafts too.
        /// </summary>
        public async Task<ApiResult> ResendAgreementAsync(Guid id)
        {
            try
            {
                // CURRENT USER
                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users
                    .Where(query => query.Id == userInfo.Id)
                    .FirstOrDefaultAsync();
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // PARENT ID
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var agreement = await _context.Agreements
                .Where(q => q.UserId == parentId && q.Id == id)
                .Include(q => q.ServiceProvider).FirstOrDefaultAsync();
                if (agreement == null) return ApiResult.ResponseNotFound("No such agreement found on the server!");

                // This lookup is not filtered by parent id because the agreement it comes from was
                // already filtered that way.
                var provider = await _context.ServiceProviders.Where(q => q.Id == agreement.ServiceProviderId).FirstOrDefaultAsync();
                if (provider == null) return ApiResult.ResponseNotFound("No such service provider found on the server!");

                // The event goes to the provider's current email, not to the agreement's stored
                // RecipientEmail.
                agreement.AddDomainEvent(new AgreementAssigned(agreement, provider.Email));
                // Setting UpdatedAt marks the agreement as modified, so the save has a change to
                // write along with the attached event.
                agreement.UpdatedAt = DateTime.UtcNow;
                await _context.SaveChangesAsync();
                await _complianceDashboardRepository.NotifyComplianceDashboardUpdateAsync();
                return ApiResult.ResponseSuccess("Congrats! You have successfully resent the agreement to the provider.");

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }


        /// <summary>
        /// Lists the parent account's provider categories, with creation times shown in the
        /// caller's own timezone and date and time formats.
        /// </summary>
        public async Task<ApiResult<List<GetCategoryResponse>>> GetAllCategoriesAsync()
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users
                    .Where(query => query.Id == userInfo.Id)
                    .FirstOrDefaultAsync();
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // PARENT ID
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Timezone and formats come from the caller's token, not from the database user
                // loaded above.
                var userTimezone = _jwtToken.ExtractTimezone();
                var userDateFormat = _jwtToken.ExtractDateFormat();
                var userTimeFormat = _jwtToken.ExtractTimeFormat();

                // The rows are loaded first; the timezone conversion and formatting then run in
                // memory for each category.
                var data = (await _context.ServiceProviderCategories
                    .Where(c => c.UserId == parentId)
                    .Include(c => c.CreatedBy)
                    .ToListAsync())
                    .Select(c =>
                    {
                        var createdAtLocal = _timezoneHelper.ConvertToLocalTime(c.CreatedAt, userTimezone);

                        return new GetCategoryResponse
                        {
                            Id = c.Id,
                            Title = c.Title,
                            CreatedAt = createdAtLocal.ToString($"{userDateFormat} {userTimeFormat}"),
                            CreatedAtDate = createdAtLocal.ToString(userDateFormat),
                            CreatedAtTime = createdAtLocal.ToString(userTimeFormat),
                            CreatedBy = $"{c.CreatedBy.FirstName} {c.CreatedBy.LastName}".Trim()
                        };
                    }).ToList();

                // An empty list is reported as not found rather than as success with no items.
                if (!data.Any()) return ApiResult.ResponseNotFound("No such categories found on the server!");

                return ApiResult.ResponseSuccess(data);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
