/*
 * Maps a LearningPath's linked categories to category responses, keeping only the links and
 * categories that are not marked deleted.
 */
using AutoMapper;
using elralin.Application.Responses;
using elralin.Domain.Entities.LearningPathAggregate;

namespace elralin.Application.Resolver;

public class LearningPathCategoryResolver<TDestination> : IValueResolver<LearningPath, TDestination, ICollection<GetCategoryResponse>>
{
    public ICollection<GetCategoryResponse>? Resolve(LearningPath src, TDestination dest, ICollection<GetCategoryResponse> destMember, ResolutionContext context)
    {
        if (src.LearningPathCategories == null || !src.LearningPathCategories.Any())
            return null;

        var categories = src.LearningPathCategories
                            .Where(lpc => !lpc.IsDeleted && lpc.Category != null && !lpc.Category.IsDeleted)
                            .Select(lpc => lpc.Category)
                            .ToList();

        // Null, not an empty list, is returned both when there are no links and when every link is
        // filtered out, for example a single link whose category is deleted.
        if (!categories.Any())
            return null;

        return context.Mapper.Map<ICollection<GetCategoryResponse>>(categories);
    }
}
