namespace elralin.Application.Responses;

/// <summary>
/// A compliance role with the users who hold it.
/// </summary>
public class RoleUsersResponse
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public List<LookupResponse> UsersList { get; set; } = [];
}
