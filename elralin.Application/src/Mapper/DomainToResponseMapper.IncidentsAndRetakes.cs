/*
 * Registers AutoMapper maps that turn incident and retake-request domain entities into response
 * objects, as one part of a partial Profile. The maps exist only after
 * ConfigureIncidentAndRetakeMaps has run on the profile being built. The two retake maps read the
 * same entity, and its Type chooses whether values come from the assigned training or the assigned
 * assessment. The user map guards more of its navigation with null checks than the admin map does.
 */
using AutoMapper;
using elralin.Application.Requests.UserRequests;
using elralin.Application.Requests.ComplianceManagement;
using elralin.Application.Responses.UserResponses;
using elralin.Application.Responses.UserResponses.RetakeResponses;
using elralin.Application.Responses.AdminResponses.RetakeResponses;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Shared.Enums.Training;
using elralin.Shared.Extensions;
using MediatR;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Mapper
{
    public partial class DomainToResponseMapper : Profile
    {
        /// <summary>
        /// Adds the incident map, then the two retake-request maps. Each CreateMap call adds one
        /// source and destination pair to this profile.
        /// </summary>
        private void ConfigureIncidentAndRetakeMaps()
        {

            #region Compliance Management

            #region Incident

            // IncidentType appears twice in the response: as its raw value, and through
            // GetDisplayName for showing to people. Status is sent as its enum name string, not
            // its number.
            CreateMap<Incident, IncidentResponse>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.IncidentNumber, opt => opt.MapFrom(src => src.IncidentNumber))
                 .ForMember(dest => dest.IncidentType, opt => opt.MapFrom(src => src.IncidentType))
                .ForMember(dest => dest.IncidentTypeDisplay, opt => opt.MapFrom(src => src.IncidentType.GetDisplayName()))
                .ForMember(dest => dest.Status, opt => opt.MapFrom(src => src.Status.ToString()));
            
            #endregion

            #endregion 

            #region RetakeRequests

            // Builds the user's view of their own retake requests. Any Type other than Training
            // takes the assessment branch. TrainingName and ItemId fall back to "" when the
            // assigned item or its training or assessment is missing. Score writes the obtained
            // score together with the passing threshold, PassingPercentage / 100.0 * TotalScore.
            // For example, 70 percent of 50 with an obtained 30 gives "30 (Passing Score: 35)".
            // Using 100.0 keeps the division in floating point. For assessments, Category joins
            // the distinct names of links and categories that are both not deleted, as in "Safety,
            // Fire". If none remain, it falls back to the training's category, or to "".
            // RequestedAt is turned into a string with the default ToString format of CreatedAt.
            CreateMap<RetakeTrainingAssessment, UserRetakeRequestsResponse>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.TrainingName, opt => opt.MapFrom(src => 
                    src.Type == RetakeType.Training ? 
                        (src.AssignedTraining != null && src.AssignedTraining.Training != null ? 
                            src.AssignedTraining.Training.Title ?? "" : "") :
                        (src.AssignedAssessment != null && src.AssignedAssessment.Assessment != null ? 
                            src.AssignedAssessment.Assessment.Title ?? "" : "")))
                .ForMember(dest => dest.ItemId, opt => opt.MapFrom(src => 
                    src.Type == RetakeType.Training ? 
                        (src.AssignedTraining != null && src.AssignedTraining.Training != null ? 
                            src.AssignedTraining.Training.Id.ToString() ?? "" : "") :
                        (src.AssignedAssessment != null && src.AssignedAssessment.Assessment != null ? 
                            src.AssignedAssessment.Assessment.Id.ToString() ?? "" : "")))
                .ForMember(dest => dest.RequestReason, opt => opt.MapFrom(src => src.RequestReason))
                .ForMember(dest => dest.Score, opt => opt.MapFrom(src => 
                    src.Type == RetakeType.Training ? 
                        $"{src.AssignedTraining.ObtainedScore} (Passing Score: {(src.AssignedTraining.PassingPercentage / 100.0 * src.AssignedTraining.TotalScore)})" :
                        $"{src.AssignedAssessment.ObtainedScore} (Passing Score: {(src.AssignedAssessment.PassingPercentage / 100.0 * src.AssignedAssessment.TotalScore)})"))
                .ForMember(dest => dest.Category, opt => opt.MapFrom(src => 
                    src.Type == RetakeType.Training ? 
                        src.AssignedTraining.Training.Category.ToString() : 
                        src.AssignedAssessment != null && src.AssignedAssessment.Assessment != null && 
                        src.AssignedAssessment.Assessment.KnowledgeAssessmentCategories != null && 
                        src.AssignedAssessment.Assessment.KnowledgeAssessmentCategories.Any(kac => !kac.IsDeleted && kac.Category != null && !kac.Category.IsDeleted)
                            ? string.Join(", ", src.AssignedAssessment.Assessment.KnowledgeAssessmentCategories
                                .Where(kac => !kac.IsDeleted && kac.Category != null && !kac.Category.IsDeleted)
                                .Select(kac => kac.Category.Name).Distinct())
                            : (src.AssignedTraining != null && src.AssignedTraining.Training != null ? 
                                src.AssignedTraining.Training.Category.ToString() : "")))
                .ForMember(dest => dest.ResponseReason, opt => opt.MapFrom(src => src.ReviewReason))
                .ForMember(dest => dest.RequestedAt, opt => opt.MapFrom(src => src.CreatedAt.ToString()))
                .ForMember(dest => dest.Status, opt => opt.MapFrom(src => src.Status.ToString()));

            // Builds the admin's view of retake requests, choosing training or assessment fields
            // by Type as the user map does. Unlike the user map, it has no null checks around the
            // training, assessment or assigned user. TrainingAssessmentTitle and TrainingName use
            // the same expression. TraineeName and ReviewedByName swap null name parts for "" and
            // then trim. A missing last name therefore gives "Ann" rather than "Ann ", and two
            // missing names give "". LastAttemptAt takes StartedAt from the assigned item.
            // RequestedAt keeps CreatedAt without converting it to text. Every non-training
            // request is labelled "Knowledge Assessment" instead of listing its categories.
            CreateMap<RetakeTrainingAssessment, RetakeRequestsResponse>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.TrainingAssessmentTitle, opt => opt.MapFrom(src => 
                    src.Type == RetakeType.Training ? 
                        src.AssignedTraining.Training.Title : 
                        src.AssignedAssessment.Assessment.Title))
                .ForMember(dest => dest.TraineeName, opt => opt.MapFrom(src => 
                    src.Type == RetakeType.Training ? 
                        $"{src.AssignedTraining.AssignedTo.FirstName ?? ""} {src.AssignedTraining.AssignedTo.LastName ?? ""}".Trim() : 
                        $"{src.AssignedAssessment.User.FirstName ?? ""} {src.AssignedAssessment.User.LastName ?? ""}".Trim()))
                .ForMember(dest => dest.RequestReason, opt => opt.MapFrom(src => src.RequestReason))
                .ForMember(dest => dest.Score, opt => opt.MapFrom(src => 
                    src.Type == RetakeType.Training ? 
                        $"{src.AssignedTraining.ObtainedScore} (Passing Score: {(src.AssignedTraining.PassingPercentage / 100.0 * src.AssignedTraining.TotalScore)})" : 
                        $"{src.AssignedAssessment.ObtainedScore} (Passing Score: {(src.AssignedAssessment.PassingPercentage / 100.0 * src.AssignedAssessment.TotalScore)})"))
                .ForMember(dest => dest.Type, opt => opt.MapFrom(src => src.Type.ToString()))
                .ForMember(dest => dest.ResponseReason, opt => opt.MapFrom(src => src.ReviewReason))
                .ForMember(dest => dest.LastAttemptAt, opt => opt.MapFrom(src => 
                    src.Type == RetakeType.Training ? 
                        src.AssignedTraining.StartedAt : 
                        src.AssignedAssessment.StartedAt))
                .ForMember(dest => dest.ReviewedAt, opt => opt.MapFrom(src => src.ReviewedAt))
                .ForMember(dest => dest.ReviewedByName, opt => opt.MapFrom(src => 
                    $"{src.ReviewedBy.FirstName ?? ""} {src.ReviewedBy.LastName ?? ""}".Trim()))
                .ForMember(dest => dest.TrainingName, opt => opt.MapFrom(src => 
                    src.Type == RetakeType.Training ? 
                        src.AssignedTraining.Training.Title : 
                        src.AssignedAssessment.Assessment.Title))
                .ForMember(dest => dest.RequestedAt, opt => opt.MapFrom(src => src.CreatedAt))
                .ForMember(dest => dest.Category, opt => opt.MapFrom(src => 
                    src.Type == RetakeType.Training ? 
                        src.AssignedTraining.Training.Category.ToString() : 
                        "Knowledge Assessment"))
                .ForMember(dest => dest.Status, opt => opt.MapFrom(src => src.Status.ToString()));

            #endregion
        }
    }
}
