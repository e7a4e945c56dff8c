/*
 * Builds the general dashboard KPIs for the signed-in caller along the same path as the compliance
 * dashboard. The caller's identity comes from the current-user provider, is confirmed against the
 * Users table and is resolved to a parent id. That id keys the repository query, and the resulting
 * DTO is mapped into the response type.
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
    /// Provides dashboard data for the current user.
    /// </summary>
    public class DashboardService : IDashboardService, IAppService
    {
        private readonly DatabaseContext _context;
        private readonly IDashboardRepository _repository;
        private readonly IMapper _mapper;
        private readonly ICurrentUserProvider _currentUser;
        private readonly IExtractParentService _extractParent;

        public DashboardService(
            DatabaseContext context,
            IDashboardRepository repository,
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

        public async Task<ApiResult<DashboardKPIsResponse>> GetDashboardDataAsync()
        {
            var userInfo = _currentUser.GetCurrentUser();

            // An identity with no matching user row yields null here and takes the unauthorized
            // branch below.
            User? currentUser = await _context.Users
                .FirstOrDefaultAsync(u => u.Id == userInfo.Id);

            if (currentUser == null)
            {
                return (ApiResult<DashboardKPIsResponse>)ApiResult.ResponseUnauthorized("No active user session.");
            }

            // The repository is queried by this parent id rather than by the current user's own
            // id.
            var parentId = await _extractParent.GetParentIdAsync(currentUser.Id);

            DashboardKPI_Dto dashboardDto = await _repository.GetDashboardDataAsync(parentId);

            // The call goes through the non-generic ApiResult type, while the compliance service
            // names the type argument explicitly on its success call.
            return ApiResult.ResponseSuccess(
                _mapper.Map<DashboardKPIsResponse>(dashboardDto));
        }
    }
}
