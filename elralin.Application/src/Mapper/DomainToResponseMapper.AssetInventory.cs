/*
 * Registers AutoMapper maps that turn an Asset entity into two response shapes: a summary
 * AssetResponse and a fuller AssetDetailResponse. Both maps read only the Asset and whatever
 * navigation properties were loaded with it. They turn stored enum values and numeric ids into
 * readable text and flatten related records into strings or small lists. Members not named here
 * are filled by AutoMapper's name-matching convention, so each ForMember marks a place where names
 * differ or a value has to be derived.
 */
using elralin.Shared.Extensions;
using Newtonsoft.Json;
using AutoMapper;
using elralin.Application.Responses.Account;
using elralin.Application.Responses.Common;
using elralin.Application.Responses.OrganizationManagement.TrainingPublishing;
using elralin.Application.Responses.TrainingManagement;
using elralin.Application.Responses.TrainingManagement.Playlist;
using elralin.Application.Responses.TrainingManagement.Answer;
using elralin.Domain.Entities.DynamicFormAggregate;
using elralin.Domain.Entities;
using elralin.Domain.Entities.AccountAggregate;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.PrivacyManagement.OrgSecurity;
using elralin.Domain.Entities.RBACAggregate;
using elralin.Domain.Entities.TrainingManagement;
using elralin.Domain.Enums;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Organizational_Unit;
using elralin.Shared.Helpers;

using elralin.Application.Responses.ComplianceManagement.BusinessAssociate;
using elralin.Application.Responses.TrainingManagement.Resource;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Enums.OrganizationManagement;
using elralin.Shared.Enums.TrainingManagement;
using elralin.Domain.Entities.PolicyAggregate;
using elralin.Domain.Entities.PolicyProcedure;
using elralin.Application.Responses.PolicyManagement.PolicyMapping;
using elralin.Shared.Models;
using static elralin.Shared.Constants.ApplicationConstants;
using System.Linq.Expressions;
using elralin.Application.Responses.Organizational_Unit;
using elralin.Application.Responses.PolicyManagement.PolicyHistory;
using elralin.Application.Responses.PolicyManagement.Policy;
using elralin.Application.Responses.PolicyManagement.PolicyComplianceManagement;
using elralin.Application.Responses.PolicyManagement.PolicyTask;
using elralin.Domain.Entities.GlobalVendors;
using Newtonsoft.Json.Linq;
using elralin.Application.Responses.PolicyManagement.PolicyProcedure;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Responses.ComplianceManagement.PolicyCompliance;
using elralin.Domain.Entities.OrganizationAggregate.Report;
using elralin.Application.Responses.OrganizationManagement;
using elralin.Application.Responses.PolicyManagement.Reports;
using elralin.Domain.Entities.OrganizationAggregate.LoginRequest;
using elralin.Domain.Entities.TrainingManagement.Resources;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance;
using elralin.Application.Responses.ComplianceManagement.IncidentResponse;
using elralin.Domain.Entities.ComplianceManagement.IncidentResponse;
using elralin.Domain.Entities.ComplianceManagement.PolicyCompliance;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.PrivacyManagement.PrivacySecurity;
using elralin.Application.Responses.AdminstratorManagement;

namespace elralin.Application.Mapper
{
    public partial class DomainToResponseMapper : Profile
    {
       
        /// <summary>
        /// The CreateMap calls only take effect if this runs while the profile is being set up,
        /// before the mapper configuration is built.
        /// </summary>
        private void ConfigureAssetInventoryMaps()
        {
            #region Asset Inventory
            
            // Each nullable enum becomes its display name, or null when no value is stored, so the
            // response never shows a default enum member for a missing value. The
            // Location-prefixed members take values from differently named source properties, so
            // they need explicit mapping. A null AssetLocations collection yields an empty list
            // rather than null. A location whose Location navigation was not loaded still keeps
            // its id but gets an empty name; for example, LocationId 5 with Location null becomes
            // Id 5, Name "".
            CreateMap<Asset, AssetResponse>()
                .ForMember(dest => dest.LocationHostingEnvironment, opt => opt.MapFrom(src => src.HostingEnvironment.HasValue ? src.HostingEnvironment.Value.GetDisplayName() : null))
                .ForMember(dest => dest.LocationVendorSystemOwnerName,opt => opt.MapFrom(src => src.VendorSystemOwnerName))
                .ForMember(dest => dest.LocationSystemOwnershipType,opt => opt.MapFrom(src => src.SystemOwnershipType.HasValue ? src.SystemOwnershipType.Value.GetDisplayName() : null))
                .ForMember(dest => dest.LocationAgreementStatus, opt => opt.MapFrom(src => src.HipaaAgreementStatus.HasValue ? src.HipaaAgreementStatus.Value.GetDisplayName() : null))

                .ForMember(dest => dest.AssetLocations,opt => opt.MapFrom(src => src.AssetLocations != null ? src.AssetLocations.Select(loc => new AssetLocationResponse{Id = loc.LocationId,Name = loc.Location != null ? loc.Location.Name : string.Empty}).ToList()  : new List<AssetLocationResponse>()
            ));

            
            // AssetTypeName uses the enum's ToString, which gives the member name rather than a
            // display name. An id that matches no InventoryTypes member prints as its number, so
            // 99 becomes "99". CreatedBy is joined as "First Last", and becomes an empty string
            // when the creator navigation is null. The hardware and software type ids are cast to
            // their enums and shown by display name, or null when no id is stored.
            CreateMap<Asset, AssetDetailResponse>().ForMember(dest => dest.AssetTypeName, m => m.MapFrom(src => ((InventoryTypes)src.AssetTypeId).ToString()))

                .ForMember(dest => dest.CreatedBy,
                    m => m.MapFrom(src => src.CreatedBy != null ? $"{src.CreatedBy.FirstName} {src.CreatedBy.LastName}" : string.Empty))
                .ForMember(dest => dest.HardwareTypeName, m => m.MapFrom(src => src.HardwareTypeId.HasValue ? ((HardwareTypeEnum)src.HardwareTypeId.Value).GetDisplayName() : null))
                .ForMember(dest => dest.HardwareTypeOtherText,opt => opt.MapFrom(src => src.HardwareTypeOtherText))
                .ForMember(dest => dest.SoftwareSystemTypeName,m => m.MapFrom(src => src.SoftwareSystemTypeId.HasValue? ((SoftwareSystemTypeEnum)src.SoftwareSystemTypeId.Value).GetDisplayName(): null))
                .ForMember(dest => dest.SoftwareSystemTypeOtherText,opt => opt.MapFrom(src => src.SoftwareSystemTypeOtherText));

            #endregion
        }
    }
}
