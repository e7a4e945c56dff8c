/*
 * Holds two team shapes. One is a detail view with member entries and a raw CreatedAt DateTime.
 * The other is a list-row view whose members are id and name pairs and whose timestamps arrive as
 * preformatted strings.
 */
namespace elralin.Application.Responses.RoleAndPermissionResponse;

public class TeamDetailResponse
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// The member collection property is literally named ICollection, so default serialization
    /// writes it under that key.
    /// </summary>
    public ICollection<TeamDetailUserListResponse> ICollection { get; set; }
    public DateTime CreatedAt { get; set; }
    public bool IsDeleted { get; set; }
}

public class TeamDetailUserListResponse
{
    public Guid Id { get; set; }
    public string Name { get; set; }
}

public class TeamListItemResponse
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public ICollection<TeamListItemUserListResponse> Users { get; set; }
    /// <summary>
    /// CreatedAt and UpdatedAt each come as a full string plus separate date and time strings, all
    /// formatted before assignment.
    /// </summary>
    public string CreatedAt { get; set; }
    public string CreatedAtDate { get; set; }
    public string CreatedAtTime { get; set; }
    public string UpdatedAt { get; set; }
    public string UpdatedAtDate { get; set; }
    public string UpdatedAtTime { get; set; }
    public bool IsDeleted { get; set; }
}
public class TeamListItemUserListResponse
{
    public Guid Id { get; set; }
    public string Name { get; set; }
}
