/*
 * Admin-side certificate service that reads and edits certificate designs and turns assigned
 * training certificates into signed PDF download links. Every user-facing method checks that the
 * caller exists in Users and resolves a parent account id through IExtractParentService; reads and
 * writes are then scoped to that id. PDF links all go through CreatePdfCertificateFromHtml. It
 * fills an HTML template, renders it to PDF in a headless browser through PuppeteerSharp, uploads
 * the PDF through IFileStorageService, and returns a seven-day signed URL. The object name is then
 * stored in CertificateStoragePath, so later calls can reuse the stored file instead of rendering
 * it again.
 */
using AutoMapper;
using FluentValidation;
using Google.Cloud.Storage.V1;
using Google.Apis.Auth.OAuth2;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces.CertificateInterfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests.CertificateRequests;
using elralin.Application.Requests.UserRequests.CertificateRequest;
using elralin.Application.Responses.CertificateResponses;
using elralin.Domain.Entities.CertificateAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using PuppeteerSharp;
using QRCoder;
using ImageSharp = SixLabors.ImageSharp;
using System.Dynamic;
using System.Reflection.Metadata;
using System.Text.RegularExpressions;

namespace elralin.Application.Services.AdminServices.CertificateServices;
/// <summary>
/// Receives its collaborators through a primary constructor. The shared DatabaseContext is what
/// each method queries and saves through, so one request's tracked changes are committed by a
/// single SaveChangesAsync per method.
/// </summary>
public class AdminCertificateServices(
    IDateTimeService dateTimeService,
    IHashService hashService,
    ITokenClaimsService tokenClaimsService,
    ICurrentUserProvider currentUser,
    DatabaseContext context,
    IConfiguration configuration,
    IFileStorageService fileStorage,
    IMapper mapper,
    IMediaAttachmentUploadService media,
    ICertificateSignatureService signatureService,
    IJWTService jwtToken,
    ITimezoneHelper timezoneHelper,
    IHttpContextAccessor httpContextAccessor,
    IExtractParentService extractParent,
    ILogger<AdminCertificateServices> logger) : ICertificateService, IAppService
{
    /// <summary>
    /// Copies the constructor parameters into readonly fields; none of them changes after
    /// construction.
    /// </summary>
    private readonly IDateTimeService _dateTimeService = dateTimeService;
    private readonly IHashService _hashService = hashService;
    private readonly ITokenClaimsService _tokenClaimsService = tokenClaimsService;
    private readonly ICurrentUserProvider _currentUser = currentUser;
    private readonly DatabaseContext _context = context;
    private readonly IConfiguration _configuration = configuration;
    private readonly IFileStorageService _fileStorage = fileStorage;
    private readonly IMapper _mapper = mapper;
    private readonly IMediaAttachmentUploadService _media = media;
    private readonly ICertificateSignatureService _signatureService = signatureService;
    private readonly IJWTService _jwtToken = jwtToken;
    private readonly ITimezoneHelper _timezoneHelper = timezoneHelper;
    private readonly IHttpContextAccessor _httpContextAccessor = httpContextAccessor;
    private readonly IExtractParentService _extractParent = extractParent;
    private readonly ILogger<AdminCertificateServices> _logger = logger;

    /// <summary>
    /// Lists the parent account's certificates flagged IsNewCertificate, oldest CreatedAt first.
    /// Each certificate that has a signature gets a short-lived URL for that image.
    /// </summary>
    public async Task<ApiResult<List<CertificateListResponse>>> GetAllNewAsync()
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            // Rejects callers whose id from the current-user provider no longer matches a row in
            // Users. The same check starts every session-based method below.
            if (await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync() is null)
            {
                return ApiResult<List<CertificateListResponse>>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            // Data belongs to the parent account, so a sub-user sees and edits the same
            // certificates as its parent.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var certificates = await _context.Certificates
                .Include(q => q.Signature)
                .Where(query => query.UserId == parentId && query.IsNewCertificate)
                .OrderBy(x => x.CreatedAt)
                .ToListAsync();

            // An empty result is reported as NotFound rather than as a successful empty list;
            // callers must handle both outcomes.
            if (certificates.Count == 0)
            {
                return ApiResult<List<CertificateListResponse>>.ResponseNotFound("No certificates found on the server!");
            }

            var certificatesResponse = _mapper.Map<List<CertificateListResponse>>(certificates);

            foreach (var cert in certificatesResponse)
            {
                // Pairs each mapped response with its entity by Id, because the Signature
                // navigation is only on the entity and not on the response.
                Certificate certificate = certificates.FirstOrDefault(q=>q.Id==cert.Id);
                if (certificate?.Signature != null)
                {
                    // The 30 uses the same minute unit that GetSignedUrlForStoredCertificateAsync
                    // passes its seven days in, so this signature link is short-lived. The result
                    // is read dynamically, and only a 200 status replaces SignaturePath; otherwise
                    // the mapped value stays.
                    dynamic fileUrlResponse = await _fileStorage.GetFileUrlAsync(certificate?.Signature?.Path, 30);
                    if (fileUrlResponse.Status == 200)
                    {
                        CertificateListResponse certificateListResponse = cert;
                        certificateListResponse.SignaturePath = fileUrlResponse.Location;

                    }
                }
            }

            return ApiResult<List<CertificateListResponse>>.ResponseSuccess(certificatesResponse);
        }
        catch (Exception ex)
        {
            // Every exception becomes a ServerError response carrying the inner exception's
            // message when there is one, else the outer message. The same pattern ends each
            // ApiResult method here.
            return ApiResult<List<CertificateListResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Returns the parent account's certificate design for one training. When several rows match,
    /// the first one the database returns is used. Signature is included only so the mapper can see
    /// it; no storage URL is produced here.
    /// </summary>
    public async Task<ApiResult<TrainingCertificateResponse>> GetTrainingCertificate(Guid trainingId)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            if (await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync() is null)
            {
                return ApiResult<TrainingCertificateResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var certificate = await _context.TrainingCertificates.Include(q=>q.Signature).Where(query => query.UserId == parentId && query.TrainingId == trainingId).FirstOrDefaultAsync();

            if (certificate == null)
            {
                return ApiResult<TrainingCertificateResponse>.ResponseNotFound("No certificate found on the server!");
            }

            var certificateResponse = _mapper.Map<TrainingCertificateResponse>(certificate);

            return ApiResult<TrainingCertificateResponse>.ResponseSuccess(certificateResponse);
        }
        catch (Exception ex)
        {
            return ApiResult<TrainingCertificateResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Returns one certificate of the parent account by id. An id belonging to another account
    /// gives NotFound, because both UserId and Id are in the filter.
    /// </summary>
    public async Task<ApiResult<CertificateDetailResponse>> GetByIdNewAsync(Guid id)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            if (await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync() is null)
            {
                return ApiResult<CertificateDetailResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var certificate = await _context.Certificates.Where(q=>q.UserId == parentId && q.Id == id).Include(certificate => certificate.Signature).FirstOrDefaultAsync();

            if (certificate == null)
            {
                return ApiResult<CertificateDetailResponse>.ResponseNotFound("No certificate found on the server!");
            }

            var certificateResponse = _mapper.Map<CertificateDetailResponse>(certificate);

            // This storage call is made even when the certificate has no signature, passing a null
            // path. Only a 200 status changes SignaturePath.
            dynamic fileUrlResponse = await _fileStorage.GetFileUrlAsync(certificate?.Signature?.Path, 30);
            if (fileUrlResponse.Status == 200)
            {
                CertificateDetailResponse certificateDetailResponse = certificateResponse;
                certificateDetailResponse.SignaturePath = fileUrlResponse.Location;
            }

            return ApiResult<CertificateDetailResponse>.ResponseSuccess(certificateResponse);
        }
        catch (Exception ex)
        {
            return ApiResult<CertificateDetailResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Creates a certificate design when id is Guid.Empty, otherwise updates the parent account's
    /// existing one. The signature can be chosen by id or uploaded as a file.
    /// </summary>
    public async Task<ApiResult<UpdateCertificateResponse>> UpdateAsync(Guid id, UpdateNewCertificateRequest request)
    {
        try
        {

            // Validation runs before any database access, so invalid input never reaches the
            // session check or the upload.
            await request.ValidateAsync();
            if (!request.IsValid)
            {
                return ApiResult<UpdateCertificateResponse>.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
            }

            var userInfo = _currentUser.GetCurrentUser();
            if (await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync() is null)
            {
                return ApiResult<UpdateCertificateResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var res = new UpdateCertificateResponse();
            Guid? signatureId = null;

            // An existing signature id takes precedence over an uploaded file when both are sent.
            // A null or empty id with no file leaves signatureId null, and the update branch then
            // writes that null, removing the signature.
            if (request.SignatureId != null && request.SignatureId!=Guid.Empty)
            {
                 // The signature must belong to the parent account. This stops one account from
                 // attaching another account's signature by id.
                 if(await _context.Signatures.Where(q=>q.Id == request.SignatureId && q.UserId == parentId).FirstOrDefaultAsync() == null)
                {
                    return ApiResult<UpdateCertificateResponse>.ResponseNotFound("No such signature found on the server!");
                }

                 signatureId = request.SignatureId;
            }
            else if (request.Signature != null)
            {
                // The uploaded file is stored through the signature service first. The new
                // record's id is then checked against the parent account like a supplied id.
                var updateSignatureResponse = await _signatureService.UploadSignatureAsync(new UploadSignatureRequest
                {
                    Signature = request.Signature
                });

                if (updateSignatureResponse.Status != ResultStatus.Ok)
                {
                    return ApiResult<UpdateCertificateResponse>.ResponseConflict("Failed to upload signature! Please try again");
                }

                 signatureId = updateSignatureResponse.Value.Id;

                 if(await _context.Signatures.Where(q=>q.Id== signatureId && q.UserId == parentId).FirstOrDefaultAsync()==null)
                {
                    return ApiResult<UpdateCertificateResponse>.ResponseNotFound("No such signature found on the server!");
                }
            }

            if (id == Guid.Empty)
            {
                // New designs get the fixed name "Default" and an empty Path. Null colours become
                // empty strings, and the design is flagged IsNewCertificate so GetAllNewAsync
                // lists it.
                Certificate certificateEntity = new Certificate
                {
                    Name = "Default",
                    Path ="",
                    PrimaryColor = request.PrimaryColor ?? string.Empty,
                    SecondaryColor = request.SecondaryColor ?? string.Empty,
                    hasWatermark = request.HasWatermark,
                    SignatureId = signatureId,
                    IsNewCertificate=true,
                    UserId = parentId
                };

                _context.Certificates.Add(certificateEntity);
                res = new UpdateCertificateResponse{Id = certificateEntity.Id.ToString()};
            }
            else
            {
                var certificate = await _context.Certificates.Where(q=> q.UserId == parentId &&q.Id == id).FirstOrDefaultAsync();
                if (certificate == null)
                {
                    return ApiResult<UpdateCertificateResponse>.ResponseNotFound("No certificate found on the server!");
                }

                // Colours, watermark flag and signature are overwritten on every update, with null
                // colours stored as empty strings. A partial request therefore clears anything it
                // omits.
                certificate.PrimaryColor = request.PrimaryColor??string.Empty;
                certificate.SecondaryColor = request.SecondaryColor ?? string.Empty;
                certificate.hasWatermark = request.HasWatermark;
                certificate.SignatureId = signatureId;

                _context.Certificates.Update(certificate);
                res = new UpdateCertificateResponse{Id = certificate.Id.ToString()};
            }

            // One save commits whichever branch ran, together with nothing else tracked in this
            // context.
            await _context.SaveChangesAsync();

            return ApiResult<UpdateCertificateResponse>.ResponseSuccess(res, "Certificate updated successfully!");
        }
        catch (Exception ex)
        {
            return ApiResult<UpdateCertificateResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Creates or updates a training certificate design. It differs from UpdateAsync in three ways:
    /// there is no file upload path, omitted text fields keep their stored values, and the
    /// signature can be replaced but not cleared.
    /// </summary>
    public async Task<ApiResult<UpdateCertificateResponse>> UpdateTrainingCertificate(Guid id,UpdateTrainingCertificateRequest request)
    {
        try
        {

            await request.ValidateAsync();
            if (!request.IsValid)
            {
                return ApiResult<UpdateCertificateResponse>.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
            }

            var userInfo = _currentUser.GetCurrentUser();
            if (await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync() is null)
            {
                return ApiResult<UpdateCertificateResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var res = new UpdateCertificateResponse();
            Guid? signatureId = null;

            // A null or Guid.Empty SignatureId both leave signatureId null. A non-empty one must
            // belong to the parent account.
            if (request.SignatureId != null)
            {
                if (request.SignatureId != Guid.Empty)
                {
                    if (await _context.Signatures.Where(q => q.Id == request.SignatureId && q.UserId == parentId).FirstOrDefaultAsync() == null)
                    {
                        return ApiResult<UpdateCertificateResponse>.ResponseNotFound("No such signature found on the server!");
                    }

                    signatureId = request.SignatureId;
                }
            }

            if (id == Guid.Empty)
            {
                // On creation, null text and colour fields become empty strings, and CreatedAt is
                // stamped with UTC now.
                TrainingCertificate certificateEntity = new TrainingCertificate
                {  
                    Title = request.Title??string.Empty,
                    SubTitle = request.SubTitle ?? string.Empty,
                    Description = request.Description ?? string.Empty,
                    ExpirationInDays = request.ExpirationInDays,
                    PrimaryColor = request.PrimaryColor ?? string.Empty,
                    SecondaryColor = request.SecondaryColor ?? string.Empty,
                    HasWatermark = request.HasWatermark,
                    SignatureId = signatureId,
                    IsCertExpirationEnabled = request.IsCertExpirationEnabled,
                    CreatedAt = DateTime.UtcNow,
                    UserId = parentId
                };

                _context.TrainingCertificates.Add(certificateEntity);
                res = new UpdateCertificateResponse { Id = certificateEntity.Id.ToString() };
            }
            else
            {
                var certificate = await _context.TrainingCertificates.Where(q => q.UserId == parentId && q.Id == id).FirstOrDefaultAsync();
                if (certificate == null)
                {
                    return ApiResult<UpdateCertificateResponse>.ResponseNotFound("No certificate found on the server!");
                }

                // On update, a null Title, SubTitle or Description leaves the stored text
                // unchanged. An empty string still overwrites it.
                if(request.Title!=null)
                {
                    certificate.Title = request.Title;
                }

                if (request.SubTitle != null)
                {
                    certificate.SubTitle = request.SubTitle;
                }

                if (request.Description != null)
                {
                    certificate.Description = request.Description;
                }

                // ExpirationInDays, HasWatermark and IsCertExpirationEnabled have no null check
                // and are always overwritten from the request.
                certificate.ExpirationInDays = request.ExpirationInDays;
                // Colour fallback goes request value, then stored value, then empty string. For
                // example, a null PrimaryColor on a design stored with one keeps the stored
                // colour.
                certificate.PrimaryColor = request.PrimaryColor ?? certificate.PrimaryColor??string.Empty;
                certificate.SecondaryColor = request.SecondaryColor ?? certificate.SecondaryColor ?? string.Empty;
                certificate.HasWatermark = request.HasWatermark;
                // The signature changes only when a non-empty id was validated above. An update
                // can switch signatures but never remove one.
                if (signatureId != null && signatureId != Guid.Empty)
                {
                    certificate.SignatureId = signatureId.Value;
                }
                certificate.IsCertExpirationEnabled = request.IsCertExpirationEnabled;

                _context.TrainingCertificates.Update(certificate);
                res = new UpdateCertificateResponse { Id = certificate.Id.ToString() };
            }

            await _context.SaveChangesAsync();

            return ApiResult<UpdateCertificateResponse>.ResponseSuccess(res, "Certificate updated successfully!");
        }
        catch (Exception ex)
        {
            return ApiResult<UpdateCertificateResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Lists, one page at a time, the certificates the signed-in user earned on completed
    /// trainings. Each item gets dates in the user's timezone and formats, plus a status label.
    /// </summary>
    public async Task<ApiResult<PagedResult<GarroReningCertificateListResponse>>> GetNewUserCertificates(GetCertificatesRequest request)
    {
        try
        {
            
            var userInfo = _currentUser.GetCurrentUser();
            User? user = await _context.Users.Include(u=>u.Trainings).Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
            if (user == null)
            {
                return ApiResult<PagedResult<GarroReningCertificateListResponse>>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            

            // Timezone, date format and time format come from the caller's token and are applied
            // to every item on the page.
            string userTimezone = _jwtToken.ExtractTimezone();
            string userDateFormat = _jwtToken.ExtractDateFormat();
            string userTimeFormat = _jwtToken.ExtractTimeFormat();

            // The query stays an IQueryable, so the filters below are composed into a single
            // database query. It runs only at ToPagedResultAsync. It is keyed on the user's own
            // id, not parentId, so each user sees only their own earned certificates.
            var certificates = _context.AssignedTrainings
                .Include(at => at.Training)
                .Include(at => at.AssignedTrainingCertificate)
                .Where(q=>q.AssignedToId==user.Id && q.ProgressStatus == TrainingProgressStatus.Completed && q.Training.HasCertificate == true && q.AssignedTrainingCertificate != null).AsQueryable();

            // A null filter and All both leave the query unfiltered. Active and Expired exclude
            // revoked (deleted) certificates, while Revoked matches deleted ones whether or not
            // they are also expired.
            if (request.TabStatusFilterBy != null)
            {
                if (request.TabStatusFilterBy != CertificateStatusFilter.All)
                {
                    switch (request.TabStatusFilterBy)
                    {
                        case CertificateStatusFilter.Active:
                           certificates = certificates.Where(q => q.AssignedTrainingCertificate.IsDeleted == false && !q.IsExpired);
                            break;
                        case CertificateStatusFilter.Expired:
                           certificates = certificates.Where(q => q.AssignedTrainingCertificate.IsDeleted == false && q.IsExpired);
                            break;
                        case CertificateStatusFilter.Revoked:
                           certificates = certificates.Where(q => q.AssignedTrainingCertificate.IsDeleted== true);
                            break;
                        default:
                            certificates = certificates;
                            break;
                    }
                }
            }

            // Search applies only when QueryType is TrainingName. Both sides are lower-cased, so
            // matching is case-insensitive. It matches either the training title or the
            // certificate title.
            if (!string.IsNullOrEmpty(request.SearchQuery))
            {
                if (request.QueryType != GetCertificatesQueryType.All)
                {
                    if (request.QueryType == GetCertificatesQueryType.TrainingName)
                    {
                        certificates = certificates.Where(q => q.Training.Title.ToLower().Contains(request.SearchQuery.ToLower()) || (q.AssignedTrainingCertificate!=null && q.AssignedTrainingCertificate.Title != null
                        && q.AssignedTrainingCertificate.Title.ToLower().Contains(request.SearchQuery.ToLower())));
                    }
                }
            }
            
            // Newest first, keyed on issue date, then completion date when there is no issue date,
            // then creation date. For example, an item with no IssueDate but with CompletedAt
            // sorts by CompletedAt.
            var pagedTrainings = await certificates.OrderByDescending(x =>
                x.AssignedTrainingCertificate.IssueDate ?? x.CompletedAt ?? x.CreatedAt)
                .ToPagedResultAsync(request.PageNumber, request.PageSize);

            // An empty page, including a page number past the last page, is reported as NotFound.
            if (pagedTrainings.Items.Count == 0)
            {
                return ApiResult<PagedResult<GarroReningCertificateListResponse>>.ResponseNotFound("No certificates found!");
            }

            var trainingsResponse = _mapper.Map<List<GarroReningCertificateListResponse>>(pagedTrainings.Items);

            foreach (var item in trainingsResponse)
            {
                // Pairs each mapped item with the assigned training whose Id equals
                // item.TrainingId. Items with no match, or no certificate, keep their mapped
                // values and get no status.
                var at = pagedTrainings.Items.FirstOrDefault(t => t.Id == item.TrainingId);

                if (at?.AssignedTrainingCertificate != null)
                {
                    var cert = at.AssignedTrainingCertificate;

                    if (cert.IssueDate.HasValue)
                    {
                        // Stored times are converted to the user's timezone before formatting.
                        // IssuedAt is the date format, a space, then the time format; the date and
                        // time parts are also given separately.
                        var localIssued = _timezoneHelper.ConvertToLocalTime(cert.IssueDate.Value, userTimezone);
                        item.IssuedAt = localIssued.ToString($"{userDateFormat} {userTimeFormat}");
                        item.IssuedAtDate = localIssued.ToString(userDateFormat);
                        item.IssuedAtTime = localIssued.ToString(userTimeFormat);
                    }

                    if (cert.ExpirationDate.HasValue)
                    {
                        var localExpiry = _timezoneHelper.ConvertToLocalTime(cert.ExpirationDate.Value, userTimezone);
                        item.ExpiresAt = localExpiry.ToString($"{userDateFormat} {userTimeFormat}");
                        item.ExpiresAtDate = localExpiry.ToString(userDateFormat);
                        item.ExpiresAtTime = localExpiry.ToString(userTimeFormat);
                    }
                    else
                    {
                        // Certificates without an expiration show "-" in ExpiresAt. ExpiresAtDate
                        // and ExpiresAtTime keep whatever the mapper set.
                        item.ExpiresAt = "-";
                    }

                    // Revocation outranks expiry. A certificate that is both deleted and expired
                    // is labelled REVOKED, matching the Revoked tab filter above.
                    if (cert.IsDeleted)
                    {
                        item.Status = "REVOKED";
                    }
                    else if (at.IsExpired)
                    {
                        item.Status = "EXPIRED";
                    }
                    else
                    {
                        item.Status = "ACTIVE"; 
                    }
                }
            }

            // Builds a new page object so the totals and paging numbers from the query stay
            // attached to the enriched items.
            return ApiResult<PagedResult<GarroReningCertificateListResponse>>.ResponseSuccess(
                new PagedResult<GarroReningCertificateListResponse>(
                    trainingsResponse,
                    pagedTrainings.TotalCount,
                    pagedTrainings.PageNumber,
                    pagedTrainings.PageSize
                )
            );
        }
        catch (Exception ex)
        {
            return ApiResult<PagedResult<GarroReningCertificateListResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Returns a download link for one of the parent account's assigned training certificates. It
    /// reuses the stored PDF when there is one, otherwise renders the PDF once and records where it
    /// was stored.
    /// </summary>
    public async Task<ApiResult<CertificateLinkResponse>> GetNewUserCertificateLink(Guid assignedTrainingCertificatId)
    {
        try
        {
            string certificateLink = "";
            var userInfo = _currentUser.GetCurrentUser();
            User? user = await _context.Users.Include(u => u.Trainings).Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
            if (user == null)
            {
                return ApiResult<CertificateLinkResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            var certificate = await _context.AssignedTrainingCertificates
                .Include(q=>q.Signature)
                .Include(x => x.AssignedTraining)
                .ThenInclude(x=>x.Training)
                .Where(q=>q.UserId == parentId && q.Id == assignedTrainingCertificatId)
                .FirstOrDefaultAsync();

            if (certificate == null)
            {
                return ApiResult<CertificateLinkResponse>.ResponseNotFound("No certificate found on the server!");
            }

            // When a PDF is already stored, only a fresh seven-day link is signed. Nothing is
            // rendered again, so dates and names stay as they were when the file was first made.
            if (!string.IsNullOrEmpty(certificate.CertificateStoragePath))
            {
                certificateLink = await GetSignedUrlForStoredCertificateAsync(certificate.CertificateStoragePath);
                return ApiResult<CertificateLinkResponse>.ResponseSuccess(new CertificateLinkResponse
                {
                    CertificateLink = certificateLink
                });
            }

            // With no timezone or format passed, the renderer takes both from the caller's token.
            // The name printed is the signed-in user passed here.
            dynamic createCertificateResponse = await CreatePdfCertificateFromHtml(certificate, user);
           
            if (createCertificateResponse.Status == 200)
            {
                certificateLink = createCertificateResponse.SignedUrl;
                // Saving the object name makes later calls take the reuse branch above.
                certificate.CertificateStoragePath = createCertificateResponse.FileName;
                await _context.SaveChangesAsync();
            }
            else
            {
                // A rendering failure is reported as NotFound with the renderer's error text
                // appended, or a generic message when that text is null.
                return ApiResult<CertificateLinkResponse>.ResponseNotFound("Some Error Occured while fetching certificate! " + (createCertificateResponse.Error != null ? createCertificateResponse.Error : "Unknown error occurred"));
            }

            return ApiResult<CertificateLinkResponse>.ResponseSuccess(new CertificateLinkResponse
            {
                CertificateLink = certificateLink
            });
        }
        catch (Exception ex)
        {
            return ApiResult<CertificateLinkResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Ensures the certificate for the given assigned training certificate is generated and stored in GCS.
    /// </summary>
    public async Task EnsureCertificatePdfStoredAsync(Guid assignedTrainingCertificateId)
    {
        // Idempotent background helper. It returns without rendering when the certificate is
        // missing, already stored, or has no assigned user. It never throws; every failure is only
        // logged.
        try
        {
            var certificate = await _context.AssignedTrainingCertificates
                .Include(x => x.Signature)
                .Include(x => x.AssignedTraining)
                .ThenInclude(x => x.Training)
                .Include(x => x.AssignedTraining)
                .ThenInclude(x => x.AssignedTo)
                .Where(x => x.Id == assignedTrainingCertificateId)
                .FirstOrDefaultAsync();

            if (certificate == null || !string.IsNullOrEmpty(certificate.CertificateStoragePath))
                return;

            // The printed name comes from the person the training was assigned to, not from any
            // session.
            var user = certificate.AssignedTraining?.AssignedTo;
            if (user == null) return;

            // No timezone or format is passed, so the renderer tries the token. If extraction
            // throws, it falls back to UTC and MM/dd/yyyy.
            dynamic result = await CreatePdfCertificateFromHtml(certificate, user);
            if (result.Status == 200)
            {
                certificate.CertificateStoragePath = result.FileName;
                await _context.SaveChangesAsync();
            }
            else
            {
                _logger.LogWarning("EnsureCertificatePdfStoredAsync: CreatePdfCertificateFromHtml failed for certificate {CertId}, Status={Status}",
                    assignedTrainingCertificateId, (int)result.Status);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "EnsureCertificatePdfStoredAsync failed for certificate {CertId}", assignedTrainingCertificateId);
        }
    }

    /// <summary>
    /// Regenerates a signed URL for a stored certificate PDF (GCS path).
    /// </summary>
    public async Task<string> GetSignedUrlForStoredCertificatePathAsync(string storagePath)
    {
        // Returns null both for an empty path and for any failure while signing, so callers get no
        // exception and only a null to check.
        if (string.IsNullOrEmpty(storagePath))
            return null;
        try
        {
            return await GetSignedUrlForStoredCertificateAsync(storagePath);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "GetSignedUrlForStoredCertificatePathAsync failed for path {Path}", storagePath);
            return null;
        }
    }

    /// <summary>
    /// The link comes from the file storage service and is valid for 7 days.
    /// </summary>
    private async Task<string> GetSignedUrlForStoredCertificateAsync(string objectName)
    {
        // Seven days is 7 × 24 × 60 = 10080 minutes. Location is read directly, with no status
        // check, so a failed storage call can yield null or throw into the caller's catch.
        return (await _fileStorage.GetFileUrlAsync(objectName, (int)TimeSpan.FromDays(7).TotalMinutes)).Location;
    }

    /// <summary>
    /// Public link for a certificate by id alone, with no session check. Deleted (revoked)
    /// certificates are excluded by the filter and give NotFound.
    /// </summary>
    public async Task<ApiResult<CertificateLinkResponse>> GetPublicCertificateLink(Guid certificateId)
    {
        try
        {
            string certificateLink = "";
            var certificate = await _context.AssignedTrainingCertificates
                .Include(q => q.Signature)
                .Include(x => x.AssignedTraining)
                .ThenInclude(x => x.Training)
                .Include(x => x.AssignedTraining)
                .ThenInclude(x => x.AssignedTo)
                .Where(q => q.Id == certificateId && !q.IsDeleted)
                .FirstOrDefaultAsync();

            if (certificate == null)
            {
                return ApiResult<CertificateLinkResponse>.ResponseNotFound("No certificate found on the server!");
            }

            var user = certificate.AssignedTraining.AssignedTo;
            if (user == null)
            {
                return ApiResult<CertificateLinkResponse>.ResponseNotFound("User information not found for this certificate.");
            }

            // Fixed UTC timezone and MM/dd/yyyy format make the public PDF independent of any
            // caller's token. Each call renders and uploads again under the same cert-{id}.pdf
            // name, and the storage path is not saved here.
            dynamic createCertificateResponse = await CreatePdfCertificateFromHtml(certificate, user, "UTC", "MM/dd/yyyy");
           
            if (createCertificateResponse.Status == 200)
            {
                certificateLink = createCertificateResponse.SignedUrl;
            }
            else
            {
                return ApiResult<CertificateLinkResponse>.ResponseNotFound("Some Error Occured while fetching certificate! " + (createCertificateResponse.Error != null ? createCertificateResponse.Error : "Unknown error occurred"));
            }

            return ApiResult<CertificateLinkResponse>.ResponseSuccess(new CertificateLinkResponse
            {
                CertificateLink = certificateLink
            });
        }
        catch (Exception ex)
        {
            return ApiResult<CertificateLinkResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Fills the certificate HTML template and renders it to a landscape A4 PDF. It uploads the PDF
    /// and returns an ExpandoObject with Status 200, SignedUrl and FileName, or Status 500 and
    /// Error. Any exception inside ends in that 500 object rather than propagating.
    /// </summary>
    private async Task<ExpandoObject> CreatePdfCertificateFromHtml(AssignedTrainingCertificate certificate, User user, string? userTimezone = null, string? userDateFormat = null)
    {
        dynamic responseBody = new ExpandoObject();

        try
        {
            // Null or empty arguments fall back to the token values, then to UTC and MM/dd/yyyy. A
            // missing token, or one that throws, still produces a PDF.
            if (string.IsNullOrEmpty(userTimezone)) 
            {
                try { userTimezone = _jwtToken?.ExtractTimezone() ?? "UTC"; } catch { userTimezone = "UTC"; }
            }
            if (string.IsNullOrEmpty(userDateFormat)) 
            {
                try { userDateFormat = _jwtToken?.ExtractDateFormat() ?? "MM/dd/yyyy"; } catch { userDateFormat = "MM/dd/yyyy"; }
            }
            
            try { 
               var _ = _jwtToken?.ExtractTimeFormat(); 
            } catch { }

            // The template is read from a CertificateTemplate folder beside the executing
            // assembly, so it must be deployed with the binaries. Without it the
            // FileNotFoundException becomes a Status 500 result.
            var baseDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var templatesDir = Path.Combine(baseDir, "CertificateTemplate");
            var templatePath = Path.Combine(templatesDir, "CertificateTemplate.html");

            if (!System.IO.File.Exists(templatePath))
            {
                throw new FileNotFoundException("Certificate HTML template not found", templatePath);
            }

            string htmlContent = await System.IO.File.ReadAllTextAsync(templatePath);

            // The name depends only on the certificate id, so rendering the same certificate again
            // targets the same storage object.
            string fileName = $"cert-{certificate.Id}.pdf";

            // The verification host comes from the FrontEnd:URL setting and then a fixed host,
            // never from the request, so the stored PDF's QR code does not depend on who asked.
            var baseUrl = _configuration["FrontEnd:URL"] ?? "https://elralin.com";

            // The QR code encodes this verification link for the certificate id.
            var verificationUrl = $"{baseUrl}/api/public/certificates/verify/{certificate.Id}";

            using var qrGenerator = new QRCodeGenerator();
            // ECC level Q lets the code survive about a quarter of damage. GetGraphic(20) draws 20
            // pixels per module, with the quiet-zone border kept. The PNG is embedded as a data
            // URI, so the browser needs no fetch for it.
            var qrCodeData = qrGenerator.CreateQrCode(verificationUrl, QRCodeGenerator.ECCLevel.Q);
            using var qrPng = new PngByteQRCode(qrCodeData);
            var qrCodeBase64 = Convert.ToBase64String(qrPng.GetGraphic(20, drawQuietZones: true));

            var qrCodeSrc = $"data:image/png;base64,{qrCodeBase64}";

            
            string signatureUrl = string.Empty;
            if (certificate?.Signature != null)
            {
                 // The signature image is referenced by a 30-minute storage URL. It only needs to
                 // live until the browser loads it during rendering.
                 dynamic signatureUrlResponse = await _fileStorage.GetFileUrlAsync(certificate?.Signature?.Path, 30);
                    if (signatureUrlResponse.Status == 200)
                    {
                        signatureUrl = signatureUrlResponse.Location;
                    }
            }
            
            if (certificate?.Signature == null || string.IsNullOrEmpty(signatureUrl))
            {
                // With no signature or no usable URL, the whole signature block is cut out.
                // Singleline lets .*? span line breaks, and the lazy matches stop at the first
                // closing tags. The pattern matches the literal {signature_url} placeholder, so
                // this must run before that placeholder is replaced below.
                htmlContent = Regex.Replace(htmlContent, @"<div style=""float:right;display:inline-block"">.*?<div style=""display:inline-block; text-align:center;"">.*?<img src=""\{signature_url\}""[^>]*>.*?<div style=""font-size:13px; color:#071829;"">Authorized Representative</div>.*?</div>.*?</div>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }

            if (!certificate.IsCertExpirationEnabled)
            {
                // When expiration is disabled, both validity lines are removed by exact text. This
                // must also run before the date placeholders are filled, since the match includes
                // them.
                htmlContent = htmlContent
                    .Replace(@"<div><strong>Valid from:</strong> {certificate_issue_date}</div>", "")
                    .Replace(@"<div><strong>Valid to:</strong> {certificate_expiration_date}</div>", "");
            }
            
            // The awarded year is the current year from the date service, not the issue year. A
            // certificate rendered again in a later year shows that later year.
            var awardedYear = _dateTimeService.Now.Year.ToString();
            // User-entered text is HTML-encoded before insertion. The certificate id, QR data URI
            // and signature URL are inserted as they are. Dates are converted to the chosen
            // timezone and formatted with the chosen date format, or left empty when absent.
            htmlContent = htmlContent
                .Replace("{awarded_year}",awardedYear)
                .Replace("{training_type}", certificate.AssignedTraining.Training.Category.ToString()??"")
                .Replace("{user_name}", System.Net.WebUtility.HtmlEncode(user.FirstName + " " + user.LastName))
                .Replace("{certificate_title}", System.Net.WebUtility.HtmlEncode(certificate.Title??""))
                .Replace("{certificate_subtitle}", System.Net.WebUtility.HtmlEncode(certificate.SubTitle ?? ""))
                .Replace("{certificate_description}", System.Net.WebUtility.HtmlEncode(certificate.Description ?? ""))
                .Replace("{certificate_id}", certificate.Id.ToString())
                .Replace("{certificate_issue_date}", 
                    certificate.IssueDate.HasValue ? _timezoneHelper.ConvertToLocalTime(certificate.IssueDate.Value, userTimezone!).ToString(userDateFormat!) : "")
                .Replace("{certificate_expiration_date}", 
                    certificate.ExpirationDate.HasValue ? _timezoneHelper.ConvertToLocalTime(certificate.ExpirationDate.Value, userTimezone!).ToString(userDateFormat!) : "")
                .Replace("{signature_url}", signatureUrl)
                .Replace("{qrCode}", qrCodeSrc)
                .Replace("{primary_color}", System.Net.WebUtility.HtmlEncode(certificate.PrimaryColor ?? string.Empty))
                .Replace("{primary_color}", System.Net.WebUtility.HtmlEncode(certificate.PrimaryColor??string.Empty))
                .Replace("{secondary_color}", System.Net.WebUtility.HtmlEncode(certificate.SecondaryColor??string.Empty));

            // The training title fills both the {Title} and {title} placeholders, because Replace
            // is case-sensitive.
            var trainingTitle = System.Net.WebUtility.HtmlEncode(certificate.AssignedTraining.Training.Title ?? "");
            htmlContent = htmlContent.Replace("{Title}", trainingTitle);
            htmlContent = htmlContent.Replace("{title}", trainingTitle);

            if (certificate.HasWatermark)
            {
                // The watermark text on the certificate wins. Otherwise the parent account's
                // settings supply it, and if neither has text the decorative SVG below is used
                // instead.
                var parentId = await _extractParent.GetParentIdAsync(certificate.UserId);
                var setting = await _context.Settings.FirstOrDefaultAsync(q=>q.UserId == parentId);

                var watermarkText = string.IsNullOrEmpty(certificate.WaterMarkText)
                        ? setting?.WaterMarkText ?? ""
                        : certificate.WaterMarkText;

                int fontSize = 60;
                decimal opacity = 0.6M;

                if (!string.IsNullOrEmpty(watermarkText))
                {
                    // Escapes the five XML-special characters by hand, because the text goes
                    // inside an SVG text element. For example, A&B becomes A&amp;B.
                    var escapedText = watermarkText
                        .Replace("&", "&amp;")
                        .Replace("<", "&lt;")
                        .Replace(">", "&gt;")
                        .Replace("\"", "&quot;")
                        .Replace("'", "&apos;");

                    // The viewBox is 1123 × 794, about A4 landscape at 96 pixels per inch. The
                    // centre is therefore (561.5, 397), and the text is anchored there and rotated
                    // −45 degrees around it to run diagonally across the page.
                    double cx = 1123 / 2.0;
                    double cy = 794 / 2.0;

                    var watermarkSvg = $@"<svg class=""bg-svg"" viewBox=""0 0 1123 794"" fill=""none"" xmlns=""http://www.w3.org/2000/svg"">
            <text x=""{cx}"" y=""{cy}"" font-size=""{fontSize}"" font-family=""Arial, sans-serif"" fill=""#151529"" opacity=""{opacity}"" text-anchor=""middle"" dominant-baseline=""middle"" transform=""rotate(-45 {cx} {cy})"">{escapedText}</text>
        </svg>";
                    htmlContent = htmlContent.Replace("{watermark_svg}", watermarkSvg);
                }
                else
                {
                    // Watermarking is on but no text is available, so a fixed, nearly transparent
                    // decorative graphic fills the placeholder instead.
                    htmlContent = htmlContent.Replace("{watermark_svg}", @"<svg class=""bg-svg remove-svg"" viewBox=""0 0 649 438"" fill=""none"" xmlns=""http://www.w3.org/2000/svg"">
            <g opacity=""0.05"">
                <path d=""M75.0967 299.307C89.4606 303.232 97.7538 296.893 108.097 292.432L121.942 316.412C141.795 350.799 119.329 349.348 114.45 367.47C96.3266 362.628 86.3403 382.816 66.4871 348.429L52.642 324.449C61.6867 317.716 71.3127 313.709 75.0967 299.307ZM79.5039 306.941C75.1543 316.949 67.7792 322.168 61.4846 326.424L72.2636 345.094C77.0201 353.332 80.8303 357.651 83.8193 359.9C86.5513 361.956 88.7436 362.405 90.9861 362.361C93.9179 362.302 96.2754 361.548 100.935 360.72C103.652 360.237 106.745 359.854 110.173 360.059C111.711 356.987 113.59 354.5 115.367 352.388C118.414 348.767 120.246 347.102 121.761 344.593C122.92 342.674 123.627 340.552 123.212 337.158C122.758 333.445 120.922 327.986 116.166 319.747L105.387 301.077C98.5568 304.399 90.3453 308.177 79.5039 306.941Z"" fill=""#151529"" />
            </g>
        </svg>");
                }
            }
            else
            {
                // With watermarking off the placeholder is removed, so the literal token never
                // appears in the PDF.
                htmlContent = htmlContent.Replace("{watermark_svg}", "");
            }

            string? browserPath = null;
            string[] commonPaths = new[]
            {
                "/usr/bin/google-chrome",
                "/usr/bin/google-chrome-stable",
                "/usr/bin/chromium",
                "/usr/bin/chromium-browser",
                "/snap/bin/chromium",
                "/usr/local/bin/chrome",
                "/usr/local/bin/chromium"
            };
            
            // Uses the first listed browser executable that exists. When none does, ExecutablePath
            // stays unset and PuppeteerSharp uses its own default browser.
            foreach (var path in commonPaths)
            {
                if (System.IO.File.Exists(path))
                {
                    browserPath = path;
                    break;
                }
            }
            
            // Headless rendering with the sandbox disabled, which lets the browser start in
            // environments such as containers that run it as root.
            var launchOptions = new LaunchOptions
            {
                Headless = true,
                Args = new[]
                {
                    "--no-sandbox",
                    "--disable-setuid-sandbox"
                }
            };
            

            if (!string.IsNullOrEmpty(browserPath) && System.IO.File.Exists(browserPath))
            {
                launchOptions.ExecutablePath = browserPath;
            }
            

            IBrowser? browser = null;
            try
            {
                browser = await Puppeteer.LaunchAsync(launchOptions);
            }
            catch (Exception launchEx)
            {
                // A retry happens only when no path was set and the error says a file was missing.
                // It tries each existing listed path in turn and resets ExecutablePath after each
                // failure.
                if (string.IsNullOrEmpty(launchOptions.ExecutablePath) && launchEx.Message.Contains("No such file or directory"))
                {
                    var paths = new[] { "/usr/bin/google-chrome", "/usr/bin/google-chrome-stable", "/usr/bin/chromium", "/usr/bin/chromium-browser", "/snap/bin/chromium", "/usr/local/bin/chrome", "/usr/local/bin/chromium" };
                    
                    foreach (var path in paths)
                    {
                        if (System.IO.File.Exists(path))
                        {
                            launchOptions.ExecutablePath = path;
                            try
                            {
                                browser = await Puppeteer.LaunchAsync(launchOptions);
                                break;
                            }
                            catch (Exception retryEx)
                            {
                                _logger.LogWarning(retryEx, "Failed to launch browser with path {Path}, trying next path", path);
                                launchOptions.ExecutablePath = null;
                            }
                        }
                    }
                }

                // If every attempt failed, the original launch exception is rethrown and the outer
                // catch turns it into a Status 500 result.
                if (browser == null)
                {
                    throw;
                }
            }

            byte[] pdfBytes;
            // Disposing the browser closes it as soon as the PDF bytes are captured, even when
            // rendering throws.
            using (browser)
            {
                using var page = await browser.NewPageAsync();
                await page.SetContentAsync(htmlContent);

                // Waiting for network idle lets the remote signature image load before printing.
                // The data-URI QR code needs no such wait.
                await page.WaitForNetworkIdleAsync();
                // PrintBackground keeps the template's colours. Zero margins at scale 1 let the
                // 1123 × 794 layout fill the landscape A4 page.
                pdfBytes = await page.PdfDataAsync(new PdfOptions
                {
                    Format = PuppeteerSharp.Media.PaperFormat.A4,
                    Landscape = true,
                    PrintBackground = true,
                    PreferCSSPageSize = false,
                    Scale = 1,
                    MarginOptions = new PuppeteerSharp.Media.MarginOptions
                    {
                        Top = "0px",
                        Right = "0px",
                        Bottom = "0px",
                        Left = "0px"
                    }
                });
            }

            using var stream = new MemoryStream(pdfBytes);

            // A non-200 upload status is turned into an exception, so it ends in the same Status
            // 500 result as other failures.
            dynamic uploadResponse = await _fileStorage.UploadStreamFileAsync(stream, fileName, "application/pdf");
            if (uploadResponse.Status != 200)
                throw new IOException((string)uploadResponse.Message);

            // The returned link is signed for seven days, like links for certificates that are
            // already stored.
            string signedUrl = await GetSignedUrlForStoredCertificateAsync(fileName);

            responseBody.SignedUrl = signedUrl;
            responseBody.Status = 200;
            responseBody.FileName = fileName;
        }
        catch (Exception ex)
        {
            

            // Only the exception message is kept in Error. Callers see Status 500 and that text,
            // never the exception itself.
            responseBody.Status = 500;
            responseBody.Error = ex.Message;
        }

        return responseBody;
    }
}
