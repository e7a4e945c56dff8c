/*
 * Lists a user's training assessments in two forms: open assignments and completed history
 * records. Both methods load the user by id, throw NotFoundException when it is missing, then
 * filter records by the user's organization and by the requested category. The New category takes
 * every TrainingType except Refresher, and any other category takes only Refresher. A
 * HeadOfEstablishment sees only records assigned to them, while other roles see the whole
 * organization. Each page of entities is mapped through _mapper and wrapped in a successful
 * ApiResult.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Common;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Interfaces.Services;
using elralin.Application.Models.AdminModels.TrainingModels;
using elralin.Application.Requests.AdminRequests.ApprovalRequests;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Application.Responses;
using elralin.Application.Responses.AdminResponses.ApprovalResponses;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Application.Services.Iservice;
using elralin.Application.UnitOfWork;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingHistoryAggregate;
using elralin.Domain.Services;
using elralin.Infrastructure.Entities.DomainEventLog;
using elralin.Infrastructure.MessageBroker.BackgroundJobs.IBackgroundJobService;
using elralin.Infrastructure.Notifications.UserNotificationService;
using elralin.Infrastructure.Repository.Iservice;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using elralin.Shared.Exceptions;
using elralin.Shared.Extension;
using elralin.Shared.Notifications.NotificationInterface.INotifyMessage;
using elralin.Shared.Notifications.NotificationModel;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System.Security.Claims;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService : IAdminTrainingService, IAppService
    {
        public async Task<ApiResult<PagedResult<TrainingAssessmentListResponse>>> GetAllTrainingAssessmentAsync(Guid id, TrainingCategoryEnum type, GetAllTrainingAssessmentRequest request)
        {
            #region Implementation

            // The user record supplies the organization and role that scope every query below.
            var user = await _unitOfWork.Users
                .AsQueryable()
                .WithOptimizedIncludes()
                .FirstOrDefaultAsync(u => u.Id == id);

            // A missing user surfaces as an exception rather than a failed ApiResult, so callers
            // must handle NotFoundException.
            if (user is null) throw new NotFoundException("User not found");

            PagedResult<AssignedTraining> assignments;

            // New is the only category value tested explicitly, so any other value falls to the
            // Refresher branch. With type = New, an open assignment whose TrainingType is
            // "Refresher" is excluded from this list.
            if (type == TrainingCategoryEnum.New)
            {
                // TrainingType and Status are compared as strings built from enum ToString, so
                // stored values must spell the enum names exactly or rows drop out of both
                // branches. Open work is anything whose status is not Completed.
                var assignmentHeQuery = _unitOfWork.AssignedTrainings
                    .AsQueryable()
                    .WithOptimizedIncludes()
                    .Where(at =>
                        at.OrganizationId == user.OrganizationId
                        && at.TrainingType != TrainingActionType.Refresher.ToString()
                        && at.Status != TrainingStatusType.Completed.ToString())
                    .ItemType(type.ToString());

                // The role check narrows the query before it runs, so paging counts include only
                // this user's own assignments.
                if (user.UserRole == UserRole.HeadOfEstablishment)
                {
                    assignmentHeQuery = assignmentHeQuery.Where(at => at.AssignedTo == user.Id);
                }

                // The query runs only here, with the paging and ordering taken from the request.
                assignments = await assignmentHeQuery.OrderWithPaginateAsync(request);
            }
            else
            {
                // Mirrors the New branch with the TrainingType test inverted to an equality on
                // Refresher.
                var assignmentQuery = _unitOfWork.AssignedTrainings
                    .AsQueryable()
                    .WithOptimizedIncludes()
                    .Where(at => at.OrganizationId == user.OrganizationId
                                && at.TrainingType == TrainingActionType.Refresher.ToString()
                                && at.Status != TrainingStatusType.Completed.ToString())
                    .ItemType(type.ToString());

                if (user.UserRole == UserRole.HeadOfEstablishment)
                {
                    assignmentQuery = assignmentQuery.Where(at => at.AssignedTo == user.Id);
                }

                assignments = await assignmentQuery.OrderWithPaginateAsync(request);
            }

            // The mapper converts the page of AssignedTraining entities, including its paging
            // data, into list responses.
            var response = _mapper.Map<PagedResult<TrainingAssessmentListResponse>>(assignments);

            return ApiResult<PagedResult<TrainingAssessmentListResponse>>.Success(response);

            #endregion
        }

        public async Task<ApiResult<PagedResult<TrainingAssessmentListWithVersionResponse>>> GetAllPastTrainingAssessmentAsync(Guid id, TrainingCategoryEnum type, GetAllTrainingAssessmentRequest request)
        {
            #region Implementation
            // Assigned inside one of the two category branches below.
            PagedResult<AssignedTrainingHistory> assignments;
            var user = await _unitOfWork.Users.AsQueryable()
                                                    .WithOptimizedIncludes()
                                                    .FirstOrDefaultAsync(u => u.Id == id);
            // Same lookup and failure rule as the open-assignment list.
            if (user is null) throw new NotFoundException("User not found");

            // Same category split as the open list, with the same fall-through of every non-New
            // value to Refresher.
            if (type == TrainingCategoryEnum.New)
            {
                // History records are read instead of live assignments, and Status must equal
                // Completed, so this list and the open list never take the same status.
                var assignmentHeQuery = _unitOfWork.AssignedTrainingHistories
                    .AsQueryable()
                    .WithOptimizedIncludes()
                    .Where(at =>
                        at.OrganizationId == user.OrganizationId
                        && at.TrainingType != TrainingActionType.Refresher.ToString()
                        && at.Status == TrainingStatusType.Completed.ToString())
                    .ItemType(type.ToString());

                // Heads of establishment see only their own completed records. Other roles see the
                // whole organization's history.
                if (user.UserRole == UserRole.HeadOfEstablishment)
                {
                    assignmentHeQuery = assignmentHeQuery.Where(at => at.AssignedTo == user.Id);
                }

                assignments = await assignmentHeQuery.OrderWithPaginateAsync(request);
            }
            else
            {
                var assignmentQuery = _unitOfWork.AssignedTrainingHistories
                    .AsQueryable()
                    .WithOptimizedIncludes()
                    .Where(at => at.OrganizationId == user.OrganizationId
                                && at.TrainingType == TrainingActionType.Refresher.ToString()
                                && at.Status == TrainingStatusType.Completed.ToString())
                    .ItemType(type.ToString());

                if (user.UserRole == UserRole.HeadOfEstablishment)
                {
                    assignmentQuery = assignmentQuery.Where(at => at.AssignedTo == user.Id);
                }

                assignments = await assignmentQuery.OrderWithPaginateAsync(request);
            }

            // Mapping targets the versioned response type, unlike the open list.
            var response = _mapper.Map<PagedResult<TrainingAssessmentListWithVersionResponse>>(assignments);

            Console.WriteLine("1");

            return ApiResult<PagedResult<TrainingAssessmentListWithVersionResponse>>.Success(response);
            #endregion
        }
    }
}
