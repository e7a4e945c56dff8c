/*
 * Carries only the service provider id whose HIPAA documentation is requested, with no validation.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared;
using elralin.Shared.Enums;
using elralin.Shared.Messages;

namespace elralin.Application.Requests
{
    public class GetHipaaDocumentationRequest
    {
        public Guid ServiceProviderId { get; set; }
    }


}
