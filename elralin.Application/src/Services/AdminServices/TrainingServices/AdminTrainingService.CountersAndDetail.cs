/*
 * Answers two admin read queries: how many trainings and content items belong to an area, and the
 * detail view of one training built from its history record. Both read through the shared unit of
 * work. The detail query finds the current user, then that user's company admin record and its
 * settings. It maps the history's modules and attachments into response objects and adds an
 * assessment history when one points at the training history.
 */
using AutoMapper;
using MediatR;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Dtos.AdminDtos.TrainingDtos;
using elralin.Application.Dtos.Base;
using elralin.Application.Interfaces.AccountInterfaces;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Interfaces.AwsInterfaces;
using elralin.Application.Interfaces.FunctionalInterfaces;
using elralin.Application.Responses.AdminResponses;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Application.Responses.Profile;
using elralin.Application.Services.ServicesUtils;
using elralin.Domain.Entities.Assessments;
using elralin.Domain.Entities.CompanyTraining;
using elralin.Domain.Entities.ContentEntity;
using elralin.Domain.Entities.Notification;
using elralin.Domain.Entities.RevisionAggregate;
using elralin.Domain.Entities.TicketAggregate;
using elralin.Domain.Entities.TrainingHistoryAggregate;
using elralin.Domain.Entities.TrainingMatrix;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Context;
using elralin.Infrastructure.Repositories.RepositoriesBase.UnitOfWork;
using elralin.Shared.Abstractions;
using elralin.Shared.Constants;
using elralin.Shared.Enums.Auth;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService : IAdminTrainingService, IAppService
    {
        public async Task<ApiResult<CountersResponse>> GetCounters(Guid areaId)
        {
            // Each query loads every matching row, and the count is taken in memory from the
            // materialized list, so counting cost grows with the number of rows in the area.
            var trainingCount = await _unitOfWork._trainingRepository.QueryList(x => x.TrainingAreaId == areaId, default);
            var contentCount = await _unitOfWork._ContentRepository.QueryList(x => x.ContentAreaId == areaId, default);
            return new ApiResult<CountersResponse>()
            {
                Data = new CountersResponse()
                {
                    TrainingCount = trainingCount.ToList().Count,
                    ContentCount = contentCount.ToList().Count
                },
                IsSuccessful = true
            };
        }
        public async Task<ApiResult<TrainingDetailResponse>> GetTrainingDetail(Guid id, TrainingCategoryEnum type)
        {
            // The history is matched on ReferenceId, so the id argument is the id the history
            // refers to, not the history's own id.
            var trainingHistory = await _unitOfWork._trainingHistoryRepository.Query(x => x.ReferenceId == id, default);
            var currentUser = await GetCurrentUser();
            // Settings are resolved in two hops: the company admin row whose UserId is the current
            // user gives a SettingId, and that id selects the user settings row.
            var currentSettings = await _unitOfWork._UserSettingsRepository.Query(x => x.Id == _unitOfWork._companyAdminRepository.Query(x => x.UserId == currentUser.Id, default).Result.SettingId, default);
            var modules = new List<TrainingDetailModulesResponse>();
            // Modules and their attachments are copied in the order the history's collections hold
            // them, and each attachment list is built before its module is added.
            foreach(var module in trainingHistory.TrainingModule)
            {
                var attachments = new List<TrainingDetailAttachmentResponse>();
                foreach(var attachment in module.Attachments)
                {
                    attachments.Add(new TrainingDetailAttachmentResponse
                    {
                        id = attachment.Id,
                        Name = attachment.Title,
                        Type = attachment.Type,
                    });
                }
                modules.Add(new TrainingDetailModulesResponse
                {
                    id = module.Id,
                    Attachments = attachments,
                    Name = module.Title,
                    Description = module.Description,
                });
            }
            
            // Title and description both take the history Name, the end date comes from the
            // admin's CompleteWithin setting, and the QR code field holds the history's creation
            // date as text.
            var response = new TrainingDetailResponse
            {
                TrainingEndDate = currentSettings.CompleteWithin,
                TrainingDescription = trainingHistory.Name,
                TrainingTitle = trainingHistory.Name,
                Category = trainingHistory.Category,
                TrainingDate = trainingHistory.StartDate,
                Modules = modules,
                TrainingQrCode = trainingHistory.CreatedDate.ToString(),
                CompanyId = currentUser.CompanyId
            };
            // The assessment is matched against the history's own Id, not the input id. When none
            // is found, Assessment stays unset on the response.
            var assessment = await _unitOfWork._assessmentHistoryRepository.Query(x => x.ReferenceId == trainingHistory.Id, default);
            if (assessment != null)
            {
                response.Assessment = new TrainingDetailAssessmentResponse
                {
                    Description = assessment.Description,
                    Name = assessment.Name,
                    id = assessment.Id
                };
            }
            // Any path that reaches this point reports success. A missing history or settings row
            // surfaces earlier as an exception, not as a failed result.
            return new ApiResult<TrainingDetailResponse>
            {
                IsSuccessful = true,
                Data = response
            };
        }
    }
}
