/*
 * Registers the AutoMapper maps that turn asset, third-party vendor, document, attachment,
 * financial and order entities or DTOs into response and DTO types, as one part of the
 * DomainToResponseMapper profile. ConfigureVendorAndAssetMaps holds every CreateMap call. Most
 * maps rely on AutoMapper's same-name convention and spell out only the members that are renamed,
 * flattened, joined, cast to enums or given defaults. The asset detail map builds a text
 * CriticalityRating by calling the five private scoring helpers at the bottom, which only turn
 * enum values into numbers or phrases. The document media response map needs an IMediator passed
 * in the mapping context items, and fetches document bytes through it while mapping.
 */
using AutoMapper;
using MediatR;
using elralin.Application.CQRS.ComplianceManagement.HIPPA_Compliance.Asset.GetAssetDetail;
using elralin.Application.CQRS.ComplianceManagement.HIPPA_Compliance.Asset.GetAssetForEdit;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance.ThirdParty;
using elralin.Application.Responses.ComplianceManagement.PolicyEditor;
using elralin.Application.Responses.Documents;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement.PolicyEditor;
using elralin.Domain.Entities.DocumentAggregate;
using elralin.Domain.Entities.Extentions;
using elralin.Domain.Entities.ThirdPartyIntegration;
using elralin.Shared.DTOs;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Enums.Documents;
using elralin.Shared.Enums.HIPPACompliance;
using elralin.Shared.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace elralin.Application.Mapper
{
    public partial class DomainToResponseMapper : Profile
    {
        /// <summary>
        /// Registers every map in this part of the profile. AutoMapper reads a Profile's
        /// registrations when the mapper configuration is built, so these maps exist only if this
        /// method has run by then. Members not named in a ForMember call are filled by matching
        /// names, and Ignore leaves a member at its default.
        /// </summary>
        private void ConfigureVendorAndAssetMaps()
        {

            // Detail Response mapping
            
            CreateMap<Asset, AssetDetailResponse>()
                 .ForMember(dest => dest.CriticalityRating, opt => opt.MapFrom(src =>
                      $"Data Sensitivity ({GetDataSensitivityScore(src.DataSensitivity)}), " +
                      $"Local Storage ({GetLocalStorageScore(src.LocalDataStorage)}), " +
                      $"Record Exposure ({GetRecordExposureScore(src.EstimatedRecords)}), " +
                      $"Safeguards Adjustment ({GetSafeguardsAdjustment(src)}), " +
                      $"Operational Impact ({GetOperationalImpactScore(src.OperationalImpact)})"
                 ))
                 .ForMember(d => d.Locations,
                     opt => opt.MapFrom(src =>
                         src.AssetLocations != null
                         ? src.AssetLocations.Select(loc => new AssetLocationResponse
                         {
                             Id = loc.LocationId,
                             Name = loc.Location != null ? loc.Location.Name : string.Empty
                         }).ToList()
                         : new List<AssetLocationResponse>()))
                         .ForMember(dest => dest.Attachments, opt => opt.Ignore());

     
          


            // Each document name is taken from its linked document when one is present; with no
            // linked document the name stays null rather than empty. All other members map by
            // name.
            CreateMap<ThirdPartyVendorDocument, ThirdPartyVendorDocumentResponse>()
               .ForMember(d => d.BusinessAssociateAgreementName,
                          opt => opt.MapFrom(s => s.BusinessAssociateAgreement != null
                                                  ? s.BusinessAssociateAgreement.DocumentName
                                                  : null))
               .ForMember(d => d.DesktopBackupVerificationLogName,
                          opt => opt.MapFrom(s => s.DesktopBackupVerificationLog != null
                                                  ? s.DesktopBackupVerificationLog.DocumentName
                                                  : null));


            // Status is sent as the enum member's name, not its number. The two text members join
            // names with ", ", so vendor services named Billing and Email give "Billing, Email",
            // and an empty collection gives an empty string. LocationsText is built from the names
            // of each vendor service's AssetService.
            CreateMap<ThirdPartyVendor, ThirdPartyVendorResponse>()
            .ForMember(dest => dest.Status,
                       opt => opt.MapFrom(src => src.Status.ToString()))
            .ForMember(dest => dest.LatestScanDate,
                       opt => opt.MapFrom(src => src.LatestScanDate))
            .ForMember(dest => dest.ThirdPartyVendorOrganizationsText,
                       opt => opt.MapFrom(src =>
                           string.Join(", ",
                               src.ThirdPartyVendorOrganizations.Select(o => o.OrganizationName))))
            .ForMember(dest => dest.LocationsText,
                       opt => opt.MapFrom(src =>
                           string.Join(", ",
                               src.ThirdPartyVendorServices.Select(ls => ls.AssetService.Name))));

            // Whether the attachment is a vendor logo picks both members. For a logo,
            // ExternalMediaId is the linked document's ExternalMediaId as a string and Name is the
            // document's name. For any other type, ExternalMediaId is null and Name is the
            // vendor's VendorName.
            CreateMap<ThirdPartyVendorAttachment, ThirdPartyVendorAttachmentResponse>()
            // Conditional mapping for ExternalMediaId
            .ForMember(dest => dest.ExternalMediaId,
                       opt => opt.MapFrom(src =>
                           src.DocumentType == DocumentTypeEnum.VendorLogo ?
                           src.Document.ExternalMediaId.ToString() : null))
                       .ForMember(dest => dest.Name,
                       opt => opt.MapFrom(src =>
                           src.DocumentType == DocumentTypeEnum.VendorLogo ?
                           src.Document.Name : src.Vendor.VendorName));

            // mapping of OtherDocuments
            CreateMap<ThirdPartyVendorOtherDocument, ThirdPartyVendorOtherDocumentResponse>()
                .ForMember(dest => dest.Docuemnt,
                           opt => opt.MapFrom(src => src.Docuement));

            // New mappings for child collections
            CreateMap<ThirdPartyVendorOrganization, ThirdPartyVendorOrganizationResponse>()
                .ForMember(dest => dest.Organization,
                           opt => opt.MapFrom(src => src.Organization))
                .ForMember(dest => dest.OrganizationName,
                   opt => opt.MapFrom(src => src.Organization.Name));

            // Each link row gives both the nested location object and a flat LocationName, so
            // callers can show the name without walking the nested object.
            CreateMap<ThirdPartyVendorLocation, ThirdPartyVendorLocationResponse>()
                .ForMember(dest => dest.Location,
                           opt => opt.MapFrom(src => src.Location))
                .ForMember(dest => dest.LocationName,
                   opt => opt.MapFrom(src => src.Location.Name));

            // Same shape as the location link: the nested AssetService plus its Name copied out as
            // ServiceName.
            CreateMap<ThirdPartyVendorService, ThirdPartyVendorServiceResponse>()
                .ForMember(dest => dest.AssetService,
                           opt => opt.MapFrom(src => src.AssetService))
                .ForMember(dest => dest.ServiceName,
                   opt => opt.MapFrom(src => src.AssetService.Name));

            // Same shape again: the nested Asset plus its Name copied out as AssetName.
            CreateMap<ThirdPartyVendorAsset, ThirdPartyVendorAssetResponse>()
                .ForMember(dest => dest.Asset,
                           opt => opt.MapFrom(src => src.Asset))
                .ForMember(dest => dest.AssetName,
                   opt => opt.MapFrom(src => src.Asset.Name));

            // Both person names fall back to null when the related person is absent.
            // ProductWorkForceName and the nested WorkForce both come from the same WorkForce
            // member.
            CreateMap<ThirdPartyVendorWorkForce, ThirdPartyVendorWorkForceResponse>()
                .ForMember(dest => dest.VendorUserViewAccessApprovedByName,
                   opt => opt.MapFrom(src => src.VendorUserViewAccessApprovedBy != null ? src.VendorUserViewAccessApprovedBy.FullName : null))
                .ForMember(dest => dest.WorkForce,
                           opt => opt.MapFrom(src => src.WorkForce))
                .ForMember(dest => dest.ProductWorkForceName,
                   opt => opt.MapFrom(src => src.WorkForce != null ? src.WorkForce.FullName : null));


                 
            // The Name to AssetName rename is the only change. AssetLocations is ignored, so the
            // version response leaves it at its default and does not fill it from the entity.
            CreateMap<Asset, AssetVersionResponse>()
                 .ForMember(d => d.AssetName, opt => opt.MapFrom(src => src.Name))
                 .ForMember(d => d.AssetLocations, opt => opt.Ignore());

            // ApprovedByName is null when no approver is set. AssetOwnerName reads
            // AssetOwner.FullName with no such check.
            CreateMap<AssetEvaluationDetails, AssetEvaluationDetailResponse>()
                .ForMember(d => d.AssetOwnerName,
                   opt => opt.MapFrom(src => src.AssetOwner.FullName))
                 .ForMember(d => d.ApprovedByName,
                   opt => opt.MapFrom(src => src.ApprovedBy != null
                                                ? src.ApprovedBy.FullName
                                                : null));

                // Convention-only map: each destination member takes the source member with the
                // same name.
                CreateMap<AssetService, AssetServiceResponse>();
                // Convention-only map between the service mapping entity and its response.
                CreateMap<AssetServiceMapping,AssetServiceMappingResponse > ();
                // Convention-only map for data asset types.
                CreateMap<DataAssetType, DataAssetTypeResponse>();
                // Flattens the linked type into DataAssetTypeName. Every other member maps by
                // name.
                CreateMap<DataAssets_DataAssetType_Mapping, DataAssets_DataAssetType_MappingResponse>()
                .ForMember(dest => dest.DataAssetTypeName, opt => opt.MapFrom(src => src.DataAssetType.Name));
                // Convention-only map for the data asset to service link.
                CreateMap<DataAssets_AssetServiceMapping , DataAssets_AssetServiceMappingResponse>();
                // Convention-only map for collected data entries.
                CreateMap<DataCollected, DataCollectedResponse>();
                // Convention-only map for the collected data to data asset link.
                CreateMap<DataCollected_DataAssetMapping, DataCollected_DataAssetMappingResponse>();
                // Convention-only maps for ePHI status and data status.
                CreateMap<EPHIStatus, EPHIStatusResponse>();
                // Convention-only map for DataStatus.
                CreateMap<DataStatus, DataStatusResponse>();
                // Convention-only maps for storage types and their link to data assets.
                CreateMap<StorageType, StorageTypeResponse>();
                // Convention-only map for the storage type to data asset link.
                CreateMap<StorageType_DataAssetMapping, StorageType_DataAssetMappingResponse>();


 

                // Builds the edit form model. Integer ids are cast to their enum types, and
                // nullable ids stay null. Location and service links become plain id lists, or an
                // empty list when the collection is null. SysOwnerName is null when unset, and for
                // Other it uses InternalOwnerOtherText or the literal "Other". OwnerName and
                // DataOriginatesFromName use CurrentClient.ClientName for Self and the enum
                // description otherwise. EphiStatus reads EpuHadler. HasRecentEvaluation is true
                // when Evaluations has at least one entry. The evaluation and score members are
                // ignored and stay at their defaults.
                CreateMap<Asset, AssetForEditResponse>()
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.Name))
                .ForMember(dest => dest.InventoryTypeId, opt => opt.MapFrom(src => (InventoryTypes)src.AssetTypeId))
                .ForMember(dest => dest.HardwareTypeId, opt => opt.MapFrom(src =>
                     src.HardwareTypeId.HasValue ? (HardwareTypeEnum?)src.HardwareTypeId.Value : null))
                 .ForMember(dest => dest.HardwareTypeOtherText, opt => opt.MapFrom(src => src.HardwareTypeOtherText))
                 .ForMember(dest => dest.SoftwareSystemTypesId, opt => opt.MapFrom(src =>
                     src.SoftwareSystemTypeId.HasValue ?
                     (SoftwareSystemTypeEnum?)src.SoftwareSystemTypeId.Value : null))
                 .ForMember(dest => dest.SoftwareSystemTypeOtherText, opt => opt.MapFrom(src => src.SoftwareSystemTypeOtherText))
                 .ForMember(dest => dest.HostingEnvironmentId, opt => opt.MapFrom(src => src.HostingEnvironment))
                 .ForMember(dest => dest.SysOwner, opt => opt.MapFrom(src => (InternalOwnerLabel?)src.SysOwner))
                 .ForMember(dest => dest.SysOwnerName, opt => opt.MapFrom(src => src.SysOwner == null ? null :
                       src.SysOwner == InternalOwnerLabel.Other
                           ? (src.InternalOwnerOtherText != null ? src.InternalOwnerOtherText:"Other")
                           : src.SysOwner == null ? string.Empty : src.SysOwner.ToDescriptionFromValue()))
                 .ForMember(dest => dest.VendorSystemOwnerName, opt => opt.MapFrom(src => src.VendorSystemOwnerName))
                 .ForMember(dest => dest.Description, opt => opt.MapFrom(src => src.Description))
                 .ForMember(dest => dest.OrganizationId, opt => opt.MapFrom(src => src.OrganizationId))
                 .ForMember(dest => dest.AssetLocations, opt => opt.MapFrom(src => src.AssetLocations != null ?
                     src.AssetLocations.Select(loc => loc.LocationId).ToList() : new List<Guid>()))
                 .ForMember(dest => dest.AssetServices, opt => opt.MapFrom(src => src.AssetServices != null ?
                     src.AssetServices.Select(srv => srv.AssetServiceId).ToList() : new List<Guid>()))
                  .ForMember(dest => dest.EstimatedRecords, opt => opt.MapFrom(src => src.EstimatedRecords))
                  .ForMember(dest => dest.DataSensitivity, opt => opt.MapFrom(src => src.DataSensitivity))
                  .ForMember(dest => dest.DataAssetTypeOtherText, opt => opt.MapFrom(src => src.DataAssetTypeOtherText))
                  .ForMember(dest => dest.StorageTypeOtherText, opt => opt.MapFrom(src => src.StorageTypeOtherText))
                  .ForMember(dest => dest.DataAssets_DataAssetType_Mappings, opt => opt.MapFrom(src => src.DataAssets_DataAssetType_Mappings))
                  .ForMember(dest => dest.DataAssets_AssetServiceMapping, opt => opt.MapFrom(src => src.DataAssets_AssetServiceMapping))
                 .ForMember(dest => dest.DataCollected_DataAssetMapping, opt => opt.MapFrom(src => src.DataCollected_DataAssetMapping))
                 .ForMember(dest => dest.ePHIOtherText, opt => opt.MapFrom(src => src.ePHIOtherText))
                 .ForMember(dest => dest.DataCollectedOtherText, opt => opt.MapFrom(src => src.DataCollectedOtherText))
                 .ForMember(dest => dest.DataStatusOtherText, opt => opt.MapFrom(src => src.DataStatusOtherText))
                 .ForMember(dest => dest.HasCloudAi, opt => opt.MapFrom(src => src.HasCloudAi))
                 .ForMember(dest => dest.CloudAIProvider, opt => opt.MapFrom(src => src.CloudAIProvider))
                 .ForMember(dest => dest.CloudAIOtherProvider, opt => opt.MapFrom(src => src.CloudAIOtherProvider))
                 .ForMember(dest => dest.CloudAidata, opt => opt.MapFrom(src => src.CloudAidata))
                 .ForMember(dest => dest.LocalDataStorage, opt => opt.MapFrom(src => src.LocalDataStorage))
                 .ForMember(dest => dest.EphiStatus, opt => opt.MapFrom(src => src.EpuHadler))
                 .ForMember(dest => dest.Owner, opt => opt.MapFrom(src => (LabelValues?)src.Owner))
                 .ForMember(dest => dest.OwnerName, opt => opt.MapFrom(src => src.Owner == null ? null : src.Owner == LabelValues.Self ? CurrentClient.ClientName : src.Owner.ToDescriptionFromValue()))
                 .ForMember(dest => dest.DataOriginatesFrom, opt => opt.MapFrom(src => (DataOriginatesFromLabel?)src.DataOriginatesFrom))
                 .ForMember(dest => dest.DataOriginatesFromName, opt => opt.MapFrom(src => src.DataOriginatesFrom == null ? null : src.DataOriginatesFrom == DataOriginatesFromLabel.Self ? CurrentClient.ClientName : src.DataOriginatesFrom.ToDescriptionFromValue()))
                 .ForMember(dest => dest.OperationalImpact, opt => opt.MapFrom(src => src.OperationalImpact))
                 .ForMember(dest => dest.HasRecentEvaluation, opt => opt.MapFrom(src => src.Evaluations!.Count > 0 ? true : false))
                 .ForMember(dest => dest.EvaluationId, opt => opt.Ignore())
                 .ForMember(dest => dest.EvaluationHistory, opt => opt.Ignore())
                 .ForMember(dest => dest.ComplyScore, opt => opt.Ignore())
                 .ForMember(dest => dest.CriticalityScore, opt => opt.Ignore())
                 .ForMember(dest => dest.CurrentEvalution, opt => opt.Ignore())
                 .ForMember(dest => dest.HIDSScore, opt => opt.Ignore());


            // Convention-only map from the service pick-list DTO to its list response.
            CreateMap<AssetServicePickListDTO, AssetServiceListResponse>();

            // Convention-only map from the integration DTO to its response.
            CreateMap<ThirdPartyIntergrationDTO, ThirdPartyIntergrationResponse>();
            // Convention-only map from the evaluation ticket DTO to its response.
            CreateMap<AssetEvaluationTicketDto, AssetEvaluationTicketResponse>();
          
            // Sets DocumentMediaDTO.Id from the response's DocumentId. ReverseMap also registers
            // DocumentMediaDTO to AssetAttachmentResponse, and AutoMapper reverses a plain member
            // MapFrom, so that direction writes Id back into DocumentId.
            CreateMap<AssetAttachmentResponse, DocumentMediaDTO>()
            .ForMember(g => g.Id, opt => opt.MapFrom(src => src.DocumentId)).ReverseMap();

            // Registers the same type pair with Id taken from ExternalMediaId instead, and its
            // ReverseMap pairs Id with ExternalMediaId.
            CreateMap<AssetAttachmentResponse, DocumentMediaDTO>()
            .ForMember(g => g.Id, opt => opt.MapFrom(src => src.ExternalMediaId)).ReverseMap();

            // Copies DocumentId from the attachment DTO. Name and ExternalMediaId are ignored, so
            // a response built this way has both at their defaults.
            CreateMap<AttachmentDTO, AssetAttachmentResponse>()
            .ForMember(g => g.Name, opt => opt.Ignore())
            .ForMember(g => g.ExternalMediaId, opt => opt.Ignore())
            .ForMember(g => g.DocumentId, opt => opt.MapFrom(src => (src.DocumentId)));


            // Going forward, ExternalMediaId takes the response's DocumentId. The reverse map sets
            // DocumentId from the DTO's DocumentId, as the map from AttachmentDTO above does.
            CreateMap<AssetAttachmentResponse, AttachmentDTO>()
            .ForMember(g => g.Name, opt => opt.MapFrom(src => (src.Name)))
            .ForMember(g => g.ExternalMediaId, opt => opt.MapFrom(src => src.DocumentId))
            .ReverseMap()
            .ForMember(g => g.DocumentId, opt => opt.MapFrom(src => src.DocumentId));


            // Convention-only map for training attempts.
            CreateMap<WorkforceTrainingAttempt, WorkforceTrainingAttemptResponse>();




            // EqualityComparison comes from AutoMapper.Collection. When a collection of DTOs is
            // mapped onto a collection of MailHistory entities, items are paired by Id, so a
            // matched entity is updated in place rather than replaced by a new instance.
            CreateMap<MailHistoryDTO, MailHistory>()
                .EqualityComparison((dto, entity) => dto.Id == entity.Id);

           
            // Sets a profile-wide converter: any TimeSpan mapped to a string member in these maps
            // is rendered by TotalDuration instead of TimeSpan.ToString.
            CreateMap<TimeSpan, string>().ConvertUsing(ts => ts.TotalDuration());
            // Registered only for the RoleResponse type argument; ScheduleSummary closed over any
            // other type has no map here.
            CreateMap<ScheduleSummary<RoleResponse>, ScheduleSummaryResponse>();
            // Same rule: only ScheduleInfo of RoleResponse is mapped.
            CreateMap<ScheduleInfo<RoleResponse>, ScheduleInfoResponse>();


            // Builds the response through its constructor. PreviewUrl comes from the entity's own
            // GetPreviewUrl, and DocumentMediaContentUrl is the StorageKey. Base64Encoded sends
            // GetDocumentByteRequest for the media Id through the IMediator found in ctx.Items
            // under "MediatR". The caller must pass that mediator in the mapping options' Items,
            // and each mapped item blocks on one Send until the bytes return.
            CreateMap<DocumentMedia, DocumentMediaResponseDto>()
              .ForCtorParam(nameof(DocumentMediaResponseDto.PreviewUrl),
              opt => opt.MapFrom(src => src.GetPreviewUrl(src.DocumentType, src.ContentType)))
              .ForCtorParam(nameof(DocumentMediaResponseDto.Base64Encoded),
              opt => opt.MapFrom<string>((src, ctx) => ((IMediator)ctx.Items["MediatR"])
              .Send(new GetDocumentByteRequest(src.Id)).GetAwaiter().GetResult()))
              .ForCtorParam(nameof(DocumentMediaResponseDto.DocumentMediaContentUrl),
              opt => opt.MapFrom<string>((src, ctx) =>src.StorageKey));

            // mapping for document media
            CreateMap<DocumentMedia, DocumentMediaDTO>()
              .ForCtorParam(nameof(DocumentMediaDTO.PreviewUrl),
              opt => opt.MapFrom(src => src.GetPreviewUrl(src.DocumentType, src.ContentType)))
              .ReverseMap();

            // Files is a single media object, not a list. It is the last entry in the collection's
            // order whose DocumentType is document, or null when Files is null, empty or has no
            // such entry.
            CreateMap<Document, DocumentDTO>()
                .ForMember(dest => dest.Files,
                opt => opt.MapFrom(src => src.Files != null && src.Files.Any()
                ? src.Files.LastOrDefault(m => m.DocumentType == DocumentMediaType.document)
                : null));



            // mapping for document response
            CreateMap<DocumentDTO, DocumentResponse>()
                .ForCtorParam(nameof(DocumentResponse.Version),
                 opt => opt.MapFrom(src => src.DocumentVersions.OrderBy(x => x.CreationTime).LastOrDefault()))
                 ;

            // Convention-only maps between the order and payment inputs, the extension entities
            // and their responses. The full namespace picks the Product and Payment types under
            // Domain.Entities.Extentions.
            CreateMap<ProductInfo, Domain.Entities.Extentions.Product>();
            // Convention-only map from a product line item to an order item.
            CreateMap<ProductItem, OrderItem>();
            // Convention-only map from the product entity to its response.
            CreateMap<Domain.Entities.Extentions.Product, ProductResponse>();
            // Convention-only map from an order item to its response.
            CreateMap<OrderItem, OrderItemResponse>();
            // Convention-only map from payment input to the payment entity.
            CreateMap<PaymentInfo, Domain.Entities.Extentions.Payment>();
            // Convention-only map from the payment entity to its response.
            CreateMap<Domain.Entities.Extentions.Payment, PaymentResponse>();

            // Convention-only maps from the financial data entity and its three parts to the
            // shared DTOs. The fully qualified names keep these types apart from same-named types
            // in other namespaces.
            CreateMap<elralin.Domain.Entities.ComplianceManagement.FinancialData, elralin.Shared.DTOs.ComplianceManagement.FinancialDataDTO>();
            // Convention-only map from Revenue to RevenueDTO.
            CreateMap<elralin.Domain.Entities.ComplianceManagement.Revenue, elralin.Shared.DTOs.ComplianceManagement.RevenueDTO>();
            // Convention-only map from DirectIndirect to DirectIndirectDTO.
            CreateMap<elralin.Domain.Entities.ComplianceManagement.DirectIndirect, elralin.Shared.DTOs.ComplianceManagement.DirectIndirectDTO>();
            // Convention-only map from CashExpenses to CashExpensesDTO.
            CreateMap<elralin.Domain.Entities.ComplianceManagement.CashExpenses, elralin.Shared.DTOs.ComplianceManagement.CashExpensesDTO>();

            // Convention-only maps from the same entities straight to response types, a path that
            // does not go through the DTOs.
            CreateMap<elralin.Domain.Entities.ComplianceManagement.FinancialData, elralin.Application.Responses.ComplianceManagement.FinancialDataResponse>();
            // Convention-only map from Revenue to RevenueResponse.
            CreateMap<elralin.Domain.Entities.ComplianceManagement.Revenue, elralin.Application.Responses.ComplianceManagement.RevenueResponse>();
            // Convention-only map from DirectIndirect to DirectIndirectResponse.
            CreateMap<elralin.Domain.Entities.ComplianceManagement.DirectIndirect, elralin.Application.Responses.ComplianceManagement.DirectIndirectResponse>();
            // Convention-only map from CashExpenses to CashExpensesResponse.
            CreateMap<elralin.Domain.Entities.ComplianceManagement.CashExpenses, elralin.Application.Responses.ComplianceManagement.CashExpensesResponse>();

            // Maps the three nested parts through the DTO to response maps that follow. The DTO's
            // Cash member feeds the response's CashExpensesResponses member, which has a different
            // name.
            CreateMap<elralin.Shared.DTOs.ComplianceManagement.FinancialDataDTO, elralin.Application.Responses.ComplianceManagement.FinancialDataResponse>()
                .ForMember(dest => dest.Revenue, opt => opt.MapFrom(src => src.Revenue))
                .ForMember(dest => dest.DirectIndirect, opt => opt.MapFrom(src => src.DirectIndirect))
                .ForMember(dest => dest.CashExpensesResponses, opt => opt.MapFrom(src => src.Cash));

            // Manual mapping for nested DTOs
            CreateMap<elralin.Shared.DTOs.ComplianceManagement.RevenueDTO, elralin.Application.Responses.ComplianceManagement.RevenueResponse>()
                .ForMember(dest => dest.TotalRevenues, opt => opt.MapFrom(src => src.TotalRevenues ?? 0));
            // A missing COGS or expenses total becomes 0 in the response rather than null.
            CreateMap<elralin.Shared.DTOs.ComplianceManagement.DirectIndirectDTO, elralin.Application.Responses.ComplianceManagement.DirectIndirectResponse>()
                .ForMember(dest => dest.CogsTotal, opt => opt.MapFrom(src => src.CogsTotal ?? 0))
                .ForMember(dest => dest.ExpensesTotal, opt => opt.MapFrom(src => src.ExpensesTotal ?? 0));
            // A missing cash total becomes 0. The plural ExpenseCategories feeds the singular
            // ExpenseCategory member.
            CreateMap<elralin.Shared.DTOs.ComplianceManagement.CashExpensesDTO, elralin.Application.Responses.ComplianceManagement.CashExpensesResponse>()
                .ForMember(dest => dest.ExplanatoryText, opt => opt.MapFrom(src => src.ExplanatoryText))
                .ForMember(dest => dest.TotalCashExpenses, opt => opt.MapFrom(src => src.TotalCashExpenses ?? 0))
                .ForMember(dest => dest.ExpenseCategory, opt => opt.MapFrom(src => src.ExpenseCategories));

            // One table row per financial record. Date is the WrittenPolicyNoticeDate. The cash
            // column is null when the record has no Cash part, and otherwise it is that part's
            // TotalCashExpenses.
            CreateMap<FinancialData, FinancialDataTableResponse>()
       .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
       .ForMember(dest => dest.Date, opt => opt.MapFrom(src => src.WrittenPolicyNoticeDate)) // Map Date field
       .ForMember(dest => dest.TotalAnnualRevenue, opt => opt.MapFrom(src => src.TotalAnnualRevenue)) // Map TotalAnnualRevenue field
       .ForMember(dest => dest.TotalExpenses, opt => opt.MapFrom(src => src.TotalExpenses)) // Map TotalExpenses field
       .ForMember(dest => dest.TotalCashAndCashEquivalents, opt => opt.MapFrom(src => src.Cash == null? null : src.Cash.TotalCashExpenses)); // Map TotalCashAndCashEquivalents

            // Chart point with the same Date and totals as the table row but no Id or cash column.
            CreateMap<FinancialData, FinancialDataChartResponse>()
           .ForMember(dest => dest.Date, opt => opt.MapFrom(src => src.WrittenPolicyNoticeDate)) // Map Date field
           .ForMember(dest => dest.TotalAnnualRevenue, opt => opt.MapFrom(src => src.TotalAnnualRevenue)) // Map TotalAnnualRevenue field
           .ForMember(dest => dest.TotalExpenses, opt => opt.MapFrom(src => src.TotalExpenses)); // Map TotalExpenses field



            // Vendor
            CreateMap<Asset, VendorStatusResponse>()
                .ForMember(d => d.AssetId, o => o.MapFrom(s => s.Id))
                .ForMember(d => d.Status, o => o.MapFrom(s => s.Status.ToString()));

            // UserConfigStatus is ignored and left at its default. Organization and location names
            // are each joined with ", ", so one location named Main gives "Main".
            CreateMap<Asset, VendorListResponse>()
            .ForMember(
                d => d.UserConfigStatus, 
                o => o.Ignore())
            .ForMember(
                d => d.LatestScanDate, 
                o => o.MapFrom(s => s.LatestScanDate))
            .ForMember(
                d => d.OrganizationNames, 
                o => o.MapFrom(s =>
                string.Join(", ", s.AssetOrganizations.Select(o => o.Organization.Name))))
            .ForMember(
                d => d.LocationNames, 
                o => o.MapFrom(s =>
                string.Join(", ", s.AssetLocations.Select(l => l.Location.Name))));

            // map VendorDocument
            CreateMap<VendorDocument, VendorSummaryResponse.VendorDocumentResponse>()
                .ForMember(
                    d => d.BusinessAssociateAgreementName, 
                    o => o.MapFrom(s => s.BusinessAssociateAgreement != null
                                        ? s.BusinessAssociateAgreement.DocumentName
                                        : null))
                .ForMember(
                    d => d.DesktopBackupVerificationLogName, 
                    o => o.MapFrom(s => s.DesktopBackupVerificationLog != null
                                        ? s.DesktopBackupVerificationLog.DocumentName
                                        : null));

            // map Attachment
            CreateMap<Attachment, VendorSummaryResponse.AttachmentResponse>()
                .ForCtorParam(
                    nameof(VendorSummaryResponse.AttachmentResponse.ApiUrl),
                    o => o.MapFrom(s => s.DocumentType == DocumentTypeEnum.VendorLogo.ToString()
                                        ? $"not-implemented/{s.ExternalMediaId}"
                                        : null))
                .ForCtorParam(
                    nameof(VendorSummaryResponse.AttachmentResponse.Name),
                    o => o.MapFrom(s => s.DocumentType == DocumentTypeEnum.VendorLogo.ToString()
                                        ? s.Document.Name
                                        : s.Vendor.VendorName));

            // The source Document feeds the destination member spelled Docuemnt.
            CreateMap<OtherDocument, VendorSummaryResponse.OtherDocumentResponse>()
                .ForMember(
                    d => d.Docuemnt, 
                    o => o.MapFrom(s => s.Document));

            // Gives the nested Organization and its Name copied out as OrganizationName.
            CreateMap<AssetOrganization, VendorSummaryResponse.OrganizationResponse>()
                .ForMember(
                    d => d.Organization, 
                    o => o.MapFrom(s => s.Organization))
                .ForMember(
                    d => d.OrganizationName, 
                    o => o.MapFrom(s => s.Organization.Name));

            // Gives the nested Location and its Name copied out as LocationName.
            CreateMap<AssetLocation, VendorSummaryResponse.LocationResponse>()
                .ForMember(
                    d => d.Location, 
                    o => o.MapFrom(s => s.Location))
                .ForMember(
                    d => d.LocationName, 
                    o => o.MapFrom(s => s.Location.Name));

            // Gives the nested AssetService and its Name copied out as ServiceName.
            CreateMap<AssetService, VendorSummaryResponse.ServiceResponse>()
                .ForMember(
                    d => d.AssetService, 
                    o => o.MapFrom(s => s.AssetService))
                .ForMember(
                    d => d.ServiceName, 
                    o => o.MapFrom(s => s.AssetService.Name));

            // The linked child asset supplies both the nested object and AssetName.
            CreateMap<AssetMapping, VendorSummaryResponse.AssetResponse>()
                .ForMember(
                    d => d.ChildAsset, 
                    o => o.MapFrom(s => s.ChildAsset))
                .ForMember(
                    d => d.AssetName, 
                    o => o.MapFrom(s => s.ChildAsset.Name));

            // Both person names are null when the related person is absent.
            CreateMap<WorkForce, VendorSummaryResponse.WorkForceResponse>()
                .ForMember(
                    d => d.VendorUserViewAccessApprovedByName,
                    o => o.MapFrom(s => s.VendorUserViewAccessApprovedBy != null 
                                        ? s.VendorUserViewAccessApprovedBy.FullName 
                                        : null))
                .ForMember(
                    d => d.ProductWorkForceName, 
                    o => o.MapFrom(s => s.WorkForce != null 
                                        ? s.WorkForce.FullName 
                                        : null));


            // New Vendor Detail section wise responses mapping

           

            CreateMap<ThirdPartyVendorAttachment, ThirdPartyVendorAttachmentResponse>()
                .ForMember(d => d.ExternalMediaId, o => o.MapFrom(s => s.DocumentType == DocumentTypeEnum.VendorLogo ? s.Document.ExternalMediaId.ToString() : null))
                .ForMember(d => d.Name, o => o.MapFrom(s => s.DocumentType == DocumentTypeEnum.VendorLogo ? s.Document.Name : s.Vendor.VendorName));

            // The source member Docuement feeds the destination member Docuemnt; both names are
            // used as the types spell them.
            CreateMap<ThirdPartyVendorOtherDocument, ThirdPartyVendorOtherDocumentResponse>()
                .ForMember(d => d.Docuemnt, o => o.MapFrom(s => s.Docuement));

            // Nested Organization plus its Name as OrganizationName.
            CreateMap<ThirdPartyVendorOrganization, ThirdPartyVendorOrganizationResponse>()
                .ForMember(dest => dest.Organization, opt => opt.MapFrom(src => src.Organization))
                .ForMember(dest => dest.OrganizationName, opt => opt.MapFrom(src => src.Organization.Name));

            // Nested Location plus its Name as LocationName.
            CreateMap<ThirdPartyVendorLocation, ThirdPartyVendorLocationResponse>()
                .ForMember(dest => dest.Location, opt => opt.MapFrom(src => src.Location))
                .ForMember(dest => dest.LocationName, opt => opt.MapFrom(src => src.Location.Name));

            // Sets only the two name members with null fallbacks. The nested WorkForce and the
            // other members are left to same-name matching.
            CreateMap<ThirdPartyVendorWorkForce, ThirdPartyVendorWorkForceResponse>()
                .ForMember(d => d.VendorUserViewAccessApprovedByName, o => o.MapFrom(s => s.VendorUserViewAccessApprovedBy != null ? s.VendorUserViewAccessApprovedBy.FullName : null))
                .ForMember(d => d.ProductWorkForceName, o => o.MapFrom(s => s.WorkForce != null ? s.WorkForce.FullName : null));
        }

        /// <summary>
        /// Gives the number printed in the Data Sensitivity part of CriticalityRating. PHI gives 5,
        /// confidential non-PHI gives 4, and only public or internal data gives 1.
        /// </summary>
        private static int GetDataSensitivityScore(DataSensitivityEnum dataSensitivity)
        {
            // Any other value, including an integer cast to the enum that has no named member,
            // falls to 0.
            return dataSensitivity switch
            {
                DataSensitivityEnum.PHI => 5,
                DataSensitivityEnum.ConfidentialNonPHI => 4,
                DataSensitivityEnum.OnlyPublicInternalData => 1,
                _ => 0
            };
        }

        /// <summary>
        /// Gives the Local Storage number: 3 when the asset stores data locally, and 0 otherwise.
        /// </summary>
        private static int GetLocalStorageScore(LocalDataStorageEnum localStorage)
        {
            // The NoStorage arm and the default arm both return 0, so only Storage changes the
            // printed value.
            return localStorage switch
            {
                LocalDataStorageEnum.Storage => 3,
                LocalDataStorageEnum.NoStorage => 0,
                _ => 0
            };
        }

        /// <summary>
        /// Returns a phrase, not a number. CriticalityRating prints it inside the parentheses, for
        /// example "Record Exposure (Less than 10k records estimated)".
        /// </summary>
        private static string GetRecordExposureScore(EstimatedRecordsEnum? estimatedRecords)
        {
            // A null estimate or any unlisted value gives "No records estimated", which differs
            // from the "0 records estimated" text of EstimatedRecords0.
            return estimatedRecords switch
            {
                EstimatedRecordsEnum.EstimatedRecords0 => "0 records estimated",
                EstimatedRecordsEnum.LessThan10k => "Less than 10k records estimated",
                EstimatedRecordsEnum.Between10k30k => "Between 10k and 30k records estimated",
                EstimatedRecordsEnum.Between30k500k => "Between 30k and 500k records estimated",
                EstimatedRecordsEnum.Between500kAnd1mil => "Between 500k and 1mil records estimated",
                EstimatedRecordsEnum.MoreThan1mil => "More than 1mil records estimated",
                _ => "No records estimated"
            };
        }

        /// <summary>
        /// Counts the asset's safeguards and turns the count into the Safeguards Adjustment number
        /// printed in CriticalityRating.
        /// </summary>
        private static int GetSafeguardsAdjustment(Asset asset)
        {
             // The list holds labels only to be counted; its text is not returned or shown.
             var safeguards = new List<string>();
            // Each of the five checks adds at most one entry, so the count runs from 0 to 5.
            if (asset.LocalAccess == TechnologyProtectionEnum.Yes)
                safeguards.Add("role-based access controls");
            if (asset.Encryption == EncryptionEnum.Encrypted)
                safeguards.Add("encryption");
            if (asset.ActivityLogging == ActivityLoggingEnum.Yes)
                safeguards.Add("activity logging");
            if (asset.AutoLogoff == AutomaticLogoffEnum.Yes)
                safeguards.Add("automatic session timeout");
            // Any of the three authentication values adds the same single entry, so the
            // authentication check can raise the count by one at most.
            if (asset.Authentication == AuthenticationTypeEnum.ADOrLDAP ||
                asset.Authentication == AuthenticationTypeEnum.ConditionalAccess ||
                asset.Authentication == AuthenticationTypeEnum.MFA)
                safeguards.Add("multi-factor authentication");

            // Zero or one safeguard gives 3, and two or more give 0. For example, encryption alone
            // gives 3, while encryption plus MFA gives 0.
            return safeguards.Count <= 1 ? 3 : 0;
        }

        /// <summary>
        /// Maps operational impact to a score. Low and Medium share the score 3, High gets 5, Other
        /// gets 1, and any value not listed gets 0. The summary prints this number as it stands.
        /// </summary>
        private static int GetOperationalImpactScore(OperationalImpactEnum operationalImpact)
        {
            // The result fills the last part of CriticalityRating. For example, High prints
            // "Operational Impact (5)".
            return operationalImpact switch
            {
                OperationalImpactEnum.Low => 3,
                OperationalImpactEnum.Medium => 3,
                OperationalImpactEnum.High => 5,
                OperationalImpactEnum.Other => 1,
                _ => 0
            };
        }


    }
}
