/*
 * Registers AutoMapper maps that turn assessment, attempt, result and assigned-training entities
 * into response objects. Most maps lift values from a related entity, such as the assessment
 * settings or the training, up onto the response. Collections and assignees are filled by
 * resolvers, and some members are ignored so the caller can set them later. The maps exist only
 * once ConfigureAssessmentResultMaps runs while the profile is being configured.
 */
using AutoMapper;
using elralin.Application.Responses;
using elralin.Application.Responses.AdminResponses;
using elralin.Application.Responses.AdminResponses.KnowledgeAssessmentResponse;
using elralin.Application.Responses.UserResponses.UserTrainings;
using elralin.Application.Resolver;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingHistoryAggregate;
using elralin.Domain.Entities.TrainingAggregate;

namespace elralin.Application.Mapper;

public partial class DomainToResponseMapper : Profile
{
    private void ConfigureAssessmentResultMaps()
    {

        // Settings values are flattened from AssessmentSetting; AutoMapper's expression MapFrom
        // returns defaults instead of throwing when that navigation is null. Categories is ignored
        // here, so it keeps the response's default value unless set after mapping.
        CreateMap<AssessmentHistory, KnowledgeAssessmentDetailResponse>()
            .ForMember(dest => dest.IsRetakeEnabled, opt => opt.MapFrom(src => src.AssessmentSetting.IsRetakeEnabled))
            .ForMember(dest => dest.MaxAttemptCount, opt => opt.MapFrom(src => src.AssessmentSetting.MaxAttemptCount))
            .ForMember(dest => dest.PassingPercentage, opt => opt.MapFrom(src => src.AssessmentSetting.PassingPercentage))
            .ForMember(dest => dest.TotalScore, opt => opt.MapFrom(src => src.AssessmentSetting.TotalScore))
            .ForMember(dest => dest.Categories, opt => opt.Ignore())
            .ForMember(dest => dest.Assignees, opt => opt.MapFrom<GenericAssessmentHistoryAssigneeResolver<KnowledgeAssessmentDetailResponse>>());

        // Unlike the history map, this one also copies RetakeDelay and builds Categories through a
        // resolver. Both resolvers are generic over the response type, so one resolver class can
        // serve several response types.
        CreateMap<Assessment, KnowledgeAssessmentFullDetailResponse>()
            .ForMember(dest => dest.IsRetakeEnabled, opt => opt.MapFrom(src => src.AssessmentSetting.IsRetakeEnabled))
            .ForMember(dest => dest.MaxAttemptCount, opt => opt.MapFrom(src => src.AssessmentSetting.MaxAttemptCount))
            .ForMember(dest => dest.PassingPercentage, opt => opt.MapFrom(src => src.AssessmentSetting.PassingPercentage))
            .ForMember(dest => dest.TotalScore, opt => opt.MapFrom(src => src.AssessmentSetting.TotalScore))
            .ForMember(dest => dest.RetakeDelay, opt => opt.MapFrom(src => src.AssessmentSetting.RetakeDelay))
            .ForMember(dest => dest.Categories, opt => opt.MapFrom<KnowledgeAssessmentCategoryResolver<KnowledgeAssessmentFullDetailResponse>>())
            .ForMember(dest => dest.Assignees, opt => opt.MapFrom<GenericAssessmentAssigneeResolver<KnowledgeAssessmentFullDetailResponse>>());

        // The names QuestionAnswers and Answers differ, so they are linked explicitly; each
        // element is then mapped with the map configured for its type.
        CreateMap<AssessmentQuestion, KnowledgeAssessmentFullDetailQuestionList>()
            .ForMember(dest => dest.Answers, opt => opt.MapFrom(src => src.QuestionAnswers));

        // Status is sent as the enum member's name rather than its number. AssessmentResults
        // elements go through the AssessmentResult map below.
        CreateMap<AssignedAssessmentAttempts, KnowledgeAssessmentResultResponse>()
            .ForMember(dest => dest.Score, opt => opt.MapFrom(src => src.Score))
            .ForMember(dest => dest.Status, opt => opt.MapFrom(src => src.Status.ToString()))
            .ForMember(dest => dest.AssessmentResults, opt => opt.MapFrom(src => src.AssessmentResults));

        // Score, Answer and IsCorrect are named explicitly even though the names already match.
        CreateMap<AssessmentResult, AssessmentResultDetailResponse>()
            .ForMember(dest => dest.Score, opt => opt.MapFrom(src => src.Score))
            .ForMember(dest => dest.Answer, opt => opt.MapFrom(src => src.Answer))
            .ForMember(dest => dest.IsCorrect, opt => opt.MapFrom(src => src.IsCorrect));

        // A null AssignedAt becomes an empty string, since ToString on an empty nullable returns
        // "". Id is the training's id and AssignedTrainingId is the assignment's id. For names,
        // FirstName "Ana" with a null LastName formats to "Ana " and trims to "Ana"; both names
        // null give "".
        CreateMap<AssignedTraining, UserTrainingListResponse>()
            .ForMember(dest => dest.AssignedAt, opt => opt.MapFrom(src => src.AssignedAt != null ? src.AssignedAt.Value.ToString() : src.AssignedAt.ToString()))
            .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Training.Id))
            .ForMember(dest => dest.AssignedTrainingId, opt => opt.MapFrom(src => src.Id))
            .ForMember(dest => dest.Title, opt => opt.MapFrom(src => src.Training.Title))
            .ForMember(dest => dest.AssignedByName, opt => opt.MapFrom(src => string.Format("{0} {1}", src.AssignedBy.FirstName ?? "", src.AssignedBy.LastName ?? "").Trim()))
            .ForMember(dest => dest.AssignedToName, opt => opt.MapFrom(src => string.Format("{0} {1}", src.AssignedTo.FirstName ?? "", src.AssignedTo.LastName ?? "").Trim()))

            .ForMember(dest => dest.IsTrainingDownloadEnabled, opt => opt.MapFrom(src => src.Training.IsTrainingDownloadEnabled));

        // The service fills modules, assessments and the watermark after mapping.
        CreateMap<Training, UserTrainingDetailResponse>()
            .ForMember(dest => dest.Modules, opt => opt.Ignore())
            .ForMember(dest => dest.Assessments, opt => opt.Ignore())
            .ForMember(dest => dest.WaterMarkSetting, opt => opt.Ignore());
    }
}
