/*
 * Exposes two authenticated endpoints for a user's retake requests. The POST passes the request
 * body straight to the injected IUserRetake service. The GET lists requests from paging input and
 * an optional status filter. Both return whatever the service yields, passed through
 * ToActionResult.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Requests.UserRequests.Retake;
using elralin.Application.Requests.AdminRequests.RetakeRequests;
using elralin.Application.Responses.UserResponses.RetakeResponses;
using elralin.PublicApi.Extensions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Enums;
using elralin.PublicApi.Models;
using elralin.Shared.Responses;
using System.Threading.Tasks;

namespace elralin.PublicApi.Controllers.UserControllers.UserRetakeControllers
{
    /// <summary>
    /// [controller] resolves to UserRetake, so both actions share api/UserRetake and are told apart
    /// only by HTTP verb.
    /// </summary>
    [Route("api/[controller]")]
    [ApiVersion("1.0")]
    [ApiController]
    [Authorize]
    public class UserRetakeController : ControllerBase
    {
        private IUserRetake userRetakeService;
        public UserRetakeController(IUserRetake _userRetakeService)
        {
            userRetakeService = _userRetakeService;

        }

        [HttpPost]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<string>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> CreateRetakeRequest(CreateRetakeRequest request)
        {
            var result = await userRetakeService.CreateRetakeRequestAsync(request);
            return result.ToActionResult();
        }

        [HttpGet]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<PagedResult<UserRetakeRequestsResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetRetakeRequests([FromQuery] UserGetRetakeRequestsRequest request, [FromQuery] RetakeStatusFilter retakeStatus = RetakeStatusFilter.All)
        {
            // All becomes null, meaning no status filter. Any other filter value is matched by
            // name, ignoring case, to the RetakeStatus member with the same name, so a filter
            // member named X yields RetakeStatus.X. A filter name with no RetakeStatus counterpart
            // makes Enum.Parse throw an ArgumentException.
            RetakeStatus? status = retakeStatus != RetakeStatusFilter.All ? (RetakeStatus?)System.Enum.Parse(typeof(RetakeStatus), retakeStatus.ToString(), true) : null;
            var result = await userRetakeService.GetRetakeRequestsAsync(request, status);
            return result.ToActionResult();
        }

    }
}
