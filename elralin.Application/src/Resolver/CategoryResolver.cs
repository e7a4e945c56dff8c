/*
 * AutoMapper value resolver that maps a training's live category links to category responses. It
 * drops links or categories marked deleted and returns null when none remain. The conversion goes
 * through the mapper held by the resolution context.
 */
using AutoMapper;
using elralin.Application.Responses;
using elralin.Domain.Entities.TrainingAggregate;

namespace elralin.Application.Resolver;

public class CategoryResolver<TDestination> : IValueResolver<Training, TDestination, ICollection<GetCategoryResponse>?>
{
    public ICollection<GetCategoryResponse> Resolve(
        Training src,
        TDestination dest,
        ICollection<GetCategoryResponse>? destMember,
        ResolutionContext context)
    {
        // A null or empty link list returns null at once, skipping the filter.
        if (src.TrainingCategories == null || !src.TrainingCategories.Any())
            return null;

        var categories = src.TrainingCategories
            .Where(tc => !tc.IsDeleted && tc.Category != null && !tc.Category.IsDeleted)
            .Select(tc => tc.Category)
            .ToList();

        // Also null when all links were filtered out.
        if (!categories.Any())
            return null;

        return context.Mapper.Map<ICollection<GetCategoryResponse>>(categories);
    }
}
