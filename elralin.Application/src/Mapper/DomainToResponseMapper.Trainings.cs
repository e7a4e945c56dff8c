/*
 * Registers AutoMapper maps that turn training entities, their saved history snapshots, linked
 * assessment questions and audit log rows into response objects. ConfigureTrainingMaps holds every
 * map here, so the maps exist only once it has run on the profile. The lambdas run later, when a
 * map is applied, and read navigation properties such as Modules, User and CreatedBy, which must
 * already be loaded. Members marked Ignore, such as Modules, WaterMarkSetting and PublishedAt, are
 * not set by these maps.
 */
using AutoMapper;
using elralin.Application.Resolver;
using elralin.Application.Responses;
using elralin.Application.Responses.UserResponses;
using elralin.Application.Responses.UserResponses.UserTrainings;


using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Domain.Entities;
using elralin.Domain.Entities.CategoryAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.TrainingHistoryAggregate;
using elralin.Domain.Entities.UserAggregate;

namespace elralin.Application.Mapper
{
    public partial class DomainToResponseMapper : Profile
    {

        /// <summary>
        /// Members not named in a map are filled by AutoMapper's same-name convention, so renaming
        /// an entity or response property can silently stop it being copied.
        /// </summary>
        private void ConfigureTrainingMaps()
        {



            // For the list view, each assignment id list becomes null rather than an empty list
            // when its collection is null or empty. For example, a training with zero
            // UserTrainings gets UserIds null, while two rows give a list of two ids.
            // Modules.Count and CreatedBy's names are read directly, so both must be loaded.
            // Status becomes the enum member's name as text. Categories come from the shared
            // category resolver.
            CreateMap<Training, TrainingListResponse>()
               .ForMember(dest => dest.UserIds, opt => opt.MapFrom(src =>
                   src.UserTrainings != null && src.UserTrainings.Any()
                       ? src.UserTrainings.Select(u => u.UserId).ToList()
                       : null))
                .ForMember(dest => dest.TeamIds, opt => opt.MapFrom(src =>
                   src.TeamTrainings != null && src.TeamTrainings.Any()
                       ? src.TeamTrainings.Select(t => t.TeamId).ToList()
                       : null))
                .ForMember(dest => dest.DepartmentIds, opt => opt.MapFrom(src =>
                   src.DepartmentTrainings != null && src.DepartmentTrainings.Any()
                       ? src.DepartmentTrainings.Select(d => d.DepartmentId).ToList()
                       : null))
                .ForMember(dest => dest.LocationIds, opt => opt.MapFrom(src =>
                   src.LocationTrainings != null && src.LocationTrainings.Any()
                       ? src.LocationTrainings.Select(l => l.LocationId).ToList()
                       : null))
                .ForMember(dest => dest.Version, opt => opt.MapFrom(src => src.Version))
                .ForMember(dest => dest.Categories, opt => opt.MapFrom<CategoryResolver<TrainingListResponse>>())
                .ForMember(dest => dest.TotalModulesCount, opt => opt.MapFrom(src => src.Modules.Count))
                .ForMember(dest => dest.CreatedByName, opt => opt.MapFrom(src => $"{src.CreatedBy.FirstName} {src.CreatedBy.LastName}"))
                .ForMember(dest => dest.LinkedAssessment, opt => opt.MapFrom(src => src.Assessment!.Title))
                .ForMember(dest => dest.LinkedAssessmentId, opt => opt.MapFrom(src => src.AssessmentId))
                .ForMember(dest => dest.Status, opt => opt.MapFrom(src => src.Status.ToString()));


            // A null or empty Version is shown as "v1.0". Unlike the list map, the creator name
            // here is taken from User, not CreatedBy. The assignee total comes from a resolver
            // instead of the source. Modules and WaterMarkSetting keep their defaults for the
            // caller to fill.
            CreateMap<Training, TrainingDetailResponse>()
              .ForMember(dest => dest.Version, opt => opt.MapFrom(src => string.IsNullOrEmpty(src.Version) ? "v1.0" : src.Version))
              .ForMember(dest => dest.TotalModulesCount, opt => opt.MapFrom(src => src.Modules.Count))
              .ForMember(dest => dest.CreatedByName, opt => opt.MapFrom(src => $"{src.User.FirstName} {src.User.LastName}"))
              .ForMember(dest => dest.Categories, opt => opt.MapFrom<CategoryResolver<TrainingDetailResponse>>())
              .ForMember(dest => dest.Modules, opt => opt.Ignore())
              .ForMember(dest => dest.TotalAssigneeCount, opt => opt.MapFrom<TrainingAssigneeCountResolver<TrainingDetailResponse>>())
              .ForMember(dest => dest.CanCopy, opt => opt.MapFrom(src => src.CanCopy))
              .ForMember(dest => dest.HasWatermark, opt => opt.MapFrom(src => src.HasWatermark))
              .ForMember(dest => dest.CanReadAloud, opt => opt.MapFrom(src => src.CanReadAloud))
             .ForMember(dest => dest.HasAttestation, opt => opt.MapFrom(src => src.HasAttestation))
              .ForMember(dest => dest.AttestationText, opt => opt.MapFrom(src => src.AttestationText))
              .ForMember(dest => dest.WaterMarkSetting, opt => opt.Ignore());

            // The snapshot map mirrors the live detail map with a few differences. Categories is
            // ignored. A different resolver counts assignees. Version gets no "v1.0" default and
            // maps by name, as do the attestation fields that the Training map lists explicitly.
            CreateMap<TrainingHistory, TrainingDetailResponse>()
              .ForMember(dest => dest.TotalModulesCount, opt => opt.MapFrom(src => src.Modules.Count))
              .ForMember(dest => dest.CreatedByName, opt => opt.MapFrom(src => $"{src.User.FirstName} {src.User.LastName}"))
              .ForMember(dest => dest.Categories, opt => opt.Ignore())
              .ForMember(dest => dest.Modules, opt => opt.Ignore())
              .ForMember(dest => dest.TotalAssigneeCount, opt => opt.MapFrom<TrainingHistoryAssigneeCountResolver<TrainingDetailResponse>>())
              .ForMember(dest => dest.CanCopy, opt => opt.MapFrom(src => src.CanCopy))
              .ForMember(dest => dest.HasWatermark, opt => opt.MapFrom(src => src.HasWatermark))
              .ForMember(dest => dest.CanReadAloud, opt => opt.MapFrom(src => src.CanReadAloud))
              .ForMember(dest => dest.WaterMarkSetting, opt => opt.Ignore());



            // Only Version gets the "v1.0" default and Modules is skipped; every other member maps
            // by matching name.
            CreateMap<Training, TrainingFullDetailResponse>()
           .ForMember(dest => dest.Version, opt => opt.MapFrom(src => string.IsNullOrEmpty(src.Version) ? "v1.0" : src.Version))
           .ForMember(dest => dest.Modules, opt => opt.Ignore());

            // Accepted answer labels are stored on the question as a JSON list of labels.
            CreateMap<AssessmentQuestion, TrainingDetailAssessmentQuestionResponse>()
           .ForMember(dest => dest.AcceptedAnswerLabels, opt => opt.MapFrom((src, dest) => string.IsNullOrWhiteSpace(src.CorrectAnswer)
               ? new List<string>() : System.Text.Json.JsonSerializer.Deserialize<List<string>>(src.CorrectAnswer)!))
           .ForMember(dest => dest.Answers, opt => opt.MapFrom(src => src.QuestionAnswers.OrderBy(q => q.Index)));
            // Used for each item of a question's Answers, which the question map has already
            // sorted by Index. For example, stored indexes 2, 0, 1 come out in the order 0, 1, 2.
            CreateMap<QuestionAnswer, TrainingDetailAssessmentQuestionAnswerResponse>();
            // Handles snapshot questions the same way as live ones. A blank or whitespace
            // CorrectAnswer gives an empty list. A value of ["A","C"] gives two accepted labels, A
            // and C. Any other text that is not a JSON string array makes the deserializer throw.
            CreateMap<AssessmentQuestionHistory, TrainingDetailAssessmentQuestionResponse>()
           .ForMember(dest => dest.AcceptedAnswerLabels, opt => opt.MapFrom((src, dest) => string.IsNullOrWhiteSpace(src.CorrectAnswer)
               ? new List<string>() : System.Text.Json.JsonSerializer.Deserialize<List<string>>(src.CorrectAnswer)!))
           .ForMember(dest => dest.Answers, opt => opt.MapFrom(src => src.QuestionAnswers.OrderBy(q => q.Index)));
            // Copies by name only and feeds the Index-sorted Answers of the snapshot question map
            // above.
            CreateMap<AssessmentQuestionAnswerHistory, TrainingDetailAssessmentQuestionAnswerResponse>();

            // One row per published version of a training; the publish time is filled by the caller.
            CreateMap<TrainingAuditLog, TrainingHistoryListResponse>()
           .ForMember(dest => dest.ReAssessmentDecision, opt => opt.MapFrom(src => src.RequiresReAssessment))
           .ForMember(dest => dest.PublishedBy, opt => opt.MapFrom(src => src.CreatedBy == null ? null : $"{src.CreatedBy.FirstName} {src.CreatedBy.LastName}"))
           .ForMember(dest => dest.Status, opt => opt.MapFrom(src => src.Training == null ? default : src.Training.Status))
           .ForMember(dest => dest.IsDeleted, opt => opt.MapFrom(src => src.Training != null && src.Training.IsDeleted))
           .ForMember(dest => dest.PublishedAt, opt => opt.Ignore());
        }
    }
}
