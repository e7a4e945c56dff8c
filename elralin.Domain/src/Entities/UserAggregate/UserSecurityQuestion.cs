/*
 * A user's hashed answer to a security question. It can reference a catalogue SecurityQuestion
 * through the nullable SecurityQuestionId and has a nullable CustomQuestionText, and SortOrder
 * orders the user's questions.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.UserAggregate;

public class UserSecurityQuestion : BaseEntity, IAuditableEntity
{
    [ForeignKey("User")]
    public Guid UserId { get; set; }
    public Guid? SecurityQuestionId { get; set; }
    public string? CustomQuestionText { get; set; }
    public string AnswerHash { get; set; } = string.Empty;
    public int SortOrder { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime? UpdatedAt { get; set; }

    public User User { get; set; } = null!;
    public SecurityQuestion? SecurityQuestion { get; set; }
}
