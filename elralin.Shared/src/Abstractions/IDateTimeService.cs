/*
 * Exposes the current time through an injectable service.
 */
namespace elralin.Shared.Abstractions;

public interface IDateTimeService
{
    DateTime Now { get; }
}
