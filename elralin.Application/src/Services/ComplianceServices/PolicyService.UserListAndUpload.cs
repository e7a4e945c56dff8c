/*
 * Serves two parts of the policy service: a paged, filtered list of the signed-in user's policy
 * assignments, and storage of an uploaded policy file. The list query starts from the caller's own
 * assignments with the requested status, narrows them by one search mode, and pages the result in
 * the database. It then maps the rows to responses and rewrites attestation times into the user's
 * time zone and formats, taken from the token. The upload gives each file a unique stored name
 * under a configured directory.
 */
using AutoMapper;
using FluentEmail.Core.Models;
using Google;
using Google.Cloud.Storage.V1;
using Google.Apis.Upload;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System.Dynamic;
using static Google.Apis.Requests.BatchRequest;

namespace elralin.Application.Services.ComplianceServices
{
	public partial class PolicyService : IPolicyService, IAppService
	{
		public async Task<ApiResult<PagedResult<PolicyUserResponse>>> GetPolicyUsersByFilter(GetUserPolicyRequest request)
		{
			try
			{
				var activeUser = await GetActiveUserAsync();
				if (activeUser == null)
				{
					return ApiResult.ResponseUnauthorized("No active user session.");
				}

				// Both filters always apply, so every search mode below only narrows this set;
				// Policy and PolicyCategory are loaded for the mapping.
				var policy = (IQueryable<PolicyUser>)_context.PolicyUsers.Include(i => i.Policy).ThenInclude(il => il.PolicyCategory).Where(i => i.UserId == activeUser.Id && (int)i.Status == (int)request.PolicyStatus);

				switch (request.QueryType)
				{
					case GetUserPolicyRequestQueryType.All:
						break;
					case GetUserPolicyRequestQueryType.Policy:
						// A null SearchQuery makes Trim throw here, and the catch below turns that
						// into a server-error result.
						policy = policy.Where(p => EF.Functions.Like(p.Policy.PolicyName, $"%{request.SearchQuery.Trim()}%"));
						break;
					case GetUserPolicyRequestQueryType.Category:
						policy = policy.Where(p => EF.Functions.Like(p.Policy.PolicyCategory.Category, $"%{request.SearchQuery.Trim()}%"));
						break;
					case GetUserPolicyRequestQueryType.Status:
						// Because && binds tighter than ||, a row matches when its status is
						// PendingReview and the text occurs in "PendingReview", or when it is
						// Reviewed and the text occurs in "Reviewed". For example, "Review" can
						// match both statuses, while "Pend" matches only the first.
						policy = policy.Where(p => (int)p.Status == (int)Shared.Enums.ComplianceManagement.PolicyStatus.PendingReview && EF.Functions.Like("PendingReview", $"%{request.SearchQuery.Trim()}%") || (int)p.Status == (int)Shared.Enums.ComplianceManagement.PolicyStatus.Reviewed && EF.Functions.Like("Reviewed", $"%{request.SearchQuery.Trim()}%"));		
						break;
					default:
						break;
				}

				var pagedResult = await policy.ToPagedResultAsync(request.PageNumber, request.PageSize);

				// An empty page, including one past the last, is reported as not found rather than
				// as an empty success.
				if (!pagedResult.Items.Any())
				{
					return ApiResult.ResponseNotFound("No inventories found.");
				}

				var policyResponse = _mapper.Map<List<PolicyUserResponse>>(pagedResult.Items);

				var timezone = _jwtToken.ExtractTimezone();
				var dateFormat = _jwtToken.ExtractDateFormat();
				var timeFormat = _jwtToken.ExtractTimeFormat();

				foreach (var item in policyResponse)
				{
					// Values that fail to parse keep their original text.
					if (!string.IsNullOrEmpty(item.AttestedAt) &&
					 DateTime.TryParse(item.AttestedAt, out var attestedUtc))
					{
						var attestedLocal = _timezoneHelper.ConvertToLocalTime(attestedUtc, timezone);

						// The combined value joins the two format strings with a space.
						item.AttestedAt = attestedLocal.ToString($"{dateFormat} {timeFormat}");
						item.AttestedAtDate = attestedLocal.ToString($"{dateFormat}");
						item.AttestedAtTime = attestedLocal.ToString($"{timeFormat}");
					}
				}

                return ApiResult.ResponseSuccess(new PagedResult<PolicyUserResponse>(policyResponse, pagedResult.TotalCount, pagedResult.PageNumber, pagedResult.PageSize));
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
				// Gives the inner exception's message when there is one.
				return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
			}
		}

		private async Task<(string id, string path)> UploadPolicyAsync(IFormFile file)
		{
			try
			{
				var policyFileDirectory = _configuration["FilePaths:ComplianceFiles"];
				var policyFileId = Guid.NewGuid();
				// Turning backslashes into slashes lets GetFileName drop a Windows-style client
				// path on any OS, so "C:\docs\a.pdf" becomes "a.pdf".
				var originalFileName = Path.GetFileName(file.FileName.Replace('\\', '/'));
				// The GUID prefix keeps stored names distinct when the same file name is uploaded
				// twice.
				var policyFileName = $"{policyFileId.ToString()}_{originalFileName}";
				var policyFilePath = Path.Combine(policyFileDirectory, policyFileName);

				await _fileStorage.UploadFileAsync(file, policyFilePath, null);

				var uploadFileResponse = new UploadFileResponse
				{
					UploadedFileName = policyFileName,
					UploadedFilePath = policyFilePath
				};

				// Full path comes first, then the stored name.
				return (policyFilePath, policyFileName);
			}
			catch (Exception ex)
			{
				// Any failure, including a missing directory setting, yields two empty strings, so
				// callers must check for them.
				return (string.Empty, string.Empty);
			}
		}
	}
}
