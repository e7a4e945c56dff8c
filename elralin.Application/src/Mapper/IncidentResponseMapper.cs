/*
 * AutoMapper profile that turns an Incident into an IncidentResponse and an IncidentCategory into
 * an IncidentCategoryResponse. Members it does not configure are left to AutoMapper's matching of
 * same-named properties. The configured members turn people into display names, enums into text,
 * the attached document into its stored file name and the incident moment into a separate time
 * string.
 */
using AutoMapper;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Shared.Extensions;

namespace elralin.Application.Mapper;

/// <summary>
/// The incident maps of DomainToResponseMapper.IncidentsAndRetakes.cs (#region Incident) and
/// DomainToResponseMapper.Compliance.cs, pointed at the current IncidentResponse.
/// </summary>
public class IncidentResponseMapper : Profile
{
    public IncidentResponseMapper()
    {
        // A null user gives an empty string, not null, and null name parts become "", so FirstName
        // "Ana" with no LastName gives "Ana " and Trim leaves "Ana". TimeOfIncident formats the
        // TimeSpan of the day with hh\:mm, which counts hours 0 to 23, so 14:05 gives "14:05" with
        // no AM/PM.
        CreateMap<Incident, IncidentResponse>()
            .ForMember(dest => dest.IncidentTypeDisplay, opt => opt.MapFrom(src => src.IncidentType.GetDisplayName()))
            .ForMember(dest => dest.Status, opt => opt.MapFrom(src => src.Status.ToString()))
            .ForMember(dest => dest.ReportedBy, opt => opt.MapFrom(src => src.ReportedBy != null
                ? $"{src.ReportedBy.FirstName ?? ""} {src.ReportedBy.LastName ?? ""}".Trim()
                : string.Empty))
            .ForMember(dest => dest.UploadedFilePath, opt => opt.MapFrom(src =>
                src.ComplianceDocument != null && !string.IsNullOrEmpty(src.ComplianceDocument.UniqueFileName)
                    ? src.ComplianceDocument.UniqueFileName
                    : string.Empty))
            .ForMember(dest => dest.InvestigatorUser, opt => opt.MapFrom(src =>
                src.InvestigatorUser != null
                    ? $"{src.InvestigatorUser.FirstName ?? ""} {src.InvestigatorUser.LastName ?? ""}".Trim()
                    : string.Empty))
            .ForMember(dest => dest.DateAndTimeOfIncident, opt => opt.MapFrom(src => src.DateAndTimeOfIncident))
            .ForMember(dest => dest.TimeOfIncident, opt => opt.MapFrom(src => src.DateAndTimeOfIncident.TimeOfDay.ToString("hh\\:mm")));

        // The creator's names are joined as they are, without the null coalescing or Trim used
        // above.
        CreateMap<IncidentCategory, IncidentCategoryResponse>()
            .ForMember(dest => dest.CreatedByName, opt => opt.MapFrom(src => src.CreatedBy != null ? $"{src.CreatedBy.FirstName} {src.CreatedBy.LastName}" : string.Empty));
    }
}
