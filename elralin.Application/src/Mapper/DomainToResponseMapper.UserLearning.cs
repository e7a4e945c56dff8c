/*
 * Registers AutoMapper maps that turn learning paths, their sequences, assessments with questions
 * and answers, and assigned trainings into user-facing responses. The maps exist only once
 * ConfigureUserLearningMaps runs on the profile. Several maps depend on one another: path
 * sequences use the sequence map, and assessment details use the question map, which in turn uses
 * the answer map.
 */
using AutoMapper;
using elralin.Application.Responses;
using elralin.Application.Responses.CertificateResponses;
using elralin.Application.Responses.UserResponses;
using elralin.Application.Responses.UserResponses.LearningPathResponses;
using elralin.Application.Resolver;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Shared.Enums.Training;
using elralin.Domain.Entities.LearningPathAggregate;

namespace elralin.Application.Mapper;

/// <summary>
/// AutoMapper profile
/// </summary>
public partial class DomainToResponseMapper : Profile
{
    private void ConfigureUserLearningMaps()
    {
        // Learning Path mappings for employee list
        CreateMap<LearningPath, UserLearningPathListResponse>()
            .ForMember(dest => dest.AssessmentId, opt => opt.MapFrom(src => src.AssessmentId))
            .ForMember(dest => dest.Sequences, opt => opt.MapFrom(src => src.LearningSequences));

        // Flattens each sequence's linked Training into the response, so the sequence's own fields
        // come from that Training.
        CreateMap<LearningSequence, UserLearningSequenceResponse>()
            .ForMember(dest => dest.TrainingId, opt => opt.MapFrom(src => src.Training.Id))
            .ForMember(dest => dest.Title, opt => opt.MapFrom(src => src.Training.Title))
            .ForMember(dest => dest.Category, opt => opt.MapFrom(src => src.Training.Category))
            .ForMember(dest => dest.ProgressStatus, opt => opt.MapFrom(src => src.Training.ProgressStatus));

        // Categories is filled by a resolver that is generic over the destination type, so the
        // same resolver can serve other assessment responses.
        CreateMap<Assessment, UserKnowledgeAssessmentListResponse>()
            .ForMember(dest => dest.Categories, opt => opt.MapFrom<KnowledgeAssessmentCategoryResolver<UserKnowledgeAssessmentListResponse>>());

        CreateMap<Assessment, UserKnowledgeAssessmentDetailResponse>()
            .ForMember(dest => dest.AssessmentQuestions,
                opt => opt.MapFrom(src => src.AssessmentQuestions)); // Map all questions

        // Nested answers rely on the QuestionAnswer map that follows.
        CreateMap<AssessmentQuestion, AssessmentQuestionDetailResponse>()
            .ForMember(dest => dest.QuestionAnswers,
                opt => opt.MapFrom(src => src.QuestionAnswers)); // Map all answers
        CreateMap<QuestionAnswer, QuestionAnswerResponse>();

        // TrainingId takes the assignment's own Id, not Training.Id, while CertificateId comes
        // from the Training.
        CreateMap<AssignedTraining, TrainingCertificateListResponse>()
            .ForMember(dest => dest.TrainingId, opt => opt.MapFrom(src => src.Id))
            .ForMember(dest => dest.TrainingName, opt => opt.MapFrom(src => src.Training.Title))
            .ForMember(dest => dest.CertificateId, opt => opt.MapFrom(src => src.Training.CertificateId));

        // A missing certificate gives Guid.Empty and a null IssuedAt, and a missing Training turns
        // the download flag off. For example, the title "  Safety " becomes "Safety Certificate",
        // and a blank or absent title becomes "Certificate". IssuingCourseItem is the Category
        // name as text, and IssuedAt is the issue date's default ToString text.
        CreateMap<AssignedTraining, GarroReningCertificateListResponse>()
            .ForMember(dest => dest.CertificateId, opt => opt.MapFrom(src => src.AssignedTrainingCertificate != null ? src.AssignedTrainingCertificate.Id : Guid.Empty))
            .ForMember(dest => dest.TrainingId, opt => opt.MapFrom(src => src.Id))
            .ForMember(dest => dest.CertificateTitle, opt => opt.MapFrom(src => src.Training == null || string.IsNullOrWhiteSpace(src.Training.Title)
                ? "Certificate"
                : src.Training.Title.Trim() + " Certificate"))
            .ForMember(dest => dest.IssuingCourseItem, opt => opt.MapFrom(src => src.Training.Category.ToString()))
            // Map IssuedDate from AssignedTrainingCertificate.IssueDate
            .ForMember(dest => dest.IssuedAt, opt => opt.MapFrom(src => src.AssignedTrainingCertificate != null && src.AssignedTrainingCertificate.IssueDate.HasValue
                ? src.AssignedTrainingCertificate.IssueDate.Value.ToString()
                : null))
            // Map IsCertificateAttestationDownloadEnabled from Training
            .ForMember(dest => dest.IsCertAttestationDownloadEnabled, opt => opt.MapFrom(src => src.Training != null && src.Training.IsCertificateAttestationDownloadEnabled));
    }
}
