using Microsoft.AspNetCore.Mvc;

namespace elralin.PublicApi.ObjectResults;

/// <summary>
/// A 500 answer with a body.
/// </summary>
public sealed class InternalServerErrorObjectResult : ObjectResult
{
    public InternalServerErrorObjectResult(object? value) : base(value)
    {
        StatusCode = StatusCodes.Status500InternalServerError;
    }
}
