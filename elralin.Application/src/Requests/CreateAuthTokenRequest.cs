/*
 * Wraps a single token string; no validation is defined here.
 */
using System.Security.Cryptography;

namespace elralin.Application.Requests
{
    public class CreateAuthTokenRequest
    {
        public string Token { get; set; }
    }
}
