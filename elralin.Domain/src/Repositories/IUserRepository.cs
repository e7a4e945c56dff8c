/*
 * Extends the generic User repository with lookups by an Email value object and by refresh token,
 * whose results may be null, plus an email existence check.
 */
namespace elralin.Domain.Repositories;

using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.ValueObjects;
using elralin.Shared.Abstractions;

public interface IUserRepository : IAsyncRepository<User>
{
    Task<User?> GetByEmailAsync(Email email);
    Task<User?> GetByRefreshTokenAsync(string updateToken);
    Task<bool> CheckIfEmailExistsAsync(Email email);
}
