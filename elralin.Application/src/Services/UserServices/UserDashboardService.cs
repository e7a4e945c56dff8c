using AutoMapper;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Responses;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Repositories;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Services.UserServices
{
    internal class UserDashboardService : IUserDashboardService, IAppService
    {
        private readonly IUserDashboardRepository _repository;
        private readonly ICurrentUserProvider _currentUser;
        private readonly IMapper _mapper;
        public UserDashboardService(IUserDashboardRepository userDashboardRepository,
            ICurrentUserProvider currentUser, IMapper mapper)
        {
            _repository = userDashboardRepository;
            _currentUser = currentUser;
            _mapper = mapper;
        }

        public async Task<ApiResult<DashboardKPIsResponse>> GetUserDashboardDataAsync()
        {
            // 1) Resolve current identity context.
            var getCurrentUserId = _currentUser.GetCurrentUser();
            // 2) Load the current user record from repository/database.
            var CheckCurrentUser = await _repository.CheckCurrentUser(getCurrentUserId.Id);
            // 3) Validate that the current user still exists.
            if (CheckCurrentUser == null)
            {
                return ApiResult.ResponseUnauthorized<DashboardKPIsResponse>("No active user session.");
            }
            // 4) Execute the main business logic and build result payloads.
            var response = await _repository.GetDashboardDataAsync(CheckCurrentUser.Id);
            // 5) Return the final ApiResult payload to the caller.
            return ApiResult.ResponseSuccess<DashboardKPIsResponse>(_mapper.Map<DashboardKPIsResponse>(response));
        }

    }
}
