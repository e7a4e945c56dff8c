/*
 * Computes per-category training counts for a dashboard and renders a user's training attestation
 * as a PDF. The analytics path runs one grouped query by training category and progress status,
 * then derives every total from that small in-memory list. The attestation path loads the current
 * user's assigned training and the tenant's organization, fills an HTML template with user,
 * organization and training fields, and prints it to PDF through a headless Chromium browser
 * driven by PuppeteerSharp. Both methods rely on the repositories, tenant settings and template
 * utilities held as fields of this partial class.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Extensions;
using elralin.Application.Features.Commands.TrainingCommands;
using elralin.Application.Features.Queries.DashboardQueries;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.RelationshipInterfaces;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Requests.UserRequests.Trainings;
using elralin.Application.Responses.UserResponses;
using elralin.Application.Responses.UserResponses.Dashboard;
using elralin.Application.Responses.UserResponses.UserTrainings;
using elralin.Application.Services.RelationshipServices;
using elralin.Application.Utils;
using elralin.Application.Utils.Templates;
using elralin.Domain.Constants;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.SectionAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Repository.Master.TrainingRepositories;
using elralin.Infrastructure.Repository.User.AdminRepositories;
using elralin.Infrastructure.Repository.User.TrainingRepositories;
using elralin.Infrastructure.Repositroy.Master.OrganizationRepositories;
using elralin.Infrastructure.Repositroy.Master.QuestionRepositories;
using elralin.Infrastructure.Repositroy.User.AdminRepositories;
using elralin.Infrastructure.Repositroy.User.TrainingRepositories;
using elralin.Shared.Abstractions;
using elralin.Shared.AppSettings;
using elralin.Shared.Enums;
using elralin.Shared.Enums.EntityEnums;
using elralin.Shared.Enums.QuestionEnums;
using elralin.Shared.Enums.Training;
using elralin.Shared.Http;
using elralin.Shared.Result;
using Newtonsoft.Json;
using PuppeteerSharp;
using Scrutor;
using System;
using System.Linq;
using System.Net;
using System.Runtime.Intrinsics.X86;
using System.Text;
using System.Threading.Tasks;


namespace elralin.Application.Services.UserServices.TrainingServices
{
    public partial class UserTrainingService
        : IUserTrainingService, IAppService
    {
        /// <summary>
        /// Takes an already-filtered query so callers choose which assignments are counted.
        /// Grouping by category and status returns at most one row per pair, and all later counting
        /// runs on that list without touching the database again.
        /// </summary>
        public async Task<UserTrainingAnalyticsResponse> GetTrainingAnalyticsAsync(
    IQueryable<AssignedTraining> trainingsQuery)
        {
            // 🔥 SINGLE DB HIT
            var grouped = await trainingsQuery
                .GroupBy(q => new
                {
                    q.Training.Category,
                    q.ProgressStatus
                })
                .Select(g => new
                {
                    g.Key.Category,
                    g.Key.ProgressStatus,
                    Count = g.Count()
                })
                .ToListAsync();

            // Assigned totals add every status row in a category, while Pending and Completed take
            // one exact row. Example: rows (Policy, Pending, 3), (Policy, Completed, 2) and
            // (Policy, null, 1) give AssignedPolicy 6, PendingPolicy 3 and CompletedPolicy 2. Any
            // status other than Pending or Completed is counted only in the Assigned figure. A
            // category with no rows yields 0 everywhere.
            return new UserTrainingAnalyticsResponse
            {
                AssignedCompany = grouped.Where(x => x.Category == TrainingCategoryEnum.Company).Sum(x => x.Count),
                AssignedPolicy = grouped.Where(x => x.Category == TrainingCategoryEnum.Policy).Sum(x => x.Count),
                AssignedProcedure = grouped.Where(x => x.Category == TrainingCategoryEnum.Procedure).Sum(x => x.Count),
                AssignedCourse = grouped.Where(x => x.Category == TrainingCategoryEnum.Course).Sum(x => x.Count),
                AssignedHippaCourse = grouped.Where(x => x.Category == TrainingCategoryEnum.HippaCourse).Sum(x => x.Count),
                AssignedHippaPolicy = grouped.Where(x => x.Category == TrainingCategoryEnum.HippaPolicy).Sum(x => x.Count),

                PendingCompany = Count(TrainingCategoryEnum.Company, TrainingProgressStatus.Pending),
                PendingPolicy = Count(TrainingCategoryEnum.Policy, TrainingProgressStatus.Pending),
                PendingProcedure = Count(TrainingCategoryEnum.Procedure, TrainingProgressStatus.Pending),
                PendingCourse = Count(TrainingCategoryEnum.Course, TrainingProgressStatus.Pending),
                PendingHippaCourse = Count(TrainingCategoryEnum.HippaCourse, TrainingProgressStatus.Pending),
                PendingHippaPolicy = Count(TrainingCategoryEnum.HippaPolicy, TrainingProgressStatus.Pending),

                CompletedCompany = Count(TrainingCategoryEnum.Company, TrainingProgressStatus.Completed),
                CompletedPolicy = Count(TrainingCategoryEnum.Policy, TrainingProgressStatus.Completed),
                CompletedProcedure = Count(TrainingCategoryEnum.Procedure, TrainingProgressStatus.Completed),
                CompletedCourse = Count(TrainingCategoryEnum.Course, TrainingProgressStatus.Completed),
                CompletedHippaCourse = Count(TrainingCategoryEnum.HippaCourse, TrainingProgressStatus.Completed),
                CompletedHippaPolicy = Count(TrainingCategoryEnum.HippaPolicy, TrainingProgressStatus.Completed),
            };

            // 🔥 local function (NO repeated LINQ DB calls)
            int Count(TrainingCategoryEnum cat, TrainingProgressStatus? status)
                => grouped.FirstOrDefault(x => x.Category == cat && x.ProgressStatus == status)?.Count ?? 0;
        }

        /// <summary>
        /// Builds the attestation for one of the current user's trainings and returns the PDF bytes
        /// with a file name, or NotFound when no matching assignment exists.
        /// </summary>
        public async Task<ApiResult<AttestationPdfDownloadResponse>> GenerateAttestationPdfAsync(
    Guid assignedTrainingId,
    TrainingCategoryEnum type)
        {
            // The lookup below is scoped by this user's Id, so the query can only match the
            // caller's own assignments.
            var user = await _currentUser.GetRequiredUserAsync<User>();

            // Matches on TrainingId, not the assignment's own key, and also requires the
            // training's category to equal the requested type. If the id is right but the type is
            // wrong, no row matches.
            var at = await _assignedTrainingRepository.GetAsTrackingAsync(x =>
                x.UserId == user.Id &&
                x.TrainingId == assignedTrainingId &&
                x.Training.Category == type);

            // Returns before any template or browser work starts.
            if (at == null)
                return _apiResult.NotFound("Attestation is not available");

            // The organization may be null; the fields below read it through null-conditional
            // access, so they stay null instead of throwing.
            var organization = await _organziationRepository
                .GetOrganizationByTenantId(_tenantSettings.Id);

            var keyValuePairs = new StringBuilder();

            // An assignment that has no attestation time yet is printed with the current UTC time
            // instead.
            var attestationAt = at.AttestationAt ?? DateTime.UtcNow;
            // Null when no organization is found, in which case the template reader is given null
            // as the name.
            var templateName = organization?.AttestationTemplate;

            // Property names act as the template's placeholder keys. The organization name is
            // exposed under three keys, so a template that uses any one of them renders it. All
            // dates use the "MMMM dd, yyyy" pattern. The verification id is the training id passed
            // in by the caller.
            var obj = new
            {
                UserName = user.GetName(),
                user.LastName,
                user.FirstName,
                Email = user.EmailAddress,
                user.PhoneNumber,

                TrainingTitle = at.Training?.Title,
                CompanyName = organization?.Name,
                Organization = organization?.Name,
                OrganizationName = organization?.Name,

                CompanyAddress = organization?.Address,
                CompanyLogo = organization?.Logo,

                DownloadDate = $"{DateTime.UtcNow:MMMM dd, yyyy}",
                AttestationDate = $"{attestationAt:MMMM dd, yyyy}",

                VerificationId = assignedTrainingId,
                StartDate = at.CreatedAt.ToString("MMMM dd, yyyy"),
                Department = user.Department?.Title
            };

            var keys = Array.Empty<string>();
            foreach (var key in keys)
            {
                keyValuePairs.AppendLine($"{WebUtility.HtmlEncode(key)}|{Guid.NewGuid()}```");
            }

            var keyValues = keyValuePairs.ToString();

            // PDF generation
            var options = new LaunchOptions
            {
                Headless = true,
                Args = new[]
                {
            "--no-sandbox",
            "--disable-setuid-sandbox",
            "--disable-dev-shm-usage",
            "--disable-gpu",
            "--disable-crash-reporter",
            "--disable-crashpad",
            "--disable-features=CrashReporting",
            "--no-first-run",
            "--no-zygote",
            "--disable-extensions",
            "--disable-background-networking",
            "--disable-sync",
            "--disable-component-extensions-with-background-pages",
            "--disable-default-apps",
            "--mute-audio",
            "--disable-dev-tools",
            "--disable-breakpad",
            "--metrics-recording-only",
            "--disable-features=MediaRouter,Translate,BlinkGenPropertyTrees",
        }
            };

            // Each call launches its own browser process. The using declarations dispose the page
            // and the browser when the method returns, including when it fails partway.
            using var browser = await Puppeteer.LaunchAsync(options);
            using var page = await browser.NewPageAsync();

            // Reads the raw HTML, then substitutes the values of obj into it, before anything is
            // inserted before the closing body tag.
            var html = await _fileParseUtil.ReadTemplate(templateName);
            html = _renderTemplateUtil.RenderHtmlTemplate(html, obj);
            html = html.Replace("</body>", keyValues + "</body>");

            // Loads the HTML straight into the page rather than navigating to a URL, so any
            // relative resource paths in the template have no base address.
            await page.SetContentAsync(html);

            // Prints at 60% scale on US Letter paper with 20 mm left and right margins. The top
            // and bottom margins keep the library defaults.
            var pdf = await page.PdfDataAsync(new PdfOptions
            {
                Format = PaperFormat.Letter,
                Scale = 0.6M,
                MarginOptions = new MarginOptions
                {
                    Left = "20mm",
                    Right = "20mm"
                }
            });

            // The download name is built from the user's display name, the same value given to the
            // template as UserName.
            var response = new AttestationPdfDownloadResponse(
                $"attestation-{user.GetName()}.pdf",
                pdf
            );

            // The PDF bytes are returned in memory; nothing is written to storage here.
            return _apiResult.Success("Pdf downloaded", response);
        }
    }
}
