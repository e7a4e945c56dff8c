using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.OrganizationAggregate;

/// <summary>
/// One reporting link in the organisation chart: ReportingUser reports to Manager. A user is the
/// reporting user in at most one row (unique index).
/// </summary>
public class OrganizationalHierarchy : BaseEntity, IAggregateRoot
{
    public Guid ManagerId { get; set; }
    public User Manager { get; set; }

    public Guid ReportingUserId { get; set; }
    public User ReportingUser { get; set; }

    /// <summary>
    /// The owning parent account.
    /// </summary>
    public Guid UserId { get; set; }
    public User User { get; set; }
}
