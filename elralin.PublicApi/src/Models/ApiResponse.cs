/*
 * Uniform response bodies. Every factory except the validation overload goes through Create, which
 * derives Success from the status code. The generic subclass adds a data payload.
 */
namespace elralin.PublicApi.Models;

/// <summary>
/// The body of every answer: whether it succeeded, its HTTP status code, a message and, for a bad
/// request, the validation errors by field.
/// </summary>
public class ApiResponse
{
    public bool Success { get; init; }
    public int StatusCode { get; init; }
    public string Message { get; init; } = string.Empty;
    /// <summary>
    /// Null except in the validation overload of ResponseBadRequest.
    /// </summary>
    public Dictionary<string, List<string>>? Errors { get; init; }

    public static ApiResponse ResponseSuccess(string message = "Success") => Create(StatusCodes.Status200OK, message);
    public static ApiResponse ResponseCreated(string message) => Create(StatusCodes.Status201Created, message);
    public static ApiResponse ResponseAccepted(string message) => Create(StatusCodes.Status202Accepted, message);
    public static ApiResponse ResponseNoContent() => Create(StatusCodes.Status204NoContent, string.Empty);
    /// <summary>
    /// Like 304 below, this gives Success false, because Create treats only codes under 300 as
    /// success.
    /// </summary>
    public static ApiResponse ResponseFound(string message) => Create(StatusCodes.Status302Found, message);
    public static ApiResponse ResponseNotModified(string message) => Create(StatusCodes.Status304NotModified, message);
    public static ApiResponse ResponseBadRequest(string message) => Create(StatusCodes.Status400BadRequest, message);
    /// <summary>
    /// Success is not set here, so it stays false.
    /// </summary>
    public static ApiResponse ResponseBadRequest(Dictionary<string, List<string>> errors) =>
        new() { StatusCode = StatusCodes.Status400BadRequest, Message = "One or more validation errors occurred.", Errors = errors };
    public static ApiResponse ResponseUnauthorized(string message) => Create(StatusCodes.Status401Unauthorized, message);
    public static ApiResponse ResponsePaymentRequired(string message) => Create(StatusCodes.Status402PaymentRequired, message);
    public static ApiResponse ResponseForbidden(string message) => Create(StatusCodes.Status403Forbidden, message);
    public static ApiResponse ResponseNotFound(string message) => Create(StatusCodes.Status404NotFound, message);
    public static ApiResponse ResponseConflict(string message) => Create(StatusCodes.Status409Conflict, message);
    public static ApiResponse ResponseGone(string message) => Create(StatusCodes.Status410Gone, message);
    public static ApiResponse ResponseUnprocessableEntity(string message) => Create(StatusCodes.Status422UnprocessableEntity, message);
    public static ApiResponse ResponseLocked(string message) => Create(StatusCodes.Status423Locked, message);
    public static ApiResponse ResponseServerError(string message) => Create(StatusCodes.Status500InternalServerError, message);

    /// <summary>
    /// Success is true exactly when the code is below 300. For example, 204 gives true and 302
    /// gives false.
    /// </summary>
    private static ApiResponse Create(int statusCode, string message) =>
        new() { Success = statusCode < 300, StatusCode = statusCode, Message = message };
}

/// <summary>
/// A successful answer that carries data.
/// </summary>
public class ApiResponse<T> : ApiResponse
{
    public T? Data { get; init; }

    /// <summary>
    /// Always 200 with Success true. The inherited factories, called through ApiResponse&lt;T&gt;,
    /// still return plain ApiResponse without Data.
    /// </summary>
    public static ApiResponse<T> Ok(T? data, string message) =>
        new() { Success = true, StatusCode = StatusCodes.Status200OK, Message = message, Data = data };
}
