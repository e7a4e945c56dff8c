/*
 * A single visited URL with its timestamp, linked both to its parent Visit through VisitId and
 * directly to the User.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.UserAggregate;

namespace elralin.Domain.Entities.VisitAggregate;

public class VisitTime : BaseEntity
{
    public string VisitUrl { get; set; } = string.Empty;
    public DateTime VisitDateTime { get; set; }
    public Guid VisitId { get; set; }
    [ForeignKey("User")]
    public Guid UserId { get; set; }

    public Visit? Visit { get; set; }
    public User? User { get; set; }
}
