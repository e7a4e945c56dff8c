using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Shared.Extensions;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Shared.Enums.ComplianceManagement;
using System.Linq.Expressions;

namespace elralin.Application.Mapper;
public partial class DomainToResponseMapper : Profile
{
    private void ConfigureMaps9()
    {
        // Person names are built as "First Last" and then trimmed, so a null part leaves no stray
        // space. A missing user gives an empty string, not null. The incident timestamp is split
        // in two: the date with its time zeroed, and the time of day as 24-hour text, e.g. 14:05.
        // The ignored members are not filled here and stay at their defaults unless set after
        // mapping.
        CreateMap<Domain.Entities.ComplianceManagement.Incident.Incident, IncidentResponse>()
            .ForMember(dest => dest.ReportedBy, opt => opt.MapFrom(src => src.ReportedBy != null
                ? $"{src.ReportedBy.FirstName ?? ""} {src.ReportedBy.LastName ?? ""}".Trim()
                : string.Empty))
            .ForMember(dest => dest.Attachment, opt => opt.MapFrom(src =>
                src.ComplianceDocument != null && !string.IsNullOrEmpty(src.ComplianceDocument.UniqueFileName)
                    ? src.ComplianceDocument.UniqueFileName
                    : string.Empty))
            .ForMember(dest => dest.InvestigatorUser, opt => opt.MapFrom(src =>
                src.InvestigatorUser != null
                    ? $"{src.InvestigatorUser.FirstName ?? ""} {src.InvestigatorUser.LastName ?? ""}".Trim()
                    : string.Empty))
            .ForMember(dest => dest.DateAndTimeOfIncident, opt => opt.MapFrom(src => src.DateAndTimeOfIncident.Date))
            .ForMember(dest => dest.TimeOfIncident, opt => opt.MapFrom(src => src.DateAndTimeOfIncident.TimeOfDay.ToString("hh\\:mm")))
            .ForMember(dest => dest.NotificationPersonsName, opt => opt.Ignore())
            .ForMember(dest => dest.ReportedOnBehalfOf, opt => opt.Ignore())
            .ForMember(dest => dest.Investigation_Conducted_By, opt => opt.Ignore())
            .ForMember(dest => dest.Investigation_Conducted_ByName, opt => opt.Ignore())
            .ForMember(dest => dest.Conclusion, opt => opt.Ignore());

        // This name is not trimmed, so a null last name leaves a trailing space.
        CreateMap<IncidentCategory, IncidentCategoryResponse>()
            .ForMember(dest => dest.CreatedByName, opt => opt.MapFrom(src => src.CreatedBy != null ? $"{src.CreatedBy.FirstName} {src.CreatedBy.LastName}" : string.Empty));


        // InventoryTypeId is cast to InventoryTypes and printed with ToString, so an id with no
        // matching member comes out as its number, e.g. "7". A null location collection maps to an
        // empty list, never null. Each location's Name reads loc.Location, so that navigation must
        // be loaded along with InventoryLocations.
        CreateMap<Inventory, InventoryResponse>()
                    .ForMember(dest => dest.CreatedByName, opt => opt.MapFrom(src => src.CreatedBy != null ? $"{src.CreatedBy.FirstName} {src.CreatedBy.LastName}" : string.Empty))
                    .ForMember(dest => dest.InventoryTypeName, opt => opt.MapFrom(src => ((InventoryTypes)src.InventoryTypeId).ToString()))
                    .ForMember(dest => dest.RiskLevelName, opt => opt.MapFrom(src => src.RiskLevel.ToString()))
                    .ForMember(dest => dest.InventoryLocations, opt => opt.MapFrom(src =>src.InventoryLocations != null
                    ? src.InventoryLocations.Select(loc => new InventoryLocationResponse
                        {
                            Id = loc.LocationId, 
                            Name = loc.Location.Name 
                        }).ToList()
                    : new List<InventoryLocationResponse>()));

        // The asset type is also read through InventoryTypes, with the same numeric fallback.
        // Hardware and software type names use their display names only when the id has a value;
        // otherwise they map to null.
        CreateMap<Asset, AssetResponse>()
            .ForMember(dest => dest.CreatedByName, opt => opt.MapFrom(src => src.CreatedBy != null ? $"{src.CreatedBy.FirstName} {src.CreatedBy.LastName}" : string.Empty))
            .ForMember(dest => dest.AssetTypeName, opt => opt.MapFrom(src => ((InventoryTypes)src.AssetTypeId).ToString()))
            .ForMember(dest => dest.RiskLevelName, opt => opt.MapFrom(src => src.RiskLevel.ToString()))
            .ForMember(dest => dest.HardwareTypeName,
               opt => opt.MapFrom(src => src.HardwareTypeId.HasValue
                   ? EnumExtenssion.GetDisplayName((Enum)(HardwareTypeEnum)src.HardwareTypeId)
                   : null))

            .ForMember(dest => dest.HardwareTypeOtherText, opt => opt.MapFrom(src => src.HardwareTypeOtherText))
            .ForMember(dest => dest.ResponsibleUserName, opt => opt.MapFrom(src => src.ResponsibleUserName))
            .ForMember(dest => dest.SoftwareSystemTypeName,
                opt => opt.MapFrom(src => src.SoftwareSystemTypeId.HasValue
                    ? EnumExtenssion.GetDisplayName((Enum)(SoftwareSystemTypeEnum)src.SoftwareSystemTypeId)
                     : null))
           .ForMember(dest => dest.SoftwareSystemTypeOtherText, opt => opt.MapFrom(src => src.SoftwareSystemTypeOtherText));
    }
}
