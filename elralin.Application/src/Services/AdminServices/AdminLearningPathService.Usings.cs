using AutoMapper;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Models;
using elralin.Application.Models.Filters;
using elralin.Application.Requests;
using elralin.Application.Requests.AdminRequests;
using elralin.Application.Requests.ViewModel;
using elralin.Application.Responses.AdminResponses;
using elralin.Application.Responses.DocumentResponse;
using elralin.Application.Responses.ViewModel;
using elralin.Domain.Entity;
using elralin.Domain.Entity.Admin;
using elralin.Domain.Entity.UserResponse;
using elralin.Domain.enums;
using elralin.Domain.Enums;
using elralin.Infrastructure.Persistence;
using elralin.Shared;
using elralin.Shared.Abstractions;
using elralin.Shared.Configurations;
using elralin.Shared.DTOs.AdminDtos;
using elralin.Shared.DTOs.DocumentDtos;
using elralin.Shared.DTOs.SessionDtos;
using elralin.Shared.Enum;
using elralin.Shared.Errors;
using elralin.Shared.Result;
using QRCoder;
using System.Text.Json;

namespace elralin.Application.Services.AdminServices
{
    public partial class AdminLearningPathService : IAdminLearningPathService, IAppService
    {
    }
}
