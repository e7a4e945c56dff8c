/*
 * Handles signature images for the signed-in user: storing an uploaded file and recording it,
 * listing stored signatures with URLs, and deleting a record. Every method reads the current user,
 * confirms a matching Users row exists, then asks _extractParent for an owner id. Signature rows
 * are saved and filtered by that owner id rather than the caller's own id, so all users resolving
 * to the same owner share the same signatures. The database keeps storage paths, and clients get
 * URLs requested from _fileStorage when each response is built. Any exception is logged and
 * returned as a server-error result.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces.CertificateInterfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests.CertificateRequests;
using elralin.Application.Responses.CertificateResponses;
using elralin.Domain.Entities.CertificateAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices.CertificateServices;

public class AdminSignatureService(IDateTimeService dateTimeService,
    IHashService hashService,
    ITokenClaimsService tokenClaimsService,
    ICurrentUserProvider currentUser,
    DatabaseContext context,
    IConfiguration configuration,
    IFileStorageService fileStorage,
    IMapper mapper,
    IMediaAttachmentUploadService media,
    IExtractParentService extractParent,
    ILogger<AdminSignatureService> logger) : ICertificateSignatureService, IAppService
{
    private readonly IDateTimeService _dateTimeService = dateTimeService;
    private readonly IHashService _hashService = hashService;
    private readonly ITokenClaimsService _tokenClaimsService = tokenClaimsService;
    private readonly ICurrentUserProvider _currentUser = currentUser;
    private readonly DatabaseContext _context = context;
    private readonly IConfiguration _configuration = configuration;
    private readonly IFileStorageService _fileStorage = fileStorage;
    private readonly IMapper _mapper = mapper;
    private readonly IMediaAttachmentUploadService _media = media;
    private readonly IExtractParentService _extractParent = extractParent;
    private readonly ILogger<AdminSignatureService> _logger = logger;

    /// <summary>
    /// Validates the request, stores the file, then saves a Signature row; the file is written
    /// first, so a failed upload returns before any row exists that points at a missing file.
    /// </summary>
    public async Task<ApiResult<SignatureDetailResponse>> UploadSignatureAsync(UploadSignatureRequest request)
    {
        try
        {
            // Validate the request
            await request.ValidateAsync();

            // Validation errors return a bad request before any user lookup or storage call is
            // made.
            if (!request.IsValid)
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

            var userInfo = _currentUser.GetCurrentUser();

            var userExists = await _context.Users
                .Where(query => query.Id == userInfo.Id)
                .FirstOrDefaultAsync();
            // A current-user id with no matching Users row is reported as having no active
            // session.
            if (userExists == null)
            {
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            // The new row is stored under this owner id, the same id that listing and deleting
            // filter on.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // File Upload
            var signaturePath = _configuration["FilePaths:UserSignatures"];
            // Path.GetFileName drops any directory part of the client-supplied name, and the GUID
            // prefix keeps repeated uploads of one name apart, e.g. "scans/sig.png" becomes
            // "<guid>_sig.png".
            string newFileName = $"{Guid.NewGuid()}_{Path.GetFileName(request.Signature.FileName)}";
            // If the FilePaths:UserSignatures setting is missing, Path.Combine throws on the null
            // value and the catch block returns a server error.
            string fullFilePath = Path.Combine(signaturePath, newFileName);
            var signatureFile = await _fileStorage.UploadFileAsync(request.Signature, fullFilePath, null);

            // Any storage status other than 200 stops here, before a database row is written.
            if (signatureFile.Status != 200)
            {
                return ApiResult.ResponseConflict("Failed to upload signature! Please try again");
            }

            // Create Database Record
            var newSignature = new Signature()
            {
                Path = fullFilePath,
                UserId = parentId,
            };
            _context.Signatures.Add(newSignature);
            await _context.SaveChangesAsync();

            var newSignatureResponse = new SignatureDetailResponse();
            newSignatureResponse.Id = newSignature.Id;
            // A failed URL request does not fail the upload: the row is already saved, and the
            // response's Path stays unset.
            var newSignUrl = await _fileStorage.GetFileUrlAsync(fullFilePath, 30);
            if (newSignUrl.Status == 200)
            {
                newSignatureResponse.Path = newSignUrl.Location;
            }

            return ApiResult.ResponseSuccess(newSignatureResponse);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminSignatureService: {Message}", ex.Message);
            // Sends the inner exception's message when there is one, otherwise the exception's own
            // message.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Lists the owner's signatures, newest first by CreatedAt, each with a freshly requested file
    /// URL.
    /// </summary>
    public async Task<ApiResult<List<SignatureListResponse>>> GetAllSignaturesAsync()
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            var userExists = await _context.Users
                .Where(query => query.Id == userInfo.Id)
                .FirstOrDefaultAsync();
            if (userExists == null)
            {
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var signatures = await _context.Signatures
                .Where(q => q.UserId == parentId)
                .OrderByDescending(q => q.CreatedAt)
                .ToListAsync();
            // An empty result is reported as not found rather than as a successful empty list.
            if (signatures.Count == 0)
            {
                return ApiResult.ResponseNotFound("No signatures found on the server!");
            }

            var signaturesResponse = new List<SignatureListResponse>();

            // URLs are requested one at a time; a signature whose URL request does not return 200
            // is still listed, with Path left unset.
            foreach (var sign in signatures) 
            {
                var newSign = new SignatureListResponse();
                newSign.Id = sign.Id;
                var newSignUrl = await _fileStorage.GetFileUrlAsync(sign.Path, 30);
                if (newSignUrl.Status == 200)
                {
                    newSign.Path = newSignUrl.Location;
                }
                signaturesResponse.Add(newSign);
            }

            return ApiResult.ResponseSuccess(signaturesResponse);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminSignatureService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Deletes a signature only when it belongs to the caller's owner id, so an id outside that
    /// scope gets the same not-found result as an unknown id.
    /// </summary>
    public async Task<ApiResult> DeleteSignatureAsync(Guid id)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            var userExists = await _context.Users
                .Where(query => query.Id == userInfo.Id)
                .FirstOrDefaultAsync();
            if (userExists == null)
            {
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var findSignature = await _context.Signatures
                .Where(q => q.Id == id && q.UserId == parentId)
                .FirstOrDefaultAsync();
            if (findSignature == null)
            {
                return ApiResult.ResponseNotFound($"No signature found against the id '{id}'");
            }

            _context.Signatures.Remove(findSignature);
            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("Signature removed successfully!");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminSignatureService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
