/*
 * A recorded visit by a user, with a date that defaults to the current UTC time, an IP, a location
 * and a count, and it owns a list of VisitTime entries.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.UserAggregate;

namespace elralin.Domain.Entities.VisitAggregate;

public class Visit : BaseEntity
{
    public DateTime Date { get; set; } = DateTime.UtcNow;
    public string Ip { get; set; } = string.Empty;
    public string Location { get; set; } = string.Empty;
    public int VisitCount { get; set; }
    [ForeignKey("User")]
    public Guid UserId { get; set; }
    public IReadOnlyList<VisitTime> VisitTimes { get; set; }

    public User? User { get; set; }
}
