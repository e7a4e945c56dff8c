/*
 * Serves the account lifecycle over HTTP: login, token refresh, registration, account
 * verification, password reset and logout. Each action hands its bound request to
 * IAuthenticationService and maps the returned result to a status code and ApiResponse body
 * through ToActionResult. Status decisions therefore live in the service and in ResultExtensions,
 * not here. The controller keeps no state between calls beyond its injected services. Logout is
 * the only action that reads the caller's identity, and it takes the user id from
 * ICurrentUserProvider rather than from the request.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces;
using elralin.Application.Requests.AuthRequests.AccountVerification;
using elralin.Application.Requests.AuthRequests.ForgotPasswordValidator;
using elralin.Application.Requests.AuthRequests.LoginValidator;
using elralin.Application.Requests.AuthRequests.RefreshTokenValidator;
using elralin.Application.Requests.AuthRequests.RegisterValidator;
using elralin.Application.Requests.AuthRequests.ResetPasswordValidator;
using elralin.Infrastructure.Security.CurrentUserExtract;
using ApiResponses = elralin.PublicApi.Models;
using static elralin.PublicApi.Extensions.ResultExtensions;

namespace elralin.PublicApi.Controllers;

/// <summary>
/// The class carries no [Authorize] of its own, so only refresh-token and logout add a Bearer
/// requirement. The other actions accept callers without a token. [controller] resolves to Auth,
/// which gives routes such as api/Auth/authenticate.
/// </summary>
[Route("api/[controller]")]
[ApiController]
[ApiVersion("1.0")]
public class AuthController : ControllerBase
{
    private readonly IAuthenticationService _service;

    private readonly IMediator _mediator;

    /// <summary>
    /// Reads the identity of the authenticated request; only Logout uses it.
    /// </summary>
    private readonly ICurrentUserProvider _currentUserProvider;

    public AuthController(IAuthenticationService service, IMediator mediator, ICurrentUserProvider currentUserProvider)
    {
        _service = service;
        _mediator = mediator;
        _currentUserProvider = currentUserProvider;
    }

    /// <summary>
    /// logs in a user; a token is returned on successful login
    /// </summary>
    [HttpPost("authenticate")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse<Application.Responses.TokenResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> Authenticate([FromBody] LogInRequest request)
    {
        // The service decides success or failure. A successful login is returned as 200 with the
        // TokenResponse wrapped in ApiResponse, as the declared response types describe.
        var result = await _service.AuthenticateAsync(request);
        return result.ToActionResult();
    }

    /// <summary>
    /// Refreshes an existing user token
    /// </summary>
    [HttpPost("refresh-token")]
    [Authorize(AuthenticationSchemes = "Bearer")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse<Application.Responses.TokenResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> RefreshToken([FromBody] RefreshTokenRequest request)
    {
        // This action needs a Bearer token as well as the refresh token in the body. Without the
        // Bearer token, the authentication layer rejects the call with 401 before this line runs.
        var result = await _service.RefreshTokenAsync(request);
        return result.ToActionResult();
    }

    /// <summary>
    /// Binds from multipart form data rather than JSON, so clients must post form fields instead of
    /// a JSON body, unlike the other actions here.
    /// </summary>
    [HttpPost("register")]
    [Consumes("multipart/form-data")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse<Application.Responses.TokenResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> Register([FromForm] CustomRegisterRequest request)
    {
        var result = await _service.RegisterAsync(request);
        return result.ToActionResult();
    }

    [HttpPost("resend-account-verification-email")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> ResendAccountVerificationEmail([FromBody] ResendAccountVerificationEmailRequest request)
    {
        // The result here carries no value, so a successful call returns 200 with only the
        // service's message.
        var result = await _service.ResendAccountVerificationEmailAsync(request);
        return result.ToActionResult();
    }

    [HttpPost("verify-account")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> VerifyAccount([FromBody] AccountVerificationRequest request)
    {
        // The declared 409 comes from the service returning a Conflict status, which
        // ResultExtensions maps to ConflictObjectResult.
        var result = await _service.VerifyAccountAsync(request);
        return result.ToActionResult();
    }

    [HttpPost("forgot-password")]
    [Produces("application/json")]
    [Consumes("application/json")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> ForgotPassword([FromBody] ForgotPasswordRequest request)
    {
        // The result is non-generic, so a successful call returns 200 with just the service's
        // message in an ApiResponse body.
        var result = await _service.SendResetPasswordEmailAsync(request);
        return result.ToActionResult();
    }

    [HttpPost("reset-password")]
    [Produces("application/json")]
    [Consumes("application/json")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> ResetPassword([FromBody] ResetPasswordRequest request)
    {
        // If the service reports BadRequest with errors, the 400 body groups the messages by
        // property name. The declared 422 comes from an UnprocessableEntity status.
        var result = await _service.ResetPasswordAsync(request);
        return result.ToActionResult();
    }

    /// <summary>
    /// The Bearer requirement means the request has passed authentication before the current user
    /// is read below.
    /// </summary>
    [HttpPost("logout")]
    [Authorize(AuthenticationSchemes = "Bearer")]
    [Produces("application/json")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiResponses.ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> Logout()
    {
        var currentUser = _currentUserProvider.GetCurrentUser();
        // The id comes from the authenticated user rather than from any input, so the caller
        // cannot name another user to log out.
        var result = await _service.LogoutAsync(currentUser.Id);
        return result.ToActionResult();
    }
}
