/*
 * AutoMapper value resolver that turns an assigned training's category links into category
 * responses. It keeps only links, and categories, that are not flagged deleted, and maps them
 * through the same mapper found in the resolution context. It yields null, not an empty
 * collection, when nothing remains.
 */
using AutoMapper;
using elralin.Application.Responses;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;

namespace elralin.Application.Resolver;

public class AssignedTrainingCategoryResolver<TDestination> : IValueResolver<AssignedTraining, TDestination, ICollection<GetCategoryResponse>?>
{
    public ICollection<GetCategoryResponse> Resolve(
        AssignedTraining src,
        TDestination dest,
        ICollection<GetCategoryResponse>? destMember,
        ResolutionContext context)
    {
        // A missing training, missing link list or empty link list all short-circuit to null
        // before any filtering.
        if (src.Training == null || src.Training.TrainingCategories == null || !src.Training.TrainingCategories.Any())
            return null;

        var categories = src.Training.TrainingCategories
            .Where(tc => !tc.IsDeleted && tc.Category != null && !tc.Category.IsDeleted)
            .Select(tc => tc.Category)
            .ToList();

        // Reached when every link or its category was deleted or absent, so soft-deleted data also
        // produces null.
        if (!categories.Any())
            return null;

        return context.Mapper.Map<ICollection<GetCategoryResponse>>(categories);
    }
}
