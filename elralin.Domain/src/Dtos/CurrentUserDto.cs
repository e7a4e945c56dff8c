/*
 * Immutable record of a user's identity, email and date and time display settings.
 */
namespace elralin.Domain.Dtos;

public record CurrentUserDto(
    Guid Id,
    string Name,
    string Email,
    string Timezone,
    string DateFormat,
    string TimeFormat
);
