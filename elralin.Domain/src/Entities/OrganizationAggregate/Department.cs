/*
 * Models a named department owned by a parent account, records the user who created it, and joins
 * it to teams, locations and users through link rows.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.OrganizationAggregate;

public class Department : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public string Name { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// The owning parent account; CreatedById is the user who actually created the department.
    /// </summary>
    [ForeignKey("User")]
    public Guid UserId { get; set; }
    public User User { get; set; }

    /// <summary>
    /// Nullable, so a department can exist without a recorded creator; the attribute ties this key
    /// to the CreatedBy navigation.
    /// </summary>
    [ForeignKey("CreatedBy")]
    public Guid? CreatedById { get; set; }
    public User? CreatedBy { get; set; }

    /// <summary>
    /// These collections start as empty lists, so link rows can be added without a null check.
    /// </summary>
    public ICollection<DepartmentTeam> DepartmentTeams { get; set; } = new List<DepartmentTeam>();
    public ICollection<DepartmentLocation> DepartmentLocations { get; set; } = new List<DepartmentLocation>();
    public ICollection<UserDepartment> UserDepartments { get; set; } = new List<UserDepartment>();
}
