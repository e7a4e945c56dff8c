/*
 * Returns one page of users' learning paths filtered by name and date range, with path progress
 * attached. The query goes to the user service, the page it returns is mapped into a
 * LearningPathManager, progress is assigned through the user service and HTTP context accessor,
 * and the manager is then turned into response items. Paging metadata is read from the mapped
 * manager.
 */
using AutoMapper;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Features.LearningPaths.Queries.Getuserlearningpath;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Requests.PageRequests;
using elralin.Application.Responses.UserResponses.LearningPathResponses;
using elralin.Application.Responses.UserResponses.MyLearningPath;
using elralin.Application.Services.UserServices.MyLearningPath;
using elralin.Application.Services.Vms.UsersVMService;
using elralin.Domain.Contracts.Persistence;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Exceptions;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Services.UserServices
{
    public partial class UserLearningPathService : IUserLearningPathService, IAppService
    {

        public async Task<ApiResult<PagedResult<UserLearningPathListResponse>>> GetUsersLearningPath(GetuserlearningpathQuery request, CancellationToken cancellationToken)
        {
            (string? searchName , string ? FromDate , string ? Todate)? customfilter= (request.SearchName , request.FromDate , request.Todate );
            // The nullable tuple passes search name and date bounds together, and the page request
            // carries the requested page number and size.
            var response = await _userService.GetUsersLearningPath(customfilter, new PageRequest { PageIndex = request.PageNumber, PageSize = request.PageSize }, cancellationToken);
            // A missing, failed or empty result takes the throw below, so an empty page is
            // reported as a 400 error, not as an empty list.
            if (response != null && response.Succeeded && response.Data.Count() > 0) {
                var reponsedata = _mapper.Map<LearningPathManager>(response.Data);
                // Progress is assigned before extraction, so the extracted responses are built
                // from the manager after it has been updated.
                await reponsedata.AssignPathProgress(_userService, _httpContextAccessor);
                var listpath = await reponsedata.ExtractToResponse(_mapper);
                PagedResult<UserLearningPathListResponse> List = new() { Data = listpath, Succeeded = true, PageNumber = reponsedata.PageNumber, PageSize = reponsedata.PageSize, TotalCount = reponsedata.TotalCount, TotalPages = reponsedata.TotalPages };

                return new ApiResult<PagedResult<UserLearningPathListResponse>> { Data = List, Succeeded = true, Message = "Success" };
            }
            // Reached whenever the service returns nothing, fails or yields no rows.
            throw new AppException("", 400, "");

        }

    }
}
