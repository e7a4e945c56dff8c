/*
 * Builds the compliance dashboard KPIs for whoever is signed in. The caller's identity comes from
 * the current-user provider and is confirmed against the Users table, then resolved to a parent id
 * that scopes the repository query. The repository's DTO is mapped into the response type and
 * wrapped in a success result. A caller with no matching user row gets an unauthorized result
 * instead.
 */
using AutoMapper;
using MediatR;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces;
using elralin.Application.Responses;
using elralin.Domain.Dtos;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Repositories;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Services
{
    /// <summary>
    /// Provides compliance dashboard data for the current user.
    /// </summary>
    public class ComplianceDashboardService : IComplianceDashboardService, IAppService
    {
        private readonly DatabaseContext _context;
        private readonly IComplianceDashboardRepository _repository;
        private readonly IMapper _mapper;
        private readonly ICurrentUserProvider _currentUser;
        private readonly IExtractParentService _extractParent;

        public ComplianceDashboardService(
            DatabaseContext context,
            IComplianceDashboardRepository repository,
            IMapper mapper,
            ICurrentUserProvider currentUser,
            IExtractParentService extractParent)
        {
            _context = context;
            _repository = repository;
            _mapper = mapper;
            _currentUser = currentUser;
            _extractParent = extractParent;
        }

        public async Task<ApiResult<ComplianceDashboardKPIsResponse>> GetComplianceDashboardDataAsync()
        {
            var userInfo = _currentUser.GetCurrentUser();
            // The session id is checked against the database, so an identity whose user row is
            // absent is treated as having no session.
            User? currentUser = await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);

            if (currentUser == null)
            {
                // Returning here means neither the parent lookup nor the repository query runs for
                // an unknown user.
                return (ApiResult<ComplianceDashboardKPIsResponse>)ApiResult.ResponseUnauthorized("No active user session.");
            }

            // The dashboard data is keyed by this parent id, not by the user's own id.
            var parentId = await _extractParent.GetParentIdAsync(currentUser.Id);

            ComplianceDashboardKPI_Dto dashboardDto =
                await _repository.GetComplianceDashboardDataAsync(parentId);

            // The repository DTO is not returned directly but is mapped into the response type
            // first.
            return ApiResult<ComplianceDashboardKPIsResponse>.ResponseSuccess(
                _mapper.Map<ComplianceDashboardKPIsResponse>(dashboardDto));
        }
    }
}
