/*
 * Pairs a token with an optional userId string; no validation is defined here.
 */
namespace elralin.Application.Requests
{
    public class CreateMfaAuthTokenRequest
    {
        public string? userId { get; set; }
        public string Token { get; set; }
    }
}
