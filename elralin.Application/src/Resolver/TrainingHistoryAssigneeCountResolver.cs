/*
 * Counts a TrainingHistory's assignees from the collection that matches its AssigneeType, in the
 * same way as the Training count.
 */
using AutoMapper;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.TrainingHistoryAggregate;
using elralin.Shared.Enums.Training;

namespace elralin.Application.Resolver;

public class TrainingHistoryAssigneeCountResolver<TDestination> : IValueResolver<TrainingHistory, TDestination, int>
{
    /// <summary>
    /// Location-typed history always counts 0 here, because no location collection is read. Null
    /// team, department or user collections also give 0.
    /// </summary>
    public int Resolve(TrainingHistory src, TDestination dest, int destMember, ResolutionContext context)
    {
        // Compute the count based on the AssigneeType
        return src.AssigneeType switch
        {
            TrainingAssigneeTypeEnum.Team => src.TeamTrainings != null ? src.TeamTrainings.Count : 0,
            TrainingAssigneeTypeEnum.Department => src.DepartmentTrainings != null ? src.DepartmentTrainings.Count : 0,
            TrainingAssigneeTypeEnum.Location => 0,
            TrainingAssigneeTypeEnum.User => src.UserTrainings != null ? src.UserTrainings.Count : 0,
            _ => 0
        };
    }
}
