/*
 * AutoMapper value resolver for assessment history that, unlike the live assessment resolver,
 * returns only the one assignee collection chosen by the recorded assignee type. It covers teams,
 * departments and users. A null collection or any other type value yields an empty list, so the
 * result is never null.
 */
using AutoMapper;
using elralin.Application.Responses;
using elralin.Domain.Entities.TrainingHistoryAggregate;
using elralin.Shared.Enums.Training;

namespace elralin.Application.Resolver;

public class GenericAssessmentHistoryAssigneeResolver<TDestination> : IValueResolver<AssessmentHistory, TDestination, ICollection<AssigneeListNameResponse>>
{
    public ICollection<AssigneeListNameResponse> Resolve(
        AssessmentHistory src,
        TDestination dest,
        ICollection<AssigneeListNameResponse>? destMember,
        ResolutionContext context)
    {
        // Example: with AssigneeType set to Team, the list holds only team ids and names, even if
        // user or department links are also present.
        return src.AssigneeType switch
        {
            TrainingAssigneeTypeEnum.Team => src.TeamAssessments?
                .Select(t => new AssigneeListNameResponse
                {
                    Id = t.TeamId,
                    Name = t.Team.Name
                })
                .ToList() ?? new List<AssigneeListNameResponse>(),

            TrainingAssigneeTypeEnum.Department => src.DepartmentAssessments?
                .Select(d => new AssigneeListNameResponse
                {
                    Id = d.DepartmentId,
                    Name = d.Department.Name
                })
                .ToList() ?? new List<AssigneeListNameResponse>(),

            TrainingAssigneeTypeEnum.User => src.UserAssessments?
                .Select(u => new AssigneeListNameResponse
                {
                    Id = u.UserId,
                    Name = u.User.FirstName
                })
                .ToList() ?? new List<AssigneeListNameResponse>(),

            _ => new List<AssigneeListNameResponse>()
        };
    }
}
