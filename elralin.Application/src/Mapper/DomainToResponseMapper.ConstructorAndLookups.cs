/*
 * Builds the AutoMapper profile that turns domain entities and DTOs into response objects. The
 * constructor first runs the Configure methods, each of which declares its own group of maps, and
 * then declares the certificate, dashboard, org chart and lookup maps itself. Many entity types
 * map onto the shared LookupResponse. Several of them fill Name through an explicit MapFrom from
 * Title, Category, Type or the joined user name, while the rest rely on AutoMapper matching
 * members by name. AutoMapper reads all of these maps when the profile is added to its
 * configuration.
 */
using AutoMapper;
using elralin.Application.Responses;
using elralin.Application.Responses.CertificateResponses;
using elralin.Application.Responses.OrganizationChartResponses;
using elralin.Domain.Dtos;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.CategoryAggregate;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.PermissionAggregate;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.ValueObjects;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using elralin.Shared.Extensions;
using EntityServiceProviderAgreement = elralin.Domain.Entities.ServiceProviderAggregate.Agreement;
using EntityServiceProviderHipaaDocumentation =
    elralin.Domain.Entities.ServiceProviderAggregate.ServiceProviderHipaaDocumentation;

namespace elralin.Application.Mapper;

public partial class DomainToResponseMapper : Profile
{
    /// <summary>
    /// The maps are declared in the pieces of this class, one method a piece; each piece in the
    /// build is called here.
    /// </summary>
    public DomainToResponseMapper()
    {
        ConfigureOrganizationMaps();
        ConfigureTrainingMaps();
        ConfigureKnowledgeAssessmentMaps();
        ConfigureUserLearningMaps();
        ConfigureIncidentAndRetakeMaps();
        ConfigureComplianceMaps();
        ConfigureAssessmentResultMaps();

        // Certificates: a training's certificate settings, read back for editing.
        CreateMap<TrainingCertificate, TrainingCertificateResponse>()
            .ForMember(des => des.CertificateTitle, opt => opt.MapFrom(src => src.Title));

        // Organisation: dashboard figures, org chart users and the drop-down lookups.
        CreateMap<DashboardKPI_Dto, DashboardKPIsResponse>();

        // Name is the first and last name joined and trimmed, so a missing part leaves no stray
        // space; Email is read from the Email value object's Address.
        CreateMap<User, HierarchyUserResponse>()
            .ForMember(des => des.Name, opt => opt.MapFrom(src => $"{src.FirstName} {src.LastName}".Trim()))
            .ForMember(des => des.Email, opt => opt.MapFrom(src => src.Email.Address));

        CreateMap<User, LookupResponse>().ForMember(des => des.Name, opt => opt.MapFrom(src => $"{src.FirstName} {src.LastName}".Trim()));
        // These maps have no member rules, so LookupResponse members are filled only from source
        // members with the same names.
        CreateMap<Team, LookupResponse>();
        CreateMap<Role, LookupResponse>();
        CreateMap<Location, LookupResponse>();
        CreateMap<Department, LookupResponse>();
        CreateMap<Category, LookupResponse>();
        // CreatedBy is null when there is no creator; unlike the user lookups it is not trimmed,
        // so a null LastName gives, for example, "Ana " with a trailing space.
        CreateMap<Category, GetCategoryResponse>()
            .ForMember(des => des.Title, opt => opt.MapFrom(src => src.Name))
            .ForMember(des => des.CreatedBy, opt => opt.MapFrom(src => src.CreatedBy != null ? $"{src.CreatedBy.FirstName} {src.CreatedBy.LastName}" : null));
        CreateMap<ServiceProvider, LookupResponse>();
        // These entities map their Title onto LookupResponse.Name explicitly.
        CreateMap<Assessment, LookupResponse>().ForMember(des => des.Name, opt => opt.MapFrom(src => src.Title));
        CreateMap<LearningPath, LookupResponse>().ForMember(des => des.Name, opt => opt.MapFrom(src => src.Title));
        CreateMap<Training, LookupResponse>().ForMember(des => des.Name, opt => opt.MapFrom(src => src.Title));
        CreateMap<ServiceProviderTemplate, LookupResponse>().ForMember(des => des.Name, opt => opt.MapFrom(src => src.Title));
        CreateMap<ServiceProviderCategory, LookupResponse>().ForMember(des => des.Name, opt => opt.MapFrom(src => src.Title));
        // The incident and policy lookups take Name from Category or Type instead.
        CreateMap<IncidentCategory, LookupResponse>().ForMember(des => des.Name, opt => opt.MapFrom(src => src.Category));
        CreateMap<PolicyType, LookupResponse>().ForMember(des => des.Name, opt => opt.MapFrom(src => src.Type));
        CreateMap<PolicyCategory, LookupResponse>().ForMember(des => des.Name, opt => opt.MapFrom(src => src.Category));
    }
}
