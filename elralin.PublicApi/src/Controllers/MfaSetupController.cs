/*
 * Handles multi-factor setup for an authenticated caller: starting and verifying TOTP, issuing a
 * recovery key and confirming it was saved, and reading the security-question catalog and saving
 * answers. Each action forwards to the injected setup service and converts its result. Four of the
 * actions take no body, so the controller passes nothing that identifies the caller, and any
 * per-user state is handled by the service.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces;
using elralin.Application.Requests.Mfa;
using elralin.PublicApi.Extensions;

namespace elralin.PublicApi.Controllers
{
    [Route("api/mfa/setup")]
    [ApiController]
    [Authorize]
    public class MfaSetupController : ControllerBase
    {
        private readonly IMfaSetupService _service;

        public MfaSetupController(IMfaSetupService service)
        {
            _service = service;
        }

        [HttpPost("start-totp")]
        public async Task<IActionResult> StartTotpAsync()
        {
            var result = await _service.StartTotpSetupAsync();
            return result.ToActionResult();
        }

        [HttpPost("verify-totp")]
        public async Task<IActionResult> VerifyTotpAsync([FromBody] MfaVerifyTotpSetupRequest request)
        {
            var result = await _service.VerifyTotpSetupAsync(request);
            return result.ToActionResult();
        }

        [HttpPost("recovery-key/issue")]
        public async Task<IActionResult> IssueRecoveryKeyAsync()
        {
            // Issuing and confirming are separate calls, and neither takes a body; the confirm
            // step sends nothing but the request itself.
            var result = await _service.IssueRecoveryKeyAsync();
            return result.ToActionResult();
        }

        [HttpPost("recovery-key/confirm-saved")]
        public async Task<IActionResult> ConfirmRecoveryKeyAsync()
        {
            var result = await _service.ConfirmRecoveryKeySavedAsync();
            return result.ToActionResult();
        }

        /// <summary>
        /// This is the only GET in the controller; the other five endpoints are POST.
        /// </summary>
        [HttpGet("security-questions/catalog")]
        public async Task<IActionResult> GetCatalogAsync()
        {
            var result = await _service.GetCatalogQuestionsAsync();
            return result.ToActionResult();
        }

        [HttpPost("security-questions")]
        public async Task<IActionResult> SaveQuestionsAsync([FromBody] SaveSecurityQuestionsRequest request)
        {
            var result = await _service.SaveSecurityQuestionsAsync(request);
            return result.ToActionResult();
        }
    }
}
