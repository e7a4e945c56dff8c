using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.OrganizationAggregate;

/// <summary>
/// Root of an account's organisation chart: names the CEO user the hierarchy starts from.
/// </summary>
public class OrganizationChart : BaseEntity, IAggregateRoot
{
    public Guid CeoUserId { get; set; }
    public User CeoUser { get; set; }

    /// <summary>
    /// The owning parent account.
    /// </summary>
    public Guid UserId { get; set; }
    public User User { get; set; }
}
