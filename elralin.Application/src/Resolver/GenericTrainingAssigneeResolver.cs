/*
 * Builds one flat list of id/name pairs for a Training by appending users, then teams, then
 * departments, then locations, whatever the training's AssigneeType is. Ids from different kinds
 * of assignee can therefore sit side by side in the result.
 */
using AutoMapper;
using elralin.Application.Responses;
using elralin.Domain.Entities.TrainingAggregate;

namespace elralin.Application.Resolver;

public class GenericTrainingAssigneeResolver<TDestination> : IValueResolver<Training, TDestination, ICollection<AssigneeListNameResponse>>
{
    public ICollection<AssigneeListNameResponse> Resolve(Training src, TDestination dest, ICollection<AssigneeListNameResponse> destMember, ResolutionContext context)
    {
        // The list starts empty, so a training with no assignment collections returns an empty
        // list, never null.
        var assignees = new List<AssigneeListNameResponse>();

        // Handle Users
        if (src.UserTrainings != null && src.UserTrainings.Any())
        {
            // Joins first and last name with a space, then trims: FirstName "Ann" with LastName ""
            // gives "Ann ", then "Ann".
            assignees.AddRange(src.UserTrainings.Select(u => new AssigneeListNameResponse { Id = u.UserId, Name = $"{u.User.FirstName + " " + u.User.LastName}".Trim() }));
        }

        // Handle Teams
        if (src.TeamTrainings != null && src.TeamTrainings.Any())
        {
            assignees.AddRange(src.TeamTrainings.Select(t => new AssigneeListNameResponse { Id = t.TeamId, Name = t.Team.Name }));
        }

        // Handle Departments
        if (src.DepartmentTrainings != null && src.DepartmentTrainings.Any())
        {
            assignees.AddRange(src.DepartmentTrainings.Select(d => new AssigneeListNameResponse { Id = d.DepartmentId, Name = d.Department.Name }));
        }

        // Handle Locations
        if (src.LocationTrainings != null && src.LocationTrainings.Any())
        {
            assignees.AddRange(src.LocationTrainings.Select(l => new AssigneeListNameResponse { Id = l.LocationId, Name = l.Location.Name }));
        }

        return assignees;
    }
}
