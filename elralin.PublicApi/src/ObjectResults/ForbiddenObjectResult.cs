using Microsoft.AspNetCore.Mvc;

namespace elralin.PublicApi.ObjectResults;

/// <summary>
/// A 403 answer with a body.
/// </summary>
public sealed class ForbiddenObjectResult : ObjectResult
{
    public ForbiddenObjectResult(object? value) : base(value)
    {
        StatusCode = StatusCodes.Status403Forbidden;
    }
}
