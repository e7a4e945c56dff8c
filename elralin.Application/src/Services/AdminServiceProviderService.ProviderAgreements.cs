/*
 * Lists and creates agreements between an organization and a service provider. The listing turns
 * each stored agreement into a display response, using the caller's timezone and date and time
 * formats. It also resolves a signed-document path to a URL that expires after 30 minutes and adds
 * the agreement's media attachments. Creation checks that the provider, organization and template
 * belong to the caller's parent account, fills Body according to the upload mode and sets the
 * status from the draft flag. It then saves the agreement, stores uploaded files as attachments
 * against the saved Id and notifies the compliance dashboard. Both methods report outcomes through
 * ApiResult and turn any exception into a logged server error.
 */
using Microsoft.EntityFrameworkCore;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Domain.Repositories;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Application.Interfaces.common;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using System.Security.Cryptography;
using System.IO;
using elralin.Domain.Entities.OrganizationAggregate;
using Microsoft.AspNetCore.Http;

namespace elralin.Application.Services;

public partial class AdminServiceProviderService : IAdminServiceProviderService, IAppService
{
    /// <summary>
    /// Builds one response per agreement, newest first by CreatedAt. A missing provider and a
    /// provider with no agreements both return NotFound, so success never carries an empty list.
    /// </summary>
    public async Task<ApiResult<List<GetSpAgreementResponse>>> GetServiceProviderAgreementsAsync(Guid serviceProviderId)
    {
        try
        {
            // The session user is reloaded from the database, so a token whose user row no longer
            // exists gets Unauthorized instead of data.
            var userInfo = _currentUser.GetCurrentUser();

            var user = (await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync());
            if (user == null)
            {
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            // These token values shape every timestamp string below; the combined pattern is date,
            // a space, then time, so "yyyy-MM-dd" and "HH:mm" give the pattern "yyyy-MM-dd HH:mm".
            var userTimezone = _jwtToken.ExtractTimezone();
            var userDateFormat = _jwtToken.ExtractDateFormat();
            var userTimeFormat = _jwtToken.ExtractTimeFormat();

            var serviceProvider = (await _context.ServiceProviders.Where(q => q.Id == serviceProviderId).FirstOrDefaultAsync());
            if (serviceProvider == null)
            {
                return ApiResult.ResponseNotFound("No service provider found with the provided ID.");
            }

            var agreementEntity = await _context.Agreements
                .Where(q => q.ServiceProviderId == serviceProviderId)
                .OrderByDescending(q => q.CreatedAt)
                .ToListAsync();

            if (agreementEntity.Count == 0)
            {
                return ApiResult.ResponseNotFound("No agreements found for this service provider.");
            }

            var listResp = new List<GetSpAgreementResponse>();
            foreach (var agreement in agreementEntity)
            {
                var newAgreement = new GetSpAgreementResponse();
                newAgreement.Id = agreement.Id;
                newAgreement.Title = agreement.Title;

                // AssignedAt is only set when an agreement is sent, so for drafts all three
                // assigned fields stay null.
                if (agreement.AssignedAt.HasValue)
                {
                    var localAssignedAt = _timezoneHelper.ConvertToLocalTime(agreement.AssignedAt.Value, userTimezone);
                    newAgreement.AssignedAt = localAssignedAt.ToString($"{userDateFormat} {userTimeFormat}");
                    newAgreement.AssignedAtDate = localAssignedAt.ToString(userDateFormat);
                    newAgreement.AssignedAtTime = localAssignedAt.ToString(userTimeFormat);
                }
                else
                {
                    newAgreement.AssignedAt = null;
                    newAgreement.AssignedAtDate = null;
                    newAgreement.AssignedAtTime = null;
                }

                newAgreement.CategoryName = agreement.AgreementType.GetDisplayName();
                newAgreement.Status = agreement.Status.ToString();

                // Editor-made agreements are labelled "Editor"; the other modes show the enum name
                // as text, such as "Upload" or "LinkAgreement".
                newAgreement.UploadType = (agreement.Type == Shared.Enums.ServiceProviderUploadTypeEnum.Create)
                    ? "Editor"
                    : agreement.Type.ToString();

                // CreatedAt is always present and serves as the upload time, formatted the same
                // three ways as AssignedAt.
                var localUploadedAt = _timezoneHelper.ConvertToLocalTime(agreement.CreatedAt, userTimezone);
                newAgreement.UploadedAt = localUploadedAt.ToString($"{userDateFormat} {userTimeFormat}");
                newAgreement.UploadedAtDate = localUploadedAt.ToString(userDateFormat);
                newAgreement.UploadedAtTime = localUploadedAt.ToString(userTimeFormat);

                // For link agreements Body holds the URL, so it is exposed as LinkUrl and Body
                // itself is not returned.
                if (agreement.Type == Shared.Enums.ServiceProviderUploadTypeEnum.LinkAgreement && !string.IsNullOrWhiteSpace(agreement.Body))
                {
                    newAgreement.LinkUrl = agreement.Body;
                }

                // Only editor agreements return their Body and a signed-agreement URL.
                if (agreement.Type == Shared.Enums.ServiceProviderUploadTypeEnum.Create)
                {
                    newAgreement.Body = agreement.Body;

                    string? signedPdfPath = agreement.SignedAgreementPath;

                    // When no SignedAgreementPath is stored, a Body that looks like a storage path
                    // is treated as the signed file. Such a Body contains '/' and either ends in
                    // .pdf or starts with a known folder prefix. Body is then cleared so the path
                    // is not shown as content. For example, "Signatures/a.pdf" is taken as a path,
                    // but "<p>Terms</p>" stays as Body: it contains '/' yet matches neither the
                    // suffix nor a prefix.
                    if (string.IsNullOrWhiteSpace(signedPdfPath) && !string.IsNullOrWhiteSpace(agreement.Body))
                    {
                        var isPdfPath = agreement.Body.Contains("/") &&
                            (agreement.Body.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ||
                             agreement.Body.StartsWith("Signatures/", StringComparison.OrdinalIgnoreCase) ||
                             agreement.Body.StartsWith("UserSignatures/", StringComparison.OrdinalIgnoreCase) ||
                             agreement.Body.StartsWith("ServiceProviderDocs/", StringComparison.OrdinalIgnoreCase));

                        if (isPdfPath)
                        {
                            signedPdfPath = agreement.Body;
                            newAgreement.Body = null;
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(signedPdfPath))
                    {
                        string? emailToSign = null;

                        // A value that already looks like a Google Cloud Storage signed URL is
                        // passed through unchanged. Any other path gets a fresh URL valid for 30
                        // minutes, and if storage returns any status other than 200, the raw path
                        // is returned instead.
                        if (signedPdfPath.Contains("storage.googleapis.com") || signedPdfPath.Contains("?X-Goog-"))
                        {
                            emailToSign = signedPdfPath;
                        }
                        else
                        {
                            var signedResult = await _fileStorage.GetFileUrlAsync(signedPdfPath, timeOutInMinutes: 30);
                            if (signedResult.Status == 200)
                            {
                                emailToSign = signedResult.Location;
                            }
                            else
                            {
                                emailToSign = signedPdfPath;
                            }
                        }

                        newAgreement.SignedAgreementUrl = emailToSign;
                    }
                    else
                    {
                        newAgreement.SignedAgreementUrl = null;
                    }
                }



                // Attachments are fetched once per agreement, and a null result counts as none.
                // Each FilePath is returned as the Url without signing. ExtensionType drops the
                // dot, so "contract.docx" gives "docx", and a name with no extension gives an
                // empty string.
                var agreementAttachments = await _media.GetAttachmentsForAsync<Agreement>(agreement.Id) ?? new List<Domain.Entities.MediaAttachmentAggregate.MediaAttachment>();

                foreach (var x in agreementAttachments)
                {
                    var fileUrl = x.FilePath;
                    var resultFileName = ExtractFileName(x.FilePath);

                    newAgreement.Attachments.Add(
                        new AgreementAttachmentResponse()
                        {
                            Url = fileUrl,
                            FileName = resultFileName,
                            ExtensionType = Path.GetExtension(resultFileName)?.TrimStart('.') ?? string.Empty
                        });
                }

                listResp.Add(newAgreement);
            }
            return ApiResult.ResponseSuccess(listResp);

        }
        catch (Exception ex)
        {
            // The response text prefers the inner exception's message when there is one, otherwise
            // the outer message.
            _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Creates one agreement for a provider owned by the caller's parent account. An organization
    /// under that same parent must already exist.
    /// </summary>
    public async Task<ApiResult> AddServiceProviderAgreementAsync(Guid serviceProviderId, AddAgreementRequest request)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var user = (await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync());
            if (user == null)
            {
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            // Provider, organization and template lookups are all scoped to parentId, and the new
            // agreement's UserId is parentId rather than the caller's own Id.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            var serviceProvider = (await _context.ServiceProviders.Where(q => q.Id == serviceProviderId && q.UserId == parentId).FirstOrDefaultAsync());
            if (serviceProvider == null)
            {
                return ApiResult.ResponseNotFound("No service provider found with the provided ID.");
            }

            var organization = (await _context.Organizations.Where(query => query.UserId == parentId).FirstOrDefaultAsync());
            if (organization == null)
            {
                return ApiResult.ResponseNotFound("Please add an organization first before creating any agreement!");
            }

            ServiceProviderTemplate? template = null;
            // A template is only checked when TemplateId is given; deleted templates, or those of
            // another parent, give NotFound. Its Body is used only in editor mode.
            if (request.TemplateId.HasValue)
            {
                template = (await _context.ServiceProviderTemplates
                    .Where(t => t.Id == request.TemplateId.Value && t.UserId == parentId && !t.IsDeleted)
                    .FirstOrDefaultAsync());

                if (template == null)
                {
                    return ApiResult.ResponseNotFound("Template not found or you don't have access to it.");
                }
            }

            var newAgreement = new Agreement();
            newAgreement.Title = request.Title;
            newAgreement.Type = request.UploadType;
            newAgreement.AgreementType = request.Type;
            newAgreement.ServiceProviderId = serviceProviderId;
            newAgreement.UserId = parentId;
            newAgreement.RecipientEmail = request.RecipientEmail;

            // In upload mode every non-empty file must be .pdf, .docx or .doc, compared after
            // ToLower, so "Deal.PDF" passes. Null or empty entries are skipped during this check.
            if (request.UploadType == Shared.Enums.ServiceProviderUploadTypeEnum.Upload)
            {
                if (request.UploadFiles == null || !request.UploadFiles.Any())
                {
                    return ApiResult.ResponseBadRequest("At least one file must be provided when uploading an agreement (uploadFiles).");
                }

                var allowedExtensions = new[] { ".pdf", ".docx", ".doc" };
                foreach (var uploadFile in request.UploadFiles)
                {
                    if (uploadFile != null && uploadFile.Length > 0)
                    {
                        var extension = Path.GetExtension(uploadFile.FileName).ToLower();
                        if (!allowedExtensions.Contains(extension))
                        {
                            return ApiResult.ResponseBadRequest($"File type not supported. Only PDF, DOCX, and DOC files are allowed. Invalid: {uploadFile.FileName}");
                        }
                    }
                }

                // Only the first non-empty file goes to storage, named with a new GUID prefix
                // under the configured FilePaths:Signature directory, and its path becomes Body.
                // If every file is empty, firstFile is null and Body stays unset.
                var directory = _configuration["FilePaths:Signature"];
                var firstFile = request.UploadFiles.FirstOrDefault(f => f != null && f.Length > 0);
                if (firstFile != null)
                {
                    var myGuid = Guid.NewGuid();
                    var incomingFilePath = $"{myGuid}_{firstFile.FileName}";
                    var fullFilePath = Path.Combine(directory, incomingFilePath);

                    var resultUpload = await _fileStorage.UploadFileAsync(
                        firstFile,
                        fullFilePath);

                    if (resultUpload.Status == 200)
                    {
                        newAgreement.Body = fullFilePath;
                    }
                    else
                    {
                        return ApiResult.ResponseServerError("Failed to upload the file. Please try again.");
                    }
                }
                newAgreement.Status = Shared.Enums.AgreementStatusEnum.Completed;
            }

            else if (request.UploadType == Shared.Enums.ServiceProviderUploadTypeEnum.LinkAgreement)
            {
                // Link mode requires a non-blank embed link, stored in Body; the listing later
                // exposes it as LinkUrl.
                if (string.IsNullOrWhiteSpace(request.EmbedLink))
                {
                    return ApiResult.ResponseBadRequest("An embed link must be provided when linking to an online agreement.");
                }

                newAgreement.Body = request.EmbedLink;
                newAgreement.Status = Shared.Enums.AgreementStatusEnum.Completed;
            }
            else if (request.UploadType == Shared.Enums.ServiceProviderUploadTypeEnum.Create)
            {
                // Editor-mode Body comes from the request first, then the template, then an empty
                // string, so this mode never fails for missing content.
                if (!string.IsNullOrWhiteSpace(request.Body))
                {
                    newAgreement.Body = request.Body;
                }
                else if (template != null && !string.IsNullOrWhiteSpace(template.Body))
                {
                    newAgreement.Body = template.Body;
                }
                else
                {
                    newAgreement.Body = "";
                }
            }

            // Sender and provider names and company names are copied onto the agreement at
            // creation. SenderName is trimmed so a blank last name leaves no trailing space.
            newAgreement.SenderCompanyName = organization.Name;
            newAgreement.SenderName = $"{user.FirstName} {user.LastName}".Trim();
            newAgreement.ProviderCompanyName = serviceProvider.Name;
            newAgreement.ProviderName = $"{serviceProvider.FirstName} {serviceProvider.LastName}";

            // Drafts of uploads end as Completed, while link and editor drafts become Draft.
            // Non-draft agreements in every mode become Sent, with AssignedAt in UTC, replacing
            // the Completed set earlier for upload and link.
            if (request.IsDraft)
            {
                if (request.UploadType == Shared.Enums.ServiceProviderUploadTypeEnum.Upload)
                {
                    newAgreement.Status = Shared.Enums.AgreementStatusEnum.Completed;
                }
                else
                {
                    newAgreement.Status = Shared.Enums.AgreementStatusEnum.Draft;
                }
            }
            else
            {
                newAgreement.Status = Shared.Enums.AgreementStatusEnum.Sent;
                newAgreement.AssignedAt = DateTime.UtcNow;

                // Only editor agreements raise AgreementAssigned; its recipient is the request's
                // email or, when that is null, the provider's email.
                if (request.UploadType == Shared.Enums.ServiceProviderUploadTypeEnum.Create)
                {
                    var recipientEmail = request.RecipientEmail ?? serviceProvider.Email;
                    newAgreement.AddDomainEvent(new Domain.Entities.ServiceProviderAggregate.AgreementAssigned(newAgreement, recipientEmail));
                }
            }

            // The agreement is saved first, so its row exists before attachments referring to
            // newAgreement.Id are stored.
            _context.Agreements.Add(newAgreement);
            await _context.SaveChangesAsync();

            // Every non-empty file, including the first one already stored as Body, is also saved
            // as a media attachment with a 1-based index; three files get indexes 1, 2 and 3. If
            // one of these calls throws, the agreement is already saved and the caller still
            // receives a server error.
            if (request.UploadType == Shared.Enums.ServiceProviderUploadTypeEnum.Upload && request.UploadFiles != null)
            {
                var index = 1;
                var uploadedFiles = request.UploadFiles.Where(f => f != null && f.Length > 0);
                
                foreach (var uploadedFile in uploadedFiles)
                {
                    await _media.UploadOrReplaceAsync<Agreement>(
                        ownerId: newAgreement.Id,
                        fileBasePath: "Signature",
                        file: uploadedFile,
                        index: index);
                    index++;
                }
            }

            // The compliance dashboard is notified only after the save and all attachment uploads
            // have finished.
            await _complianceDashboardRepository.NotifyComplianceDashboardUpdateAsync();
            return ApiResult.ResponseSuccess($"Your agreement has been successfully created!");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
