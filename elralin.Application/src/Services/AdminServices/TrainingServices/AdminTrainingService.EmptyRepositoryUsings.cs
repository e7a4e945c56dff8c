using AutoMapper;
using Microsoft.EntityFrameworkCore;
using OneOf;
using elralin.Application.Auth.Interfaces;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Application.Exceptions;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Repository.AdminRepository.TrainingRepository;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Application.Utilities;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.TrainingHistoryAggregate;
using elralin.Shared.Enums.Training;
using elralin.Shared.Abstractions;
using elralin.Application.Interfaces.SharedInterfaces;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService : IAdminTrainingService, IAppService

    {
        
    }
}
