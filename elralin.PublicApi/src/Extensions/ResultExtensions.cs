/*
 * Converts the service layer's ApiResult and ApiResult<T> into MVC action results whose bodies are
 * ApiResponse envelopes; each controller action shown ends by calling ToActionResult. A result
 * counts as success only when IsSuccess is true and Status is Ok. Anything else, including a
 * successful Created or Accepted, goes through ToHttpNonSuccessResult, which chooses the HTTP
 * status from Status alone.
 */
using FluentValidation.Results;
using elralin.Shared.Enums;
using elralin.Shared.Result;
using elralin.PublicApi.Models;
using elralin.PublicApi.ObjectResults;
using Microsoft.AspNetCore.Mvc;
using static elralin.PublicApi.Models.ApiResponse;

namespace elralin.PublicApi.Extensions;

public static class ResultExtensions
{
    private static readonly OkObjectResult EmptyOkResult = new(ResponseSuccess());

    public static IActionResult ToActionResult(this ApiResult result)
    {
        if (result.IsSuccess && result.Status == ResultStatus.Ok)
        {
            IActionResult okResult = new OkObjectResult(ResponseSuccess(result.Message));

            return okResult;
        }

        return result.ToHttpNonSuccessResult();
    }

    /// <summary>
    /// For a failed or non-Ok result the Value is dropped, so a Created ApiResult&lt;T&gt; yields a
    /// 201 carrying only its message.
    /// </summary>
    public static IActionResult ToActionResult<T>(this ApiResult<T> result)
    {
        if (!result.IsSuccess || result.Status != ResultStatus.Ok)
        {
            return result.ToHttpNonSuccessResult();
        }

        IActionResult okResult = new OkObjectResult(
            ApiResponse<T>.Ok(result.Value, result.Message)
        );

        return okResult;
    }

    private static IActionResult ToHttpNonSuccessResult(this IApiResult result)
    {
        var errors = result.Errors;
        var validationErrors = new Dictionary<string, List<string>>();
        // Errors are grouped only for BadRequest with at least one error. For every other status
        // the errors are ignored and only Message reaches the body.
        if (result.Status == ResultStatus.BadRequest && errors.Count != 0)
        {
            // Each entry is read as a FluentValidation ValidationFailure so that its PropertyName
            // and ErrorMessage can be used.
            foreach (ValidationFailure error in errors)
            {
                // Groups messages by property. For example, errors Email/required, Email/invalid
                // and Password/short become {Email: [required, invalid], Password: [short]},
                // keeping their order within each key.
                if (!validationErrors.TryGetValue(error.PropertyName, out var list))
                {
                    list = [];
                    validationErrors[error.PropertyName] = list;
                }

                list.Add(error.ErrorMessage);
            }
        }

        // Status Ok is reached here only when IsSuccess is false, and it gives 200 with the
        // message. Any status not matched below falls to the default and becomes 500.
        return result.Status switch
        {
            ResultStatus.Ok => new OkObjectResult(ResponseSuccess(result.Message)),
            ResultStatus.Created => new ObjectResult(ResponseCreated(result.Message)) { StatusCode = StatusCodes.Status201Created },
            ResultStatus.Accepted => new ObjectResult(ResponseAccepted(result.Message)) { StatusCode = StatusCodes.Status202Accepted },
            ResultStatus.NoContent => new ObjectResult(ResponseNoContent()) { StatusCode = StatusCodes.Status204NoContent },
            ResultStatus.Found => new ObjectResult(ResponseFound(result.Message)) { StatusCode = StatusCodes.Status302Found },
            ResultStatus.NotModified => new ObjectResult(ResponseNotModified(result.Message)) { StatusCode = StatusCodes.Status304NotModified },
            ResultStatus.BadRequest => result.Status == ResultStatus.BadRequest && errors.Count != 0 ? new BadRequestObjectResult(ResponseBadRequest(validationErrors)) : new BadRequestObjectResult(ResponseBadRequest(result.Message)),
            ResultStatus.Unauthorized => new UnauthorizedObjectResult(ResponseUnauthorized(result.Message)),
            ResultStatus.PaymentRequired => new ObjectResult(ResponsePaymentRequired(result.Message)) { StatusCode = StatusCodes.Status402PaymentRequired },
            ResultStatus.Forbidden => new ForbiddenObjectResult(ResponseForbidden(result.Message)),
            ResultStatus.NotFound => new NotFoundObjectResult(ResponseNotFound(result.Message)),
            ResultStatus.Conflict => new ConflictObjectResult(ResponseConflict(result.Message)),
            ResultStatus.Gone => new ObjectResult(ResponseGone(result.Message)) { StatusCode = StatusCodes.Status410Gone },
            ResultStatus.Locked => new ObjectResult(ResponseLocked(result.Message)) { StatusCode = StatusCodes.Status423Locked },
            ResultStatus.UnprocessableEntity => new ObjectResult(ResponseUnprocessableEntity(result.Message)) { StatusCode = StatusCodes.Status422UnprocessableEntity },
            _ => new InternalServerErrorObjectResult(ResponseServerError(result.Message))
        };
    }
}
