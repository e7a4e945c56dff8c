/*
 * AutoMapper value resolver that merges an assessment's user, team, department and location
 * assignments into one flat list of id and name pairs. They are added in that order. Null or empty
 * assignment collections are skipped, so the result is an empty list, never null, when nothing is
 * assigned.
 */
using AutoMapper;
using elralin.Application.Responses;
using elralin.Domain.Entities.AssessmentAggregate;

namespace elralin.Application.Resolver;

public class GenericAssessmentAssigneeResolver<TDestination> : IValueResolver<Assessment, TDestination, ICollection<AssigneeListNameResponse>>
{
    public ICollection<AssigneeListNameResponse> Resolve(
        Assessment src,
        TDestination dest,
        ICollection<AssigneeListNameResponse>? destMember,
        ResolutionContext context)
    {
        // Each block below appends to this one list, so a destination sees every assignee kind
        // mixed together.
        var result = new List<AssigneeListNameResponse>();

        if (src.UserAssessments != null && src.UserAssessments.Any())
            result.AddRange(src.UserAssessments.Select(u => new AssigneeListNameResponse
            {
                Id = u.UserId,
                Name = u.User.FirstName
            }));

        if (src.TeamAssessments != null && src.TeamAssessments.Any())
            result.AddRange(src.TeamAssessments.Select(t => new AssigneeListNameResponse
            {
                Id = t.TeamId,
                Name = t.Team.Name
            }));

        if (src.DepartmentAssessments != null && src.DepartmentAssessments.Any())
            result.AddRange(src.DepartmentAssessments.Select(d => new AssigneeListNameResponse
            {
                Id = d.DepartmentId,
                Name = d.Department.Name
            }));

        if (src.LocationAssessments != null && src.LocationAssessments.Any())
            result.AddRange(src.LocationAssessments.Select(l => new AssigneeListNameResponse
            {
                Id = l.LocationId,
                Name = l.Location.Name
            }));

        return result;
    }
}
