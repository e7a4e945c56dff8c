/*
 * Counts a Training's assignees by reading only the collection that matches its AssigneeType.
 */
using AutoMapper;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Shared.Enums.Training;

namespace elralin.Application.Resolver;

public class TrainingAssigneeCountResolver<TDestination> : IValueResolver<Training, TDestination, int>
{
    /// <summary>
    /// Counts join entries, not distinct people: a training assigned to two teams gives 2 whatever
    /// the team sizes are. A null collection or an unlisted type gives 0.
    /// </summary>
    public int Resolve(Training src, TDestination dest, int destMember, ResolutionContext context)
    {
        // Compute the count based on the AssigneeType
        return src.AssigneeType switch
        {
            TrainingAssigneeTypeEnum.Team => src.TeamTrainings != null ? src.TeamTrainings.Count : 0,
            TrainingAssigneeTypeEnum.Department => src.DepartmentTrainings != null ? src.DepartmentTrainings.Count : 0,
            TrainingAssigneeTypeEnum.Location => src.LocationTrainings != null ? src.LocationTrainings.Count : 0,
            TrainingAssigneeTypeEnum.User => src.UserTrainings != null ? src.UserTrainings.Count : 0,
            _ => 0
        };
    }
}
