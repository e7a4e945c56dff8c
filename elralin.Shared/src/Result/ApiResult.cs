/*
 * Carries a service call's outcome: a status that mirrors an HTTP outcome, a message, the
 * validation failures of a bad request and, in ApiResult<T>, a value. Both classes are built only
 * through their static factories. Each failure factory of ApiResult<T> calls the matching
 * ApiResult factory and then the implicit conversion, which keeps the status, message and errors
 * and leaves Value at its default.
 */
using elralin.Shared.Enums;
using FluentValidation.Results;

namespace elralin.Shared.Result;

/// <summary>
/// The outcome of a service call: a status that mirrors an HTTP outcome, a message and, for a bad
/// request, the validation failures.
/// </summary>
public class ApiResult : IApiResult
{
    /// <summary>
    /// Errors is never null. A missing list becomes an empty one, and a given list is kept as the
    /// same instance rather than copied.
    /// </summary>
    protected ApiResult(ResultStatus status, string message, List<ValidationFailure>? errors = null)
    {
        Status = status;
        Message = message;
        Errors = errors ?? [];
    }

    /// <summary>
    /// Only Ok, Created, Accepted and NoContent count as success, so NotModified and every error
    /// status give false.
    /// </summary>
    public bool IsSuccess => Status is ResultStatus.Ok or ResultStatus.Created or ResultStatus.Accepted or ResultStatus.NoContent;
    public ResultStatus Status { get; }
    public string Message { get; }
    public List<ValidationFailure> Errors { get; }

    public static ApiResult ResponseSuccess(string message = "Success") => new(ResultStatus.Ok, message);
    public static ApiResult<T> ResponseSuccess<T>(T value, string message = "Success") => ApiResult<T>.ResponseSuccess(value, message);
    public static ApiResult ResponseCreated(string message) => new(ResultStatus.Created, message);
    public static ApiResult ResponseAccepted(string message) => new(ResultStatus.Accepted, message);
    public static ApiResult ResponseNotModified(string message) => new(ResultStatus.NotModified, message);
    public static ApiResult ResponseBadRequest(string message) => new(ResultStatus.BadRequest, message);
    /// <summary>
    /// The result holds the ErrorList's own Errors list, shared rather than copied, under a fixed
    /// message.
    /// </summary>
    public static ApiResult ResponseBadRequest(ErrorList errors) => new(ResultStatus.BadRequest, "One or more validation errors occurred.", errors.Errors);
    public static ApiResult ResponseUnauthorized(string message) => new(ResultStatus.Unauthorized, message);
    public static ApiResult ResponseForbidden(string message) => new(ResultStatus.Forbidden, message);
    public static ApiResult ResponseNotFound(string message) => new(ResultStatus.NotFound, message);
    public static ApiResult ResponseConflict(string message) => new(ResultStatus.Conflict, message);
    public static ApiResult ResponseUnprocessableEntity(string message) => new(ResultStatus.UnprocessableEntity, message);
    public static ApiResult ResponseServerError(string message) => new(ResultStatus.InternalServerError, message);

    /// <summary>
    /// T cannot be inferred from a message, so callers name it. The plain result is then converted,
    /// so ApiResult.ResponseNotFound&lt;int&gt;("Missing") gives status NotFound with Value 0.
    /// </summary>
    public static ApiResult<T> ResponseBadRequest<T>(string message) => ResponseBadRequest(message);
    public static ApiResult<T> ResponseUnauthorized<T>(string message) => ResponseUnauthorized(message);
    public static ApiResult<T> ResponseNotFound<T>(string message) => ResponseNotFound(message);
    public static ApiResult<T> ResponseServerError<T>(string message) => ResponseServerError(message);
}

/// <summary>
/// An outcome that carries a value on success. A plain ApiResult converts to it, without a value.
/// </summary>
public class ApiResult<T> : IApiResult
{
    /// <summary>
    /// Private, so a result with a value comes only from the factories below or from the
    /// conversion.
    /// </summary>
    private ApiResult(ResultStatus status, string message, T? value = default, List<ValidationFailure>? errors = null)
    {
        Status = status;
        Message = message;
        Value = value;
        Errors = errors ?? [];
    }

    public bool IsSuccess => Status is ResultStatus.Ok or ResultStatus.Created or ResultStatus.Accepted or ResultStatus.NoContent;
    public ResultStatus Status { get; }
    public string Message { get; }
    public List<ValidationFailure> Errors { get; }
    public T? Value { get; }

    /// <summary>
    /// Status, message and the same Errors list carry over, and Value becomes default (0 for int,
    /// null for a class).
    /// </summary>
    public static implicit operator ApiResult<T>(ApiResult result) => new(result.Status, result.Message, default, result.Errors);

    public static ApiResult<T> ResponseSuccess(T value, string message = "Success") => new(ResultStatus.Ok, message, value);
    /// <summary>
    /// With T as string, ResponseSuccess("a", "b") matches this overload and the one above equally,
    /// so the call does not compile.
    /// </summary>
    public static ApiResult<T> ResponseSuccess(string message, T value) => new(ResultStatus.Ok, message, value);
    /// <summary>
    /// With T as string, ResponseSuccess("text") binds here rather than to the value overload,
    /// which would need its default message. The text therefore becomes the message and Value stays
    /// null.
    /// </summary>
    public static ApiResult<T> ResponseSuccess(string message) => new(ResultStatus.Ok, message);
    public static ApiResult<T> ResponseBadRequest(string message) => ApiResult.ResponseBadRequest(message);
    public static ApiResult<T> ResponseBadRequest(ErrorList errors) => ApiResult.ResponseBadRequest(errors);
    /// <summary>
    /// The only factory whose failure result carries a value.
    /// </summary>
    public static ApiResult<T> ResponseBadRequest(T value, string message) => new(ResultStatus.BadRequest, message, value);
    public static ApiResult<T> ResponseUnauthorized(string message) => ApiResult.ResponseUnauthorized(message);
    public static ApiResult<T> ResponseForbidden(string message) => ApiResult.ResponseForbidden(message);
    public static ApiResult<T> ResponseNotFound(string message) => ApiResult.ResponseNotFound(message);
    public static ApiResult<T> ResponseConflict(string message) => ApiResult.ResponseConflict(message);
    public static ApiResult<T> ResponseServerError(string message) => ApiResult.ResponseServerError(message);
}
