/*
 * Exposes endpoints under api/Google for an authenticator key: reading it, setting it from a
 * posted request, and removing it. None of the actions take an identifier, so the service decides
 * which record is read or changed. Results are turned into HTTP responses with ToActionResult.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces;
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;

namespace elralin.PublicApi.Controllers.GoogleControllers;

[Route("api/[controller]")]
[ApiVersion("1.0")]
[ApiController]
[Authorize]
public class GoogleController : ControllerBase
{
    private readonly IAuthenticatorInterface _service;
    public GoogleController(IAuthenticatorInterface service)
    {
        _service = service;
    }

    [HttpGet("auth-token")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<AuthenticatorTokenResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetCodeAsync()
    {
        // Read-only. The key produced by the service comes back as an AuthenticatorTokenResponse
        // inside the ApiResponse body.
        var result = await _service.GetAuthenticatorKeyAsync();
        return result.ToActionResult();
    }

    [HttpPost("set-auth-token")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> CreateCodeAsync(CreateAuthTokenRequest request)
    {
        // Guards against a missing request before the service is called. This path builds the 400
        // directly with ApiResponse.ResponseBadRequest instead of going through ToActionResult.
        if (request == null)
        {
            return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
        }
        var result = await _service.AddAuthenticatorAsync(request);
        return result.ToActionResult();
    }

    [HttpGet("remove-auth-token")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> RemoveAuthenticatorAsync()
    {
        var result = await _service.RemoveAuthenticatorAsync();
        return result.ToActionResult();
    }
}
