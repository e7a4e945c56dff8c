/*
 * Maps a Policy's assignees to id/name pairs for any destination type. It reads only the join
 * collection that matches the policy's AssigneeType, and ignores the other collections even when
 * they are populated.
 */
using AutoMapper;
using elralin.Application.Responses;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Shared.Enums.Training;

namespace elralin.Application.Resolver;

public class GenericPolicyAssigneeResolver<TDestination> : IValueResolver<Policy, TDestination, ICollection<AssigneeListNameResponse>>
{
    public ICollection<AssigneeListNameResponse> Resolve(Policy src, TDestination dest, ICollection<AssigneeListNameResponse> destMember, ResolutionContext context)
    {
        // A missing collection gives an empty list rather than null, and so does an unlisted
        // assignee type. User entries carry only the first name as Name.
        return src.AssigneeType switch
        {
            PolicyAssigneeTypeEnum.Team => src.PolicyTeams?.Select(t => new AssigneeListNameResponse { Id = t.TeamId, Name = t.Team.Name }).ToList()
                                           ?? [],
            PolicyAssigneeTypeEnum.Department => src.PolicyDepartments?.Select(d => new AssigneeListNameResponse { Id = d.DepartmentId, Name = d.Department.Name }).ToList()
                                           ?? [],
            PolicyAssigneeTypeEnum.User => src.PolicyUsers?.Select(u => new AssigneeListNameResponse { Id = u.UserId, Name = u.User.FirstName }).ToList()
                                           ?? [],
            _ => []
        };
    }
}
