/*
 * Holds the shared request handling for user training controllers. A subclass supplies the
 * training category through Type and the service through the constructor. Each protected Core
 * method forwards its arguments, plus that category, to IUserTrainingService. Most handlers return
 * the service result through ToActionResult unchanged, while the two PDF handlers send the
 * returned bytes as a file on success. Routes, permissions and response metadata sit on the
 * subclasses, which choose which Core methods to expose.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Requests;
using elralin.Application.Requests.AdminRequests;
using elralin.Application.Requests.UserRequests.UserTrainings;
using elralin.Application.Responses;
using elralin.Application.Responses.UserResponses;
using elralin.Application.Responses.UserResponses.UserTrainings;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;
using elralin.Shared.Enums.Training;
using elralin.Shared.Responses;
using System;
using System.Threading.Tasks;

namespace elralin.PublicApi.Controllers.UserControllers.UserTrainings;

/// <summary>
/// AuthorizeAttribute is inherited, so it requires an authenticated user for every action declared
/// in derived controllers as well.
/// </summary>
[ApiVersion("1.0")]
[ApiController]
[Authorize]
public abstract class UserTrainingControllerBase : ControllerBase
{
    protected readonly IUserTrainingService TrainingService;
    /// <summary>
    /// Type is abstract, so each concrete controller must pick its category. Every Core method
    /// reads it at call time instead of taking it as a parameter, so a shared handler cannot be
    /// aimed at another category.
    /// </summary>
    protected abstract TrainingCategoryEnum Type { get; }

    protected UserTrainingControllerBase(IUserTrainingService trainingService)
    {
        TrainingService = trainingService;
    }

    protected async Task<IActionResult> GetTrainingsCore(GetAllUserTrainingRequest request)
    {
        // Type travels with the request so that one service can serve all categories. For the
        // procedures controller this is TrainingCategoryEnum.Procedures.
        var result = await TrainingService.GetAllAsync(request, Type);
        return result.ToActionResult();
    }

    protected async Task<IActionResult> GetTrainingByIdCore(Guid id)
    {
        var result = await TrainingService.GetByIdAsync(id, Type);
        return result.ToActionResult();
    }

    protected async Task<IActionResult> GetTrainingAnalyticsCore()
    {
        var result = await TrainingService.GetAnalyticsAsync(Type);
        return result.ToActionResult();
    }

    protected async Task<IActionResult> PostTrainingAsyncCore(PostTrainingAssessmentResult request)
    {
        // The service method is spelled PostTraingAssesssmentResult and is called as it stands.
        // From here on the category is passed first, whereas GetAllAsync and GetByIdAsync take it
        // last.
        var result = await TrainingService.PostTraingAssesssmentResult(Type, request);
        return result.ToActionResult();
    }

    protected async Task<IActionResult> MarkModuleAsCompletedAsyncCore(MarkModuleAsCompletedRequest request)
    {
        var result = await TrainingService.MarkModuleAsCompletedAsync(Type, request);
        return result.ToActionResult();
    }

    protected async Task<IActionResult> StartModuleTrainingAsyncCore(PostTrainingStartedRequest request)
    {
        var result = await TrainingService.StartModuleTrainingAsync(Type, request);
        return result.ToActionResult();
    }

    protected async Task<IActionResult> StartTrainingAssignedAssessmentAsyncCore(PostTrainingAssessmentStartedRequest request)
    {
        var result = await TrainingService.StartTrainingAssignedAssessmentAsync(Type, request);
        return result.ToActionResult();
    }

    protected async Task<IActionResult> MarkTrainingAsCompletedAsyncCore(MarkedAsCompleteTrainingRequest request)
    {
        var result = await TrainingService.MarkTrainingAsCompletedAsync(Type, request);
        return result.ToActionResult();
    }

    protected async Task<IActionResult> GetAttemptsCore(Guid assignedTrainingId)
    {
        var result = await TrainingService.GetAttemptsAsync(Type, assignedTrainingId);
        return result.ToActionResult();
    }

    protected async Task<IActionResult> StartExpiredRetakeCore(Guid assignedTrainingId)
    {
        var result = await TrainingService.StartExpiredRetakeAsync(Type, assignedTrainingId);
        return result.ToActionResult();
    }

    protected async Task<IActionResult> DownloadCertificateAsyncCore(Guid trainingId)
    {
        var result = await TrainingService.DownloadCertificateAsync(Type, trainingId);
        return result.ToActionResult();
    }

    protected async Task<IActionResult> DownloadAttestationPdfCore(Guid assignedTrainingId)
    {
        var result = await TrainingService.DownloadAttestationPdfAsync(Type, assignedTrainingId);
        // On failure the service's error result is returned before Value is read, so PdfBytes and
        // FileName are only touched on success.
        if (!result.IsSuccess) return result.ToActionResult();
        // Passing a file name makes ASP.NET Core send a Content-Disposition attachment header, so
        // the PDF is offered as a download with that name.
        return File(result.Value.PdfBytes, "application/pdf", result.Value.FileName);
    }

    protected async Task<IActionResult> DownloadTrainingPdfCore(Guid assignedTrainingId, bool replaceCloudFile = false)
    {
        var result = await TrainingService.DownloadTrainingPdfAsync(Type, assignedTrainingId, replaceCloudFile);
        if (!result.IsSuccess) return result.ToActionResult();
        // This follows the same success-only file path as the attestation handler.
        // replaceCloudFile only travels to the service and does not change how the bytes are
        // returned here.
        return File(result.Value.PdfBytes, "application/pdf", result.Value.FileName);
    }

    protected async Task<IActionResult> TrainingContentsCompletionAsyncCore(MarkUploadedContentAsCompletedRequest request)
    {
        var result = await TrainingService.TrainingContentsCompletionAsync(Type, request);
        return result.ToActionResult();
    }

    /// <summary>
    /// The content id and the attachment id are both required, and they are passed in that order
    /// after the category.
    /// </summary>
    protected async Task<IActionResult> GetVideoSubtitleAsyncCore(Guid contentId, Guid attachmentId)
    {
        var result = await TrainingService.GetVideoSubtitleAsync(Type, contentId, attachmentId);
        return result.ToActionResult();
    }

}
