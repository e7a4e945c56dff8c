/*
 * Exposes a caller's authenticator key over HTTP through three POST endpoints. Each endpoint hands
 * its JSON body to the injected authenticator service and turns the returned result into the
 * response, so the rules for reading, adding or removing a key live in that service.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces;
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.PublicApi.Extensions;
using elralin.Shared.Result;

namespace elralin.PublicApi.Controllers
{
    /// <summary>
    /// All routes sit under api/authenticator and need an authenticated caller. Because of
    /// [ApiController], a body that fails model validation gets a 400 response before the action
    /// runs.
    /// </summary>
    [Route("api/authenticator")]
    [ApiController]
    [Authorize]
    public class AuthenticatorController : ControllerBase
    {
        private readonly IMfaAuthenticatorInterface _service;
        public AuthenticatorController(IMfaAuthenticatorInterface service)
        {
            _service = service;
        }

        [HttpPost("auth-token")]
        public async Task<IActionResult> GetCodeAsync([FromBody] ProfileUserIdRequest request)
        {
            // Reading the key also uses POST, with the user id carried in the body rather than in
            // the URL.
            var result = await _service.GetAuthenticatorKeyAsync(request);

            return result.ToActionResult();
        }

        [HttpPost("set-auth-token")]
        public async Task<IActionResult> CreateCodeAsync([FromBody] CreateMfaAuthTokenRequest request)
        {
            var result = await _service.AddAuthenticatorAsync(request);

            return result.ToActionResult();
        }

        [HttpPost("remove-auth-token")]
        public async Task<IActionResult> RemoveAuthenticatorAsync([FromBody] ProfileUserIdRequest request)
        {
            var result = await _service.RemoveAuthenticatorAsync(request);

            return result.ToActionResult();
        }
    }
}
