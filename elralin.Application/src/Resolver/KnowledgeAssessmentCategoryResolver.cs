/*
 * Maps an Assessment's linked categories to category responses. It skips deleted links and deleted
 * or missing categories, and returns null rather than an empty collection when nothing remains.
 */
using AutoMapper;
using elralin.Application.Responses;
using elralin.Domain.Entities.AssessmentAggregate;

namespace elralin.Application.Resolver;

public class KnowledgeAssessmentCategoryResolver<TDestination> : IValueResolver<Assessment, TDestination, ICollection<GetCategoryResponse>>
{
    public ICollection<GetCategoryResponse>? Resolve(Assessment src, TDestination dest, ICollection<GetCategoryResponse> destMember, ResolutionContext context)
    {
        if (src.KnowledgeAssessmentCategories == null || !src.KnowledgeAssessmentCategories.Any())
            return null;

        var categories = src.KnowledgeAssessmentCategories
                            .Where(kac => !kac.IsDeleted && kac.Category != null && !kac.Category.IsDeleted)
                            .Select(kac => kac.Category)
                            .ToList();

        if (!categories.Any())
            return null;

        // Hands the work to the current mapper, so a map from the category type to
        // GetCategoryResponse must be configured.
        return context.Mapper.Map<ICollection<GetCategoryResponse>>(categories);
    }
}
