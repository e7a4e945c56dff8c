/*
 * AutoMapper value resolver that flattens a learning path's user, team, department and location
 * assignments into one list of id and name pairs. They are appended in that order. Null or empty
 * assignment collections are skipped, so the result is empty rather than null when the path has no
 * assignees.
 */
using AutoMapper;
using elralin.Application.Responses;
using elralin.Domain.Entities.LearningPathAggregate;

namespace elralin.Application.Resolver;

public class GenericLearningPathAssigneeResolver<TDestination> : IValueResolver<LearningPath, TDestination, ICollection<AssigneeListNameResponse>>
{
    public ICollection<AssigneeListNameResponse> Resolve(
        LearningPath src,
        TDestination dest,
        ICollection<AssigneeListNameResponse>? destMember,
        ResolutionContext context)
    {
        // All four blocks append to this single list, so callers cannot tell assignee kinds apart
        // except by id.
        var result = new List<AssigneeListNameResponse>();

        if (src.UserLearnings != null && src.UserLearnings.Any())
            result.AddRange(src.UserLearnings.Select(u => new AssigneeListNameResponse
            {
                Id = u.UserId,
                Name = u.User.FirstName
            }));

        if (src.TeamLearnings != null && src.TeamLearnings.Any())
            result.AddRange(src.TeamLearnings.Select(t => new AssigneeListNameResponse
            {
                Id = t.TeamId,
                Name = t.Team.Name
            }));

        if (src.DepartmentLearnings != null && src.DepartmentLearnings.Any())
            result.AddRange(src.DepartmentLearnings.Select(d => new AssigneeListNameResponse
            {
                Id = d.DepartmentId,
                Name = d.Department.Name
            }));

        if (src.LocationLearnings != null && src.LocationLearnings.Any())
            result.AddRange(src.LocationLearnings.Select(l => new AssigneeListNameResponse
            {
                Id = l.LocationId,
                Name = l.Location.Name
            }));

        return result;
    }
}
