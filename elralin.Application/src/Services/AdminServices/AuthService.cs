/*
 * Declares two plain property holders that pair a user identifier with a team, or with a
 * department and a team; they hold no logic or validation, so any Guid, including Guid.Empty, is
 * accepted.
 */
using AutoMapper;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Models;
using elralin.Application.Requests.UserRequests;
using elralin.Application.Responses.UserResponses;
using elralin.Infrastructure.Persistence;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using OtpNet;
using System.Diagnostics.CodeAnalysis;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;

namespace elralin.Application.Services.AdminServices
{
    public class TeamUserMapper 
    {
        public Guid UserId { get; set; }
        public Guid TeamId { get; set; }
    }
    /// <summary>
    /// Unlike TeamUserMapper, each record also carries a TeamId next to the DepartmentId.
    /// </summary>
    public class DepartmentUserMapper
    {
        public Guid UserId { get; set; }
        public Guid DepartmentId { get; set; }
        public Guid TeamId { get; set; }
    }
}
