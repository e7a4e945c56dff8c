/*
 * Checks a caller's second factor in one of three ways: a TOTP code, a recovery key, or answers to
 * security questions. It also offers a password reset after recovery. Every action sends its input
 * to the injected verification service and converts the result, so the rules about which checks
 * must pass before a reset are decided there. The class-level [Authorize] applies to all five
 * endpoints, reset-password included.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces;
using elralin.Application.Requests.Mfa;
using elralin.PublicApi.Extensions;

namespace elralin.PublicApi.Controllers
{
    [Route("api/mfa/verify")]
    [ApiController]
    [Authorize]
    public class MfaVerificationController : ControllerBase
    {
        private readonly IMfaVerificationService _service;

        public MfaVerificationController(IMfaVerificationService service)
        {
            _service = service;
        }

        [HttpPost("totp")]
        public async Task<IActionResult> VerifyTotpAsync([FromBody] VerifyTotpRequest request)
        {
            var result = await _service.VerifyTotpAsync(request);
            return result.ToActionResult();
        }

        [HttpPost("recovery-key")]
        public async Task<IActionResult> VerifyRecoveryKeyAsync([FromBody] VerifyRecoveryKeyRequest request)
        {
            var result = await _service.VerifyRecoveryKeyAsync(request);
            return result.ToActionResult();
        }

        [HttpGet("security-questions")]
        public async Task<IActionResult> GetRandomQuestionsAsync()
        {
            // The question set is fetched with GET and no input. Answers go back in a separate
            // POST to the same security-questions path, and the two are told apart only by HTTP
            // method.
            var result = await _service.GetRandomQuestionsAsync();
            return result.ToActionResult();
        }

        [HttpPost("security-questions")]
        public async Task<IActionResult> VerifyAnswersAsync([FromBody] VerifySecurityQuestionsRequest request)
        {
            var result = await _service.VerifySecurityQuestionsAsync(request);
            return result.ToActionResult();
        }

        [HttpPost("reset-password")]
        public async Task<IActionResult> ResetPasswordAsync([FromBody] ResetPasswordAfterRecoveryRequest request)
        {
            var result = await _service.ResetPasswordAfterRecoveryAsync(request);
            return result.ToActionResult();
        }
    }
}
