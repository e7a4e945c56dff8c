/*
 * Names a module of a training to mark completed, with the signature uploaded as a form file.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared;

namespace elralin.Application.Requests.AdminRequests;

public class MarkModuleAsCompletedRequest
{
    public Guid ModuleId { get; set; }
    public Guid TrainingId { get; set; }
    public IFormFile Signature { get; set; } = default!;
}
