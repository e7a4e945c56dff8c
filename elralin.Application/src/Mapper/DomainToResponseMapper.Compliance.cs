/*
 * Registers AutoMapper maps that turn compliance domain entities (incident categories, inventory,
 * assets, service providers, their documents and agreements, HIPAA documentation, dashboard KPIs)
 * into response objects. ConfigureComplianceMaps holds all of them, so they exist only once this
 * private part of the partial profile is run. Most maps copy same-named members by convention and
 * add computed display strings: a creator's full name, enum names cast from integer ids, and enum
 * display names from GetDisplayName.
 */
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
    /// <summary>
    /// Registration only. Nothing is mapped until the profile's configuration is used.
    /// </summary>
    private void ConfigureComplianceMaps()
    {
        // CreatedByName is first and last name joined by one space, e.g. "Jo" and "Lee" give "Jo
        // Lee". A missing CreatedBy yields an empty string, not null.
        CreateMap<IncidentCategory, IncidentCategoryResponse>()
            .ForMember(dest => dest.CreatedByName, opt => opt.MapFrom(src => src.CreatedBy != null ? $"{src.CreatedBy.FirstName} {src.CreatedBy.LastName}" : string.Empty));


        // InventoryTypeName casts the integer id to InventoryTypes, so an id with no matching
        // member prints as its number. Each location is flattened to its id and its Location's
        // name. A null collection becomes an empty list.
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

        // Convention-only map: every member is matched by name.
        CreateMap<elralin.Domain.Dtos.ComplianceDashboardKPI_Dto, elralin.Application.Responses.ComplianceDashboardKPIsResponse>();
        // List view uses only same-named members. The detail map below adds display names.
        CreateMap<elralin.Domain.Entities.ServiceProviderAggregate.ServiceProvider, elralin.Application.Responses.ServiceProviderListResponse>();
        // AgreementType is nullable here, so its name stays null when absent. The other two enums
        // always produce a display name.
        CreateMap<elralin.Domain.Entities.ServiceProviderAggregate.ServiceProvider, elralin.Application.Responses.ServiceProviderDetailResponse>()
            .ForMember(dest => dest.DataSensitivityName, opt => opt.MapFrom(src => src.DataSensitivity.GetDisplayName()))
            .ForMember(dest => dest.PotentialRecordsExposureName, opt => opt.MapFrom(src => src.PotentialRecordsExposure.GetDisplayName()))
            .ForMember(dest => dest.AgreementTypeName, opt => opt.MapFrom(src => src.AgreementType.HasValue ? src.AgreementType.Value.GetDisplayName() : null));
        // Documents map purely by matching member names.
        CreateMap<elralin.Domain.Entities.ServiceProviderAggregate.ServiceProviderDocument, elralin.Application.Responses.ServiceProviderDetailDocumentsResponse>();
        // Creator name follows the same "First Last" or empty-string rule as the other maps.
        CreateMap<elralin.Domain.Entities.ServiceProviderAggregate.ServiceProviderHipaaDocumentation, elralin.Application.Responses.HipaaDocumentationResponse>()
            .ForMember(dest => dest.CreatedByName, opt => opt.MapFrom(src => src.CreatedBy != null ? $"{src.CreatedBy.FirstName} {src.CreatedBy.LastName}" : string.Empty));
        // ProviderName comes from ProviderCompanyName, while ProviderContactName comes from the
        // entity's ProviderName. The two names are crossed on purpose.
        CreateMap<elralin.Domain.Entities.ServiceProviderAggregate.Agreement, elralin.Application.Responses.GetAgreementListResponse>()
            .ForMember(dest => dest.ProviderId, opt => opt.MapFrom(src => src.ServiceProviderId))
            .ForMember(dest => dest.ProviderName, opt => opt.MapFrom(src => src.ProviderCompanyName))
            .ForMember(dest => dest.ProviderContactName, opt => opt.MapFrom(src => src.ProviderName))
            .ForMember(dest => dest.CategoryName, opt => opt.MapFrom(src => src.AgreementType.GetDisplayName()));

        // AssetTypeId reuses the InventoryTypes enum. Hardware and software type ids are nullable:
        // each is cast to its enum and given a display name, or left null when absent.
        CreateMap<Asset, AssetResponse>()
            .ForMember(dest => dest.CreatedByName, opt => opt.MapFrom(src => src.CreatedBy != null ? $"{src.CreatedBy.FirstName} {src.CreatedBy.LastName}" : string.Empty))
            .ForMember(dest => dest.AssetType, opt => opt.MapFrom(src => ((InventoryTypes)src.AssetTypeId).ToString()))
            .ForMember(dest => dest.RiskLevel, opt => opt.MapFrom(src => src.RiskLevel.ToString()))
            .ForMember(dest => dest.HardwareType,
               opt => opt.MapFrom(src => src.HardwareTypeId.HasValue
                   ? EnumExtensions.GetDisplayName((Enum)(HardwareTypeEnum)src.HardwareTypeId)
                   : null))

            .ForMember(dest => dest.HardwareTypeOtherText, opt => opt.MapFrom(src => src.HardwareTypeOtherText))
            .ForMember(dest => dest.ResponsibleUserName, opt => opt.MapFrom(src => src.ResponsibleUserName))
            .ForMember(dest => dest.SoftwareSystemType,
                opt => opt.MapFrom(src => src.SoftwareSystemTypeId.HasValue
                    ? EnumExtensions.GetDisplayName((Enum)(SoftwareSystemTypeEnum)src.SoftwareSystemTypeId)
                     : null))
           .ForMember(dest => dest.SoftwareSystemTypeOtherText, opt => opt.MapFrom(src => src.SoftwareSystemTypeOtherText));
    }
}
