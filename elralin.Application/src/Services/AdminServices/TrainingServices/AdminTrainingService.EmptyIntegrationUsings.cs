using elralin.Application.Interfaces.AdminInterfaces.IntegrationInterfaces;
using Newtonsoft.Json;
using Google.Cloud.Storage.V1;
using FluentValidation;
using ErrorOr;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Transactions;
using AutoMapper;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Storage.v1.Data;
using MediatR;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Mappings;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Application.Requests.UserRequests.IntegrationRequests;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.IntegrationAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Infrastructure;
using elralin.Shared.Abstractions;
using elralin.Shared.Enumerations.AssessmentEnums;
using elralin.Shared.Enumerations.TrainingEnums;
using elralin.Shared.Enumerations.RelationshipEnums;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Responses.GeneralResponses;
using PuppeteerSharp;
using elralin.Domain.Interfaces.IIntegrationService;
using elralin.Domain;
using elralin.Domain.Entities.ReminderAggregate;
using OneOf;
using System.ComponentModel.DataAnnotations;
using elralin.Shared.Enumerations.TimeEnums;
using elralin.Domain.Entities.TrainingHistoryAggregate;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace elralin.Application.Services.AdminServices.TrainingServices;
public partial class AdminTrainingService : IAdminTrainingService, IAppService
{
    

}
