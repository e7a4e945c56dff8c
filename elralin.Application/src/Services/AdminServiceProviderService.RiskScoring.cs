/*
 * Computes a provider's risk score as a weighted average over its assessments, and returns a
 * filtered, sorted and paged list of providers. GetRiskAssessmentWeightagesAsync confirms the
 * provider exists and then calls CalculateRiskScoreInternalAsync. That method builds its entries
 * through GetVendorAssessmentsInfoAsync and averages them by weightage. The entry list is then
 * built a second time for the response. GetAllServiceProvidersAsync builds one query from optional
 * filters, counts it, and then reads one page of projected rows.
 */
using System.Dynamic;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces;
using elralin.Application.Requests;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data;
using elralin.Shared.Abstractions;
using elralin.Shared.Constants;
using elralin.Shared.Enums;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System.Net.Http.Headers;


namespace elralin.Application.Services
{
    public partial class AdminServiceProviderService(
        IRepository<ServiceProvider> serviceProviderRepository,
        IAdminUserService adminUserService,
        IEmailService emailService,
        IInvitationService invitationService,
        elralin.Infrastructure.Data.ApplicationDbContext context,
        IConfiguration configuration,
        IDateTimeService dateTimeService,
        IRepository<ComplianceAssessmentInstance> assessmentInstanceRepository
    ) : IAdminServiceProviderService, IAppService
    {
        /// <summary>
        /// The existence check skips soft-deleted providers. The score and the returned assessment
        /// list come from two separate calls to GetVendorAssessmentsInfoAsync, so each call queries
        /// the data again.
        /// </summary>
        public async Task<ApiResult<Responses.RiskAssessmentResponse>> GetRiskAssessmentWeightagesAsync(Guid serviceProviderId)
        {
            var provider = await serviceProviderRepository.GetSingleAsync(p => p.Id == serviceProviderId && !p.IsDeleted);
            if (provider == null)
                return ApiResult<Responses.RiskAssessmentResponse>.Failure("Service provider not found");

            var riskScore = await CalculateRiskScoreInternalAsync(serviceProviderId);
            var riskLevel = await invitationService.DetermineRiskLevelAsync(riskScore);

            var vendorAssessments = await GetVendorAssessmentsInfoAsync(serviceProviderId);

            return ApiResult<Responses.RiskAssessmentResponse>.Success(new Responses.RiskAssessmentResponse
            {
                ServiceProviderId = serviceProviderId,
                CompanyName = provider.CompanyName,
                RiskScore = riskScore,
                RiskLevel = riskLevel,
                NumberOfApplicants = provider.NumberOfApplicants,
                VendorAssessments = vendorAssessments
            });
        }

        /// <summary>
        /// The result is the weighted mean of the entry scores, sum(w*s)/sum(w), because dividing
        /// by 100 and later multiplying by 100 cancel out. For example, a self-assessment with
        /// weight 50 and score 75 plus a risk assessment with weight 30 and score 40 give
        /// 37.5+12=49.5. Dividing by 80 and multiplying by 100 gives 61.875, which rounds to 61.88.
        /// It returns 0 for an unknown provider, for no entries, or for a zero total weight.
        /// </summary>
        private async Task<decimal> CalculateRiskScoreInternalAsync(Guid serviceProviderId)
        {
            var provider = await invitationService.GetServiceProviderByIdAsync(serviceProviderId);
            if (provider == null)
                return 0;

            var vendorAssessments = await GetVendorAssessmentsInfoAsync(serviceProviderId);
            if (vendorAssessments.Count == 0)
                return 0;

            decimal totalWeightedRisk = 0;
            decimal totalWeightage = 0;

            foreach (var va in vendorAssessments)
            {
                decimal assessmentRiskScore = 0;

                // An entry of any other type, or a risk assessment without a score, keeps a score
                // of 0 but still adds its weightage. It therefore lowers the average instead of
                // being ignored.
                if (va.AssessmentType == "SelfAssessment")
                {
                    if (va.SelfAssessmentRiskScore.HasValue)
                        assessmentRiskScore = va.SelfAssessmentRiskScore.Value;
                    else if (!string.IsNullOrEmpty(va.SelfAssessmentStage))
                        assessmentRiskScore = GetScoreFromSelfAssessment(va.SelfAssessmentStage);
                }
                else if (va.AssessmentType == "RiskAssessment" && va.RiskAssessmentScore.HasValue)
                {
                    assessmentRiskScore = va.RiskAssessmentScore.Value;
                }

                // Negative weightages could cancel out the total to 0, and the check below guards
                // that division.
                totalWeightedRisk += (va.Weightage / 100m) * assessmentRiskScore;
                totalWeightage += va.Weightage;
            }

            if (totalWeightage == 0)
                return 0;

            var finalRiskScore = Math.Round((totalWeightedRisk / totalWeightage) * 100, 2);

            // Keeps the score in the range 0 to 100 in case an input score falls outside that
            // range.
            finalRiskScore = Math.Max(0, Math.Min(100, finalRiskScore));

            // When the invitation service flags the company name, the score is capped at 30. Lower
            // scores pass through unchanged.
            if (invitationService.LooksLikeTestData(provider.CompanyName))
            {
                finalRiskScore = Math.Min(finalRiskScore, 30m);
            }

            return finalRiskScore;
        }

        /// <summary>
        /// Maps a stage name to a score using an exact, case-sensitive match. "Excel" and any
        /// unrecognised stage both give 0.
        /// </summary>
        private decimal GetScoreFromSelfAssessment(string selfAssessmentStage)
        {
            return selfAssessmentStage switch
            {
                "Discover" => 95m,
                "Explore" => 75m,
                "Initiate" => 55m,
                "Expand" => 20m,
                "Excel" => 0m,
                _ => 0m
            };
        }

        /// <summary>
        /// Builds at most one self-assessment entry, with a fixed weight of 50 and one user. After
        /// it come one entry for each non-deleted, non-archived compliance assessment whose
        /// weightage resolves to a non-zero value. An unknown provider yields an empty list.
        /// </summary>
        private async Task<List<Responses.VendorAssessmentInfo>> GetVendorAssessmentsInfoAsync(Guid serviceProviderId)
        {
            var result = new List<Responses.VendorAssessmentInfo>();

            var serviceProvider = await invitationService.GetServiceProviderByIdAsync(serviceProviderId);
            if (serviceProvider == null)
                return result;

            var hasSelfAssessmentAnswers = await invitationService.HasSelfAssessmentAnswersAsync(serviceProviderId);
            if (hasSelfAssessmentAnswers)
            {
                var stage = await invitationService.CalculateSelfRiskBandAsync(serviceProviderId);
                decimal calculatedRiskScore = GetScoreFromSelfAssessment(stage);

                result.Add(new Responses.VendorAssessmentInfo
                {
                    AssessmentType = "SelfAssessment",
                    NumberOfUsers = 1,
                    Weightage = 50,
                    SelfAssessmentStage = stage,
                    SelfAssessmentRiskScore = calculatedRiskScore
                });
            }

            // The template is loaded with each instance because its Title and Weightage are read
            // below.
            var complianceAssessments = await assessmentInstanceRepository.GetListAsync(
                filter: a => a.VendorId == serviceProviderId && 
                            !a.IsDeleted && 
                            a.Status != ComplianceAssessmentStatus.Archived,
                thenInclude: q => q.Include(a => a.Template)
            );

            // Required documents are read once and then matched in memory against every
            // assessment.
            var serviceProviderDocuments = await context.ServiceProviderDocuments
                .Where(spd => spd.ServiceProviderId == serviceProviderId && 
                              spd.IsDocumentRequired == true && 
                              !spd.IsDeleted)
                .ToListAsync();

            foreach (var assessment in complianceAssessments)
            {
                // Sums the weightage of each required document whose title contains the template
                // title, or any of the assessment's document type values, ignoring case. A null
                // weightage counts as 0. One document can match several assessments and then
                // counts toward each of them.
                var templateWeightage = serviceProviderDocuments
                    .Where(spd => 
                        spd.DocumentTitle.Contains(assessment.Template.Title, StringComparison.OrdinalIgnoreCase) ||
                        (assessment.DocumentTypeValues != null && assessment.DocumentTypeValues.Any(dt => 
                            spd.DocumentTitle.Contains(dt, StringComparison.OrdinalIgnoreCase))))
                    .Sum(spd => spd.Weightage ?? 0);

                // The template weightage is treated as a fraction and scaled to a percentage. The
                // int cast truncates, so 0.333 becomes 33.
                if (templateWeightage == 0 && assessment.Template.Weightage.HasValue)
                    templateWeightage = (int)(assessment.Template.Weightage.Value * 100);

                // An assessment whose weightage is still 0 is left out of the list completely.
                if (templateWeightage == 0)
                    continue;

                int numberOfApplicants = 0;
                if (!string.IsNullOrEmpty(assessment.AssignedVendorAdminUsers))
                {
                    var emails = assessment.AssignedVendorAdminUsers.Split(',')
                        .Select(e => e.Trim())
                        .Where(e => !string.IsNullOrEmpty(e))
                        .ToList();
                    numberOfApplicants = emails.Count;
                }

                result.Add(new Responses.VendorAssessmentInfo
                {
                    AssessmentType = "RiskAssessment",
                    NumberOfUsers = numberOfApplicants,
                    Weightage = templateWeightage,
                    AssessmentInstanceId = assessment.Id,
                    RiskAssessmentScore = assessment.ResultScore,
                    ExpiryDate = assessment.ExpiryDate ?? assessment.ValidityEndDate
                });
            }

            return result;
        }

        /// <summary>
        /// Each filter applies only when its argument is supplied. The filters combine with AND.
        /// </summary>
        public async Task<ApiResult<PagedResult<Responses.ServiceProviderListResponse>>> GetAllServiceProvidersAsync(int pageNumber, int pageSize, string? searchTerm, string? status, Guid? organizationId = null, string? sortOrder = null, string? sortColumn = null)
        {
            try
            {
                var query = serviceProviderRepository.Query
                    .Where(p => !p.IsDeleted);

                if (organizationId.HasValue)
                {
                    query = query.Where(p => p.OrganizationId == organizationId.Value);
                }

                if (!string.IsNullOrEmpty(searchTerm))
                {
                    // Both sides are lowercased, so the search is case-insensitive inside the
                    // query. It matches any part of the company name, business type or primary
                    // email.
                    var searchLower = searchTerm.ToLower();
                    query = query.Where(p =>
                        p.CompanyName.ToLower().Contains(searchLower) ||
                        p.BusinessType.ToLower().Contains(searchLower) ||
                        p.PrimaryEmail.ToLower().Contains(searchLower));
                }

                // The status is parsed ignoring case. A value that is not an OnboardingStatus name
                // or number adds no filter instead of causing an error.
                if (!string.IsNullOrEmpty(status) && Enum.TryParse<OnboardingStatus>(status, true, out var statusEnum))
                {
                    query = query.Where(p => p.OnboardingStatus == statusEnum);
                }

                // Newest CreatedOn first is passed in as the default ordering for ApplySorting.
                query = query.ApplySorting(sortColumn, sortOrder, defaultSort: q => q.OrderByDescending(p => p.CreatedOn));

                // The count is taken after filtering but before paging, so TotalCount covers every
                // match, not just this page.
                var totalCount = await query.CountAsync();

                // Page numbers start at 1, so page 3 with a size of 20 skips 40 rows. The
                // projection reads only the listed columns.
                var serviceProviders = await query
                    .Skip((pageNumber - 1) * pageSize)
                    .Take(pageSize)
                    .Select(p => new
                    {
                        p.Id,
                        p.CompanyName,
                        p.PrimaryContactFirstName,
                        p.PrimaryContactLastName,
                        p.PrimaryEmail,
                        p.PrimaryPhone,
                        p.OnboardingStatus, 
                        p.NumberOfApplicants,
                        p.CreatedOn,
                        p.LastModifiedOn
                    })
                    .ToListAsync();

                // Trim removes the stray space when either part of the contact name is empty. The
                // status enum becomes its name as a string.
                var results = serviceProviders.Select(p => new Responses.ServiceProviderListResponse
                {
                    Id = p.Id,
                    CompanyName = p.CompanyName,
                    PrimaryContactName = $"{p.PrimaryContactFirstName} {p.PrimaryContactLastName}".Trim(),
                    PrimaryEmail = p.PrimaryEmail,
                    PrimaryPhone = p.PrimaryPhone,
                    OnboardingStatus = p.OnboardingStatus.ToString(), 
                    NumberOfApplicants = p.NumberOfApplicants,
                    CreatedOn = p.CreatedOn,
                    LastModifiedOn = p.LastModifiedOn
                }).ToList();

                var pagedResult = new PagedResult<Responses.ServiceProviderListResponse>
                {
                    Items = results,
                    TotalCount = totalCount,
                    PageNumber = pageNumber,
                    PageSize = pageSize
                };

                return ApiResult<PagedResult<Responses.ServiceProviderListResponse>>.Success(pagedResult);
            }
            catch (Exception ex)
            {
                // Any exception during the query becomes a failure result that carries the
                // exception message.
                return ApiResult<PagedResult<Responses.ServiceProviderListResponse>>.Failure($"An error occurred: {ex.Message}");
            }
        }
    }
}
