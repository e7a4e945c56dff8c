/*
 * Creates a new agreement between the current user's parent account and one of its service
 * providers, and returns an ApiResult instead of throwing. The method checks that the session user
 * exists, resolves the parent id, and loads the provider, organization and optional template, all
 * scoped to that parent. It fills the agreement body from a template, the request text or an
 * uploaded PDF, then sets draft or sent status and copies sender and provider names. It can also
 * upload a sender signature. Only after every lookup and upload succeeds is the agreement saved
 * and the compliance dashboard notified.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using elralin.Application.Requests;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Domain.Repositories;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Extensions.Logging;
namespace elralin.Application.Services
{
    public partial class AdminServiceProviderService : IAdminServiceProviderService, IAppService
    {
        public async Task<ApiResult> CreateAgreementAsync(CreateAgreementRequest request)
        {
            try
            {
                // The session identity is checked against the Users table, so a token for a user
                // with no row gets an unauthorized result before anything else runs.
                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();

                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // Every later lookup and the new agreement's UserId use this parent id, not the
                // caller's own id, so sub-users act on their parent's data.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Filtering on both id and parent id means a provider owned by another account is
                // reported as not found rather than exposed.
                var provider = await _context.ServiceProviders.Where(q => q.Id == request.ServiceProviderId && q.UserId == parentId).FirstOrDefaultAsync();

                if (provider == null)
                {
                    return ApiResult.ResponseNotFound("No such provider found on the server!");
                }

                var organization = await _context.Organizations.Where(query => query.UserId == parentId).FirstOrDefaultAsync();

                if (organization == null)
                {
                    return ApiResult.ResponseNotFound("Please add an organization first before assigning any agreement!");
                }

                // The template stays null when no TemplateId is sent. A supplied id that is
                // missing, soft-deleted or owned by another account stops the request.
                ServiceProviderTemplate? template = null;
                if (request.TemplateId.HasValue)
                {
                    template = await _context.ServiceProviderTemplates
                        .Where(t => t.Id == request.TemplateId.Value && t.UserId == parentId && !t.IsDeleted)
                        .FirstOrDefaultAsync();
                    if (template == null)
                    {
                        return ApiResult.ResponseNotFound("Template not found or you don't have access to it.");
                    }
                }

                var newAgreement = new Agreement()
                {                    
                    Title = request.Title,
                    Type = request.UploadType,
                    AgreementType = request.Type,
                    RecipientEmail = request.RecipientEmail
                };

                // The upload type decides where Body comes from. For any other upload type, and
                // for Upload with no PDF attached, Body is left unset.
                if (request.UploadType == Shared.Enums.ServiceProviderUploadTypeEnum.Create)
                {
                    // A template body takes precedence over request.Body, but only when it has
                    // non-whitespace text. Otherwise the request body is used, and null becomes an
                    // empty string.
                    if (template != null && !string.IsNullOrWhiteSpace(template.Body))
                    {
                        newAgreement.Body = template.Body;
                    }
                    else
                    {
                        newAgreement.Body = request.Body ?? "";
                    }
                }
                else if(request.UploadType == Shared.Enums.ServiceProviderUploadTypeEnum.Upload)
                {
                    if(request.PdfFile != null)
                    {
                        var file = _configuration["FilePaths:Signature"];
                        // The GUID prefix keeps same-named uploads apart. For example,
                        // "contract.pdf" becomes "<guid>_contract.pdf" under the configured
                        // signature folder.
                        var uniqeFileName = Guid.NewGuid().ToString() + "_" + request.PdfFile.FileName;
                        var fullFilePath = Path.Combine(file, uniqeFileName);

                        var fileUpload = await _fileStorage.UploadFileAsync(request.PdfFile, fullFilePath);

                        // For uploaded agreements, Body holds the storage path rather than text.
                        // That path is only kept when storage reports status 200.
                        if (fileUpload.Status == 200)
                        {
                            newAgreement.Body = fullFilePath;
                        }
                        else
                        {
                            return ApiResult.ResponseServerError("Unable to upload the agreement file. Please try again.");
                        }
                    }
                }                

                //set other agreement properties
                newAgreement.ServiceProviderId = request.ServiceProviderId;
                newAgreement.UserId = parentId;    


                //set agreement status

                if(request.IsDraft)
                {
                    if (request.UploadType == Shared.Enums.ServiceProviderUploadTypeEnum.Upload)
                    {
                        newAgreement.Status = Shared.Enums.AgreementStatusEnum.Draft;
                    }
                    else
                    {
                        newAgreement.Status = Shared.Enums.AgreementStatusEnum.Draft;
                    }
                    
                }
                else
                {
                    // Non-draft agreements are stamped as sent with the current UTC time.
                    newAgreement.Status = Shared.Enums.AgreementStatusEnum.Sent;
                    newAgreement.AssignedAt = DateTime.UtcNow;

                    if (request.UploadType == Shared.Enums.ServiceProviderUploadTypeEnum.Create)
                    {
                        // The AgreementAssigned domain event is raised only for created
                        // agreements. The null-coalescing falls back to the provider's email only
                        // when RecipientEmail is null, not when it is empty.
                        string recipientEmail = request.RecipientEmail ?? provider.Email;
                        newAgreement.AddDomainEvent(new AgreementAssigned(newAgreement, recipientEmail));
                    }
                }               

                //set agreement company details
                newAgreement.SenderCompanyName = organization.Name;
                // Trim drops the joining space when one name part is empty, e.g. "Ana" and "" give
                // "Ana".
                newAgreement.SenderName = $"{user.FirstName} {user.LastName}".Trim();
                newAgreement.ProviderCompanyName = provider.Name;
                newAgreement.ProviderName = $"{provider.FirstName} {provider.LastName}";

                // The sender signature is optional. SenderSignedAt is copied only when the
                // signature upload returns 200, and a failed upload aborts before anything is
                // saved.
                if (request.SenderSignature != null)
                {
                    var signatureFile = _configuration["FilePaths:Signature"];
                    var signatureUniqeFileName = Guid.NewGuid().ToString() + "_" + request.SenderSignature.FileName;
                    var signatureFullFilePath = Path.Combine(signatureFile, signatureUniqeFileName);

                    var signatureFileUpload = await _fileStorage.UploadFileAsync(request.SenderSignature, signatureFullFilePath);

                    if (signatureFileUpload.Status == 200)
                    {
                        newAgreement.SenderSignature = signatureFullFilePath;
                        newAgreement.SenderSignedAt = request.SenderSignedAt;
                    }
                    else
                    {
                        return ApiResult.ResponseServerError("Unable to upload the sender signature. Please try again.");
                    }
                }


                // The agreement is saved only once, after all lookups and uploads, and the
                // dashboard notification follows a successful save.
                _context.Agreements.Add(newAgreement);
                await _context.SaveChangesAsync();
                await _complianceDashboardRepository.NotifyComplianceDashboardUpdateAsync();                

                if(request.IsDraft)
                {
                    return ApiResult.ResponseSuccess("Your agreement has been successfully saved as draft!");
                }
                else
                {
                    return ApiResult.ResponseSuccess("Congrats! You have successfully assigned agreement to the selected provider.");
                }
            }
            catch (Exception ex)
            {

                // Any exception is logged and turned into a server-error result carrying the inner
                // exception's message when one exists.
                _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
