/*
 * Configures AutoMapper maps that turn assessment domain entities into knowledge assessment list
 * and detail responses. Live assessments map to both response shapes, while assessment history
 * maps only to the detail shape. Settings held on the nested AssessmentSetting are flattened onto
 * the response, and categories and assignees come from separate resolver classes. Members that no
 * rule names are filled by AutoMapper's name matching.
 */
using AutoMapper;
using elralin.Application.Resolver;
using elralin.Application.Responses;
using elralin.Application.Responses.AdminResponses.KnowledgeAssessmentResponse;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.TrainingHistoryAggregate;
using elralin.Shared.Enums.Training;
using elralin.Shared.Extensions;
using System.Linq;

namespace elralin.Application.Mapper;

public partial class DomainToResponseMapper : Profile
{
    /// <summary>
    /// Registers the three maps on this profile, so they are used only once the profile is loaded
    /// into an AutoMapper configuration.
    /// </summary>
    private void ConfigureKnowledgeAssessmentMaps()
    {
        // LinkedCategory joins the distinct category display names of the non-deleted linked
        // trainings. For example, two live trainings in one category plus a deleted one in another
        // give a single name. It is an empty string when there are no links or every link is
        // deleted. The user, team, department and location id lists become null, not empty, when
        // they have no rows.
        CreateMap<Assessment, KnowledgeAssessmentListResponse>()
            .ForMember(dest => dest.LinkedCategory, opt => opt.MapFrom(src =>
                src.LinkedTrainings != null && src.LinkedTrainings.Any()
                    ? string.Join(", ", src.LinkedTrainings.Where(t => !t.IsDeleted)
                        .Select(t => t.Category.GetDisplayName()).Distinct())
                    : string.Empty))
            .ForMember(dest => dest.VisibilityStatus,
                opt => opt.MapFrom(src => src.VisibilityStatus))
            .ForMember(dest => dest.AssigneeType,
                opt => opt.MapFrom(src => src.AssigneeType.ToString()))
            .ForMember(dest => dest.CreatedByName, opt => opt.MapFrom(src => $"{src.User.FirstName} {src.User.LastName}"))
            .ForMember(dest => dest.LearningPaths, opt => opt.MapFrom(src => src.LearningPaths))
            .ForMember(dest => dest.Trainings, opt => opt.MapFrom(src => src.LinkedTrainings))
            .ForMember(dest => dest.Categories, opt => opt.MapFrom<KnowledgeAssessmentCategoryResolver<KnowledgeAssessmentListResponse>>())
            .ForMember(dest => dest.UserIds, opt => opt.MapFrom(src => src.UserAssessments != null && src.UserAssessments.Any() ? src.UserAssessments.Select(u => u.UserId).ToList() : null))
            .ForMember(dest => dest.TeamIds,
                opt => opt.MapFrom(src => src.TeamAssessments != null && src.TeamAssessments.Any() ? src.TeamAssessments.Select(t => t.TeamId).ToList() : null))
            .ForMember(dest => dest.DepartmentIds,
                opt => opt.MapFrom(src => src.DepartmentAssessments != null && src.DepartmentAssessments.Any() ? src.DepartmentAssessments.Select(d => d.DepartmentId).ToList() : null))
            .ForMember(dest => dest.LocationIds,
                opt => opt.MapFrom(src => src.LocationAssessments != null && src.LocationAssessments.Any() ? src.LocationAssessments.Select(l => l.LocationId).ToList() : null));
        // Calling Ignore on AssigneeDetails leaves it unset by this map and keeps it out of
        // configuration validation. Assignees are built by the generic resolver instead of by name
        // matching.
        CreateMap<Assessment, KnowledgeAssessmentDetailResponse>()
            .ForMember(dest => dest.IsRetakeEnabled,
                opt => opt.MapFrom(src => src.AssessmentSetting.IsRetakeEnabled))
            .ForMember(dest => dest.MaxAttemptCount,
                opt => opt.MapFrom(src => src.AssessmentSetting.MaxAttemptCount))
            .ForMember(dest => dest.PassingPercentage,
                opt => opt.MapFrom(src => src.AssessmentSetting.PassingPercentage))
            .ForMember(dest => dest.TotalScore,
                opt => opt.MapFrom(src => src.AssessmentSetting.TotalScore))
            .ForMember(dest => dest.CreatedByName, opt => opt.MapFrom(src => $"{src.User.FirstName} {src.User.LastName}"))
            .ForMember(dest => dest.Categories, opt => opt.MapFrom<KnowledgeAssessmentCategoryResolver<KnowledgeAssessmentDetailResponse>>())
            .ForMember(dest => dest.AssigneeDetails,
                opt => opt.Ignore())
            .ForMember(dest => dest.Assignees,
                opt => opt.MapFrom<GenericAssessmentAssigneeResolver<KnowledgeAssessmentDetailResponse>>());
        // Only two settings are mapped explicitly here. Passing percentage, total score and the
        // other members are left to name matching.
        CreateMap<AssessmentHistory, KnowledgeAssessmentDetailResponse>()
            .ForMember(dest => dest.IsRetakeEnabled,
                opt => opt.MapFrom(src => src.AssessmentSetting.IsRetakeEnabled))
            .ForMember(dest => dest.MaxAttemptCount,
                opt => opt.MapFrom(src => src.AssessmentSetting.MaxAttemptCount));
    }
}
