/*
 * Read-only contract for an API result: a message, a ResultStatus and a list of FluentValidation
 * failures.
 */
using System.Collections.Generic;
using elralin.Shared.Enums;
using FluentValidation.Results;

namespace elralin.Shared.Result;
public interface IApiResult
{
    public string Message { get; }
    public ResultStatus Status { get; }
    List<ValidationFailure> Errors { get; }
}
