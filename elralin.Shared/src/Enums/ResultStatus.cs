/*
 * Result outcomes named after HTTP statuses, valued 0 to 15 by position rather than by HTTP code.
 */
using System.Text.Json.Serialization;

namespace elralin.Shared.Enums;

public enum ResultStatus
{
    Ok,
    Created,
    Accepted,
    NoContent,
    Found,
    NotModified,
    BadRequest,
    Unauthorized,
    PaymentRequired,
    Forbidden,
    NotFound,
    Conflict,
    Gone,
    Locked,
    InternalServerError,
    UnprocessableEntity
}
