/*
 * Loads one agreement for an admin view and turns it into a detail response with time-limited file
 * links. The method first checks, in order, that the current user exists, that the parent account
 * has an organization, and that the given provider exists, and returns an unauthorized or
 * not-found result before the agreement is read. It then copies the agreement's fields and asks
 * _fileStorage for 30-minute URLs for the PDF and for both signatures. Any exception is logged and
 * returned as a server-error result.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Responses;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Result;

namespace elralin.Application.Services;

public partial class AdminServiceProviderService : IAdminServiceProviderService, IAppService
{
    /// <summary>
    /// The id selects the agreement; spId is only checked for existence and does not narrow which
    /// agreement is returned.
    /// </summary>
    public async Task<ApiResult<GetAgreementDetailsResponse>> GetAgreementByIdAsync(Guid id, Guid spId)
     {
                try
                {
                    var userInfo = _currentUser.GetCurrentUser();
                    var user = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                    if (user == null)
                    {
                        return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                    }

                    // Ownership of both the organization and the agreement is checked against this
                    // parent id, not the caller's own id, so sub-users see their parent account's
                    // agreements.
                    var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                    var isOrgExist = await _context.Organizations.Where(query => query.UserId == parentId).FirstOrDefaultAsync();
                    if (isOrgExist == null)
                    {
                        return ApiResult.ResponseNotFound("Please add an organization first before assigning any agreement!");
                    }
                    
                    var checkSp = await _context.ServiceProviders.Where(q => q.Id == spId).FirstOrDefaultAsync();
                    if (checkSp == null)
                    {
                        return ApiResult.ResponseNotFound("No such provider found on the server!");
                    }

                    // The agreement must belong to the calling user's parent account; the Organization and
                    // ServiceProvider lookups above do not filter this query, and spId is not
                    // compared with the agreement's provider.
                    var agreement = await _context.Agreements.Where(q => q.UserId == parentId && q.Id == id)
                        .Include(q => q.ServiceProvider)
                        .FirstOrDefaultAsync();
                    if (agreement is null)
                    {
                        return ApiResult.ResponseNotFound("No such agreement found on the server!");
                    }

                    var newResponse = new GetAgreementDetailsResponse();
                    newResponse.Id = agreement.Id;
                    newResponse.Title = agreement.Title;
                    newResponse.UploadType = agreement.Type;
                    // For Create agreements, Body normally holds the agreement text, but it can
                    // also hold a storage key for a PDF.
                    if (agreement.Type == ServiceProviderUploadTypeEnum.Create)
                    {
                        newResponse.Body = agreement.Body;
                        // A stored SignedAgreementPath takes priority; Body is read as a fallback
                        // key only when that path is blank and Body has content.
                        var templatePdfPath = agreement.SignedAgreementPath;
                        if (string.IsNullOrWhiteSpace(templatePdfPath) && !string.IsNullOrWhiteSpace(agreement.Body))
                        {
                            // Body counts as a storage key when it contains a slash and either
                            // ends in .pdf or starts with one of the three folder prefixes. For
                            // example, "ServiceProviderDocs/a.docx" qualifies by its prefix, while
                            // "see terms.pdf" stays text because it has no slash.
                            if (agreement.Body.Contains("/") && (agreement.Body.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ||
                                agreement.Body.StartsWith("Signatures/", StringComparison.OrdinalIgnoreCase) ||
                                agreement.Body.StartsWith("UserSignatures/", StringComparison.OrdinalIgnoreCase) ||
                                agreement.Body.StartsWith("ServiceProviderDocs/", StringComparison.OrdinalIgnoreCase)))
                            {
                                templatePdfPath = agreement.Body;
                                // Clearing Body keeps the storage key from being shown to the
                                // client as agreement text.
                                newResponse.Body = null;
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(templatePdfPath))
                        {
                            var urlResult = await _fileStorage.GetFileUrlAsync(templatePdfPath, timeOutInMinutes: 30);
                            // If the storage call does not return status 200, PdfUrl is left null
                            // and the response still succeeds.
                            if (urlResult.Status == 200)
                            {
                                newResponse.PdfUrl = urlResult.Location;
                            }
                        }
                    }
                    else if (agreement.Type == ServiceProviderUploadTypeEnum.Upload)
                    {
                        // For Upload agreements, Body is passed to storage as a key without the
                        // blank check used on the other paths.
                        var urlResult = await _fileStorage.GetFileUrlAsync(agreement.Body, timeOutInMinutes: 30);
                        if (urlResult.Status == 200)
                        {
                            newResponse.PdfUrl = urlResult.Location;
                        }
                    }
                    
                    newResponse.SenderCompanyName = agreement.SenderCompanyName;
                    newResponse.SenderName = agreement.SenderName;
                    newResponse.Status = agreement.Status;
                    newResponse.SenderSignedAt = agreement.SenderSignedAt;
                    
                    // A blank signature key skips the storage call, so SenderSignature stays null.
                    if (!string.IsNullOrWhiteSpace(agreement.SenderSignature))
                    {
                        // Generate new presigned URL for sender signature
                        var urlResult = await _fileStorage.GetFileUrlAsync
                            (agreement.SenderSignature, timeOutInMinutes: 30);
                        if (urlResult.Status == 200)
                        {
                            newResponse.SenderSignature = urlResult.Location;
                        }
                    }
                    
                    newResponse.ProviderCompanyName = agreement.ProviderCompanyName;
                    newResponse.ProviderName = agreement.ProviderName;
                    
                    if (!string.IsNullOrWhiteSpace(agreement.ProviderSignature))
                    {
                        // Generate new presigned URL for provider signature
                        var urlResult = await _fileStorage.GetFileUrlAsync
                            (agreement.ProviderSignature, timeOutInMinutes: 30);
                        if (urlResult.Status == 200)
                        {
                            // Unlike SenderSignedAt, which is always copied, ProviderSignedAt is
                            // set only when a URL for the provider signature was obtained. With no
                            // signature, or a failed lookup, both fields stay null.
                            newResponse.ProviderSignedAt = agreement.ProviderSignedAt;
                            newResponse.ProviderSignature = urlResult.Location;
                        }
                    }
                    
                    return ApiResult<GetAgreementDetailsResponse>.ResponseSuccess(newResponse);

                }
                catch (Exception x)
                {
                    _logger.LogError(x, "Error in AdminServiceProviderService: {Message}",x.Message);
                    // The client gets the inner exception's message when there is one, otherwise
                    // the outer message, while the full exception goes to the log.
                    return ApiResult.ResponseServerError(x.InnerException is null ? x.Message : x.InnerException.Message);
                }
            }
}
