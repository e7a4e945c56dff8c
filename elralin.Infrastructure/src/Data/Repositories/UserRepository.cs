/*
 * Loads User aggregates with their tokens for lookups by id, email and refresh token, and checks
 * whether an email is taken without loading a user.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Repositories;
using elralin.Domain.ValueObjects;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Data.Repositories.Common;

namespace elralin.Infrastructure.Data.Repositories;

public class UserRepository(DatabaseContext context) : EfRepository<User>(context), IUserRepository
{
    public override async Task<User?> GetByIdAsync(Guid id, bool readOnly = false)
    {
        // Unlike the base FindAsync path, this always queries so Tokens are included, sorted
        // latest expiry first; readOnly only switches tracking off.
        var entity = await (readOnly ? DbSet.AsNoTracking() : DbSet.AsQueryable())
                           .Include(u => u.Tokens.OrderByDescending(t => t.ExpiresAt))
                           .FirstOrDefaultAsync(u => u.Id == id);

        return entity;
    }

    public async Task<User?> GetByEmailAsync(Email email)
    {
        var entity = await DbSet
                           .Include(u => u.Tokens.OrderByDescending(t => t.ExpiresAt))
                           .FirstOrDefaultAsync(u => u.Email.Address == email.Address);

        return entity;
    }

    public async Task<User?> GetByRefreshTokenAsync(string updateToken)
    {
        // The filtered include loads only tokens matching the given refresh string, so the
        // returned user's Tokens holds those matches rather than every token.
        var entity = await DbSet
                           .Include(u => u.Tokens.Where(t => t.Refresh == updateToken))
                           .FirstOrDefaultAsync(u => u.Tokens.Any(t => t.Refresh == updateToken));

        return entity;
    }

    public async Task<bool> CheckIfEmailExistsAsync(Email email)
    {
        return await DbSet.AsNoTracking().AnyAsync(u => u.Email.Address == email.Address);
    }
}
