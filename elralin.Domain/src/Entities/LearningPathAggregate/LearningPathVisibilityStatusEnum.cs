/*
 * Lists three visibility states, with display names matching the member names and explicit values
 * 0 to 2.
 */
namespace elralin.Domain.Entities.LearningPathAggregate;

using System.ComponentModel.DataAnnotations;

public enum LearningPathVisibilityStatusEnum
{
    [Display(Name = "Draft")] Draft = 0,
    [Display(Name = "Published")] Published = 1,
    [Display(Name = "Archived")] Archived = 2
}
