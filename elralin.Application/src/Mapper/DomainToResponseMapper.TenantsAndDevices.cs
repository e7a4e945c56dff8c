/*
 * Registers AutoMapper type maps that turn domain entities into response DTOs for tenants, devices
 * and their monitored activity, users, access-control rules, compliance policies, assets and asset
 * risk statuses, newsletters, local-change audit records, SRA shares, training policies and
 * support-ticket reports. Everything happens in one private method of the partial
 * DomainToResponseMapper profile, which only declares maps and converts no data itself. Most maps
 * copy same-named members by AutoMapper convention and add ForMember rules for the rest. Those
 * rules flatten navigation properties into display strings such as "First Last" names, turn enums
 * into display names, reduce child collections to id lists, and substitute empty strings, "NA" or
 * DateTime.MinValue for missing values.
 */
using AutoMapper;
using elralin.Application.Features.Tenants.Dtos;
using elralin.Application.Mapper.ComplianceManagement.General;
using elralin.Domain.Common;
using elralin.Domain.Entities;
using elralin.Domain.Entities.Audits;
using elralin.Domain.Entities.CompanyDevice;
using elralin.Domain.Entities.CompanyManagement;
using elralin.Domain.Entities.Training;
using elralin.Domain.Entities.UserManagement;
using elralin.Shared.Extensions;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using elralin.Domain.Entities.Newslatter;
using System.Collections.Generic;
using ElraLin.Domain.Entities.WorkManagement;
using elralin.Domain.Entities.CompanyManagement.TenantCompliance;
using elralin.Domain.Entities.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement.General;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Shared.Enums.Training;
using elralin.Application.Features.Newsletters.Dto;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using AttachmentResponse = elralin.Application.Responses.ComplianceManagement.General.AttachmentResponse;
using PolicyResponse = elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance.PolicyResponse;
using elralin.Application.Resolver;
using elralin.Application.Features.Sops.Dto;
using elralin.Application.Features.Questionaries.Dtos.Responses;
using elralin.Application.Features.SRA.Dto;
using User = elralin.Domain.Entities.User;
using elralin.Domain.Entities.WorkManagement;
using elralin.Application.Features.SupportTicket.Dto;
using Asset = elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance.Asset;
using AssetForEditResponse = elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance.AssetForEditResponse;
using AssetQuestionaryResponse = elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance.AssetQuestionaryResponse;
using AssetStatusDataResponses = elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance.AssetStatusDataResponses;
using AssetStatusResponse = elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance.AssetStatusResponse;

namespace elralin.Application.Mapper
{
    public partial class DomainToResponseMapper : AutoMapper.Profile
    {
        /// <summary>
        /// Each CreateMap call records a map on this Profile. The maps only take effect once the
        /// profile is added to an AutoMapper configuration. The maps are independent of each other,
        /// so their order here does not change the result.
        /// </summary>
        private void ConfigureTenantAndDeviceMaps()
        {
            #region Tenant
            // Uses convention only, so every TenantResponse member must match a Tenant member by
            // name or flattening.
            CreateMap<Tenant, TenantResponse>();
            // ProfileUrl is mapped explicitly even though the names match. This keeps the member
            // bound to Tenant.ProfileUrl if either side is renamed.
            CreateMap<Tenant, TenantResponseDto>()
            .ForMember(src => src.ProfileUrl, otp => otp.MapFrom(src => src.ProfileUrl));
            #endregion

            #region Training


            #endregion

            #region DeviceMangement
            // The cast to double comes before the division, so the result keeps its fraction
            // instead of truncating. For example, Size 1536 gives SizeKB 1.5 and SizeMB 1536 /
            // 1048576 ≈ 0.00146.
            CreateMap<InstallationPackage, InstallationPackageResponse>()
                .ForMember(src => src.SizeKB, otp => otp.MapFrom(src => (double)src.Size / 1024))
                .ForMember(src => src.SizeMB, otp => otp.MapFrom(src => (double)src.Size / (1024 * 1024)));
            // Pure convention map; NetworkResourceResponse members are filled only where names
            // match NetworkResource.
            CreateMap<NetworkResource, NetworkResourceResponse>();
            // PrinterType reaches the client as its display name (via the shared GetDisplayName
            // extension) rather than as the raw enum value.
            CreateMap<PrintResource, PrintResourceResponse>()
                .ForMember(src => src.PrinterType, otp => otp.MapFrom(src => src.PrinterType.GetDisplayName()));
            // Convention-only map; no member is renamed or transformed.
            CreateMap<StorageMonitorResource, StorageMonitorResourceResponse>();
            // Convention-only map; no member is renamed or transformed.
            CreateMap<StorageResource, StorageResourceResponse>();
            // The device's owning user is flattened into three strings. User becomes "FirstName
            // LastName" with a single space, UserLocation is the user's location address, and
            // UserEmail is the user's email.
            CreateMap<Device, DeviceResponse>()
                .ForMember(src => src.User, otp => otp.MapFrom(src => $"{src.User.FirstName} {src.User.LastName}"))
                .ForMember(src => src.UserLocation, otp => otp.MapFrom(src => src.User.UserLocation.Address))
                .ForMember(src => src.UserEmail, otp => otp.MapFrom(src => src.User.Email));
            #endregion


            #region UserManagement
            // FullName joins first and last name with one space. UserDetails shows Email unless it
            // is null, empty or whitespace, and then falls back to PhoneNumber; for example, Email
            // "  " with phone "555" gives "555". Department and Title come through UserManagement.
            // Role is the name of the first entry in UserRoles, so a user with several roles shows
            // whichever comes first in that collection.
            CreateMap<User, UserResponse>()
                .ForMember(src => src.FullName, otp => otp.MapFrom(src => $"{src.FirstName} {src.LastName}"))
                .ForMember(src => src.UserDetails, otp => otp.MapFrom(src => string.IsNullOrWhiteSpace(src.Email) == false ? src.Email : src.PhoneNumber))
                .ForMember(src => src.Department, otp => otp.MapFrom(src => src.UserManagement.Department.Name))
                .ForMember(src => src.Title, otp => otp.MapFrom(src => src.UserManagement.Title.Name))
                .ForMember(src => src.Role, otp => otp.MapFrom(src => src.UserRoles.First().Role.Name))
                .ForMember(src => src.Location, otp => otp.MapFrom(src => src.UserLocation.Address));

            // LocationType and DefaultLocation are bound explicitly to their same-named source
            // members.
            CreateMap<Location, LocationResponse>()
                .ForMember(src => src.LocationType, otp => otp.MapFrom(src => src.LocationType))
                .ForMember(src => src.DefaultLocation, otp => otp.MapFrom(src => src.DefaultLocation));


            // Report rows carry UserStatus as its display-name text instead of the enum value;
            // other members follow convention.
            CreateMap<User, UserDataReport>()
              .ForMember(src => src.UserStatus, opt =>
              opt.MapFrom(src => src.UserStatus.GetDisplayName())
              );


            #endregion

            #region CompanyManagement

            #region AccessControl
            // Convention-only map from Department to its response.
            CreateMap<Department, DepartmentResponse>();
            // Convention-only map from Title to its response.
            CreateMap<Title, TitleResponse>();
            // Maps the .NET RegistryAccessRule type directly. IdentityReference becomes its Value
            // string, and each enum or flags member (access type, rights, inheritance,
            // propagation) becomes text through GetDisplayName.
            CreateMap<System.Security.AccessControl.RegistryAccessRule, RegistryAccessRuleResponse>()
                .ForMember(src => src.IdentityReference, otp => otp.MapFrom(src => src.IdentityReference.Value))
                .ForMember(src => src.AccessControlType, otp => otp.MapFrom(src => src.AccessControlType.GetDisplayName()))
                .ForMember(src => src.RegistryRights, otp => otp.MapFrom(src => src.RegistryRights.GetDisplayName()))
                .ForMember(src => src.InheritanceFlags, otp => otp.MapFrom(src => src.InheritanceFlags.GetDisplayName()))
                .ForMember(src => src.PropagationFlags, otp => otp.MapFrom(src => src.PropagationFlags.GetDisplayName()));
            #endregion

            // Convention-only map for extension blocking settings.
            CreateMap<ExtensionBlockingSetting, ExtensionBlockingSettingResponse>();
            // Convention-only map; source and destination share the FileActivtyMonitor spelling.
            CreateMap<FileActivtyMonitor, FileActivtyMonitorResponse>();
            // TrackingType is sent as its display name.
            CreateMap<KeywordTracking, KeywordTrackingResponse>()
                .ForMember(src => src.TrackingType, otp => otp.MapFrom(src => src.TrackingType.GetDisplayName()));
            // FileType uses the display-name extension, while ActivityType uses plain ToString, so
            // the two fields can differ in formatting.
            CreateMap<MonitoredActivity, MonitoredActivityResponse>()
                .ForMember(src => src.FileType, otp => otp.MapFrom(src => src.FileType.GetDisplayName()))
                .ForMember(src => src.ActivityType, otp => otp.MapFrom(src => src.ActivityType.ToString()));
            // PrinterName is bound explicitly; all other members follow convention.
            CreateMap<PrinterLog, PrinterLogResponse>()
                .ForMember(src => src.PrinterName, otp => otp.MapFrom(src => src.PrinterName));
            // Convention-only map for sessions.
            CreateMap<Session, SessionResponse>();
            // EventType is sent as its display name. Location is derived from the FullName member
            // through the same extension.
            CreateMap<UsbActivity, UsbActivityResponse>()
                .ForMember(src => src.EventType, opt => opt.MapFrom(src => src.EventType.GetDisplayName()))
                .ForMember(src => src.Location, opt => opt.MapFrom(src => src.FullName.GetDisplayName()));
            // A second, convention-only target for MonitoredActivity, used where only the
            // name-level fields are needed.
            CreateMap<MonitoredActivity, MonitoredActivityNameResponse>();

            #endregion

            #region Policy
            // Builds the policy list/detail response. SubjectMatter counts all PolicyUsers and
            // those with status Completed; for example, 5 users with 2 completed gives "5 Users, 2
            // Reviewed". TypeId is sent both as a string and, cast to PolicyTypes, as a display
            // name. PolicyType is "Uploaded" when IsUploadedDocument is true, otherwise "Created".
            // Every signature field falls back to string.Empty, or DateTime.MinValue for dates,
            // when ComplianceSignature or the specific part is null. Assigns is computed by
            // GenericPolicyAssigneeResolver, and Users and Departments are left unmapped.
            CreateMap<Policy, PolicyResponse>()
            .ForMember(src => src.PolicyDetail, opt => opt.MapFrom(src => src.PolicyDetail))
            .ForMember(src => src.TypeId, opt => opt.MapFrom(src => src.TypeId.ToString()))
            .ForMember(src => src.SubjectMatter, opt => opt.MapFrom(src => $"{string.Format("{0} Users, {1} Reviewed", src.PolicyUsers.Count(), src.PolicyUsers.Where(x => x.Status == Domain.Common.ActivityStatus.Completed).Count())}"))
            .ForMember(src => src.IsPublished, opt => opt.MapFrom(src => src.IsPublished))
            .ForMember(src => src.CreateByName, opt => opt.MapFrom(src => (src.CreatedBy != null) ? $"{src.CreatedBy.FirstName} {src.CreatedBy.LastName}" : string.Empty))
            .ForMember(src => src.CategotyName, opt => opt.MapFrom(src => (src.PolicyCategory != null) ? src.PolicyCategory.Category : string.Empty))
            .ForMember(src => src.PolicyTypeName, opt => opt.MapFrom(src => ((PolicyTypes)src.TypeId).GetDisplayName()))
            .ForMember(src => src.PolicyType, opt => opt.MapFrom(src => (src.IsUploadedDocument) ? PolicyTypeEnum.Uploaded.ToString() : PolicyTypeEnum.Created.ToString()))
            .ForMember(src => src.UniqueFileName, opt => opt.MapFrom(src => (src.ComplianceDocument != null && src.ComplianceDocument.UniqueFileName != string.Empty) ? src.ComplianceDocument.UniqueFileName : string.Empty))
            .ForMember(src => src.CompanySignData, opt => opt.MapFrom(src => (src.ComplianceSignature != null && src.ComplianceSignature.ProviderCompany != null) ? src.ComplianceSignature.ProviderCompany : string.Empty))
            .ForMember(src => src.CompanySignName, opt => opt.MapFrom(src => (src.ComplianceSignature != null && src.ComplianceSignature.ProviderName != null) ? src.ComplianceSignature.ProviderName : string.Empty))
            .ForMember(src => src.CompanySignDate, opt => opt.MapFrom(src => (src.ComplianceSignature != null && src.ComplianceSignature.ProvidedAt != null) ? src.ComplianceSignature.ProvidedAt : DateTime.MinValue))
            .ForMember(src => src.CompanySignPath, opt => opt.MapFrom(src => (src.ComplianceSignature != null && src.ComplianceSignature.ProviderSignature != null) ? src.ComplianceSignature.ProviderSignature.Path : string.Empty))
            .ForMember(src => src.SenderSignPath, opt => opt.MapFrom(src => (src.ComplianceSignature != null && src.ComplianceSignature.SenderSignature != null) ? src.ComplianceSignature.SenderSignature.Path : string.Empty))
            .ForMember(src => src.SenderCompanySignData, opt => opt.MapFrom(src => (src.ComplianceSignature != null && src.ComplianceSignature.SenderCompany != null) ? src.ComplianceSignature.SenderCompany : string.Empty))
            .ForMember(src => src.SenderCompanySignName, opt => opt.MapFrom(src => (src.ComplianceSignature != null && src.ComplianceSignature.SenderName != null) ? src.ComplianceSignature.SenderName : string.Empty))
            .ForMember(src => src.SenderCompanySignDate, opt => opt.MapFrom(src => (src.ComplianceSignature != null && src.ComplianceSignature.SentAt != null) ? src.ComplianceSignature.SentAt : DateTime.MinValue))


            .ForMember(src => src.AssigneeType, opt => opt.MapFrom(src => src.AssigneeType))
            .ForMember(src => src.Assigns, opt => opt.MapFrom<GenericPolicyAssigneeResolver<PolicyResponse>>())
            .ForMember(src => src.Users, opt => opt.Ignore())
            .ForMember(src => src.Departments, opt => opt.Ignore());
            #endregion

            #region Hippa Compliance

            #region Mapear Asset
            // List rows take CategoryName from the related AssetCategory; the rest follows
            // convention.
            CreateMap<AssetMaster, AssetListResponse>()
                .ForMember(src => src.CategoryName, otp => otp.MapFrom(src => src.AssetCategory.CategoryName));
            // Prepares an asset for the edit form. Each child collection is reduced to a list of
            // ids or enum values: sub-category ids, location ids and PHI data types. A null
            // collection yields an empty list instead of null. Most scalar members are bound
            // one-to-one. Uploads and LocationName are ignored, so they keep the destination's
            // default unless filled after mapping.
            CreateMap<Asset, AssetForEditResponse>()
                .ForMember(src => src.AssetCategoryId, opt => opt.MapFrom(src => src.AssetCategoryId))
                .ForMember(src => src.AssetSubCategoriesIds, opt => opt.MapFrom(src => (src.AssetSubCategories != null) ? src.AssetSubCategories.Select(x => x.AssetSubCategoryId) : new List<Guid>()))
                .ForMember(src => src.Custodian, opt => opt.MapFrom(src => src.Custodian))
                .ForMember(src => src.DateEnteredService, opt => opt.MapFrom(src => src.DateEnteredService))
                .ForMember(src => src.DataReceived, opt => opt.MapFrom(src => src.DataReceived))
                .ForMember(src => src.Description, opt => opt.MapFrom(src => src.Description))
                .ForMember(src => src.EstimatedRecords, opt => opt.MapFrom(src => src.EstimatedRecords))
                .ForMember(src => src.ExternalIsApplicable, opt => opt.MapFrom(src => src.ExternalIsApplicable))
                .ForMember(src => src.HasAccessReviewPerformed, opt => opt.MapFrom(src => src.HasAccessReviewPerformed))
                .ForMember(src => src.HasAccessToPHI, opt => opt.MapFrom(src => src.HasAccessToPHI))
                .ForMember(src => src.HasDisasterRecoveryPlan, opt => opt.MapFrom(src => src.HasDisasterRecoveryPlan))
                .ForMember(src => src.HipaaAgreementStatus, opt => opt.MapFrom(src => src.HipaaAgreementStatus))
                .ForMember(src => src.IsVendorAgreementRequired, opt => opt.MapFrom(src => src.IsVendorAgreementRequired))
                .ForMember(src => src.HipaaAgreementType, opt => opt.MapFrom(src => src.HipaaAgreementType))
                .ForMember(src => src.Id, opt => opt.MapFrom(src => src.Id))
                .ForMember(src => src.InformationExchange, opt => opt.MapFrom(src => src.InformationExchange))
                .ForMember(src => src.IsActive, opt => opt.MapFrom(src => src.IsActive))
                .ForMember(src => src.IsBackedUpRegularly, opt => opt.MapFrom(src => src.IsBackedUpRegularly))
                .ForMember(src => src.IsBackupEncrypted, opt => opt.MapFrom(src => src.IsBackupEncrypted))
                .ForMember(src => src.IsBusinessAssociate, opt => opt.MapFrom(src => src.IsBusinessAssociate))
                .ForMember(src => src.IsEncrypted, opt => opt.MapFrom(src => src.IsEncrypted))
                .ForMember(src => src.IsLocal, opt => opt.MapFrom(src => src.IsLocal))
                .ForMember(src => src.IsUserBusinessAssociate, opt => opt.MapFrom(src => src.IsUserBusinessAssociate))
                .ForMember(src => src.Uploads, opt => opt.Ignore())
                .ForMember(src => src.ManufactureName, opt => opt.MapFrom(src => src.ManufactureName))
                .ForMember(src => src.DateOfCoverage, opt => opt.MapFrom(src => src.DateOfCoverage))
                .ForMember(src => src.DateOfCredentialing, opt => opt.MapFrom(src => src.DateOfCredentialing))
                .ForMember(src => src.VendorSystemOwnerCompany, opt => opt.MapFrom(src => src.VendorSystemOwnerCompany))
                .ForMember(src => src.PrivacyName, opt => opt.MapFrom(src => src.PrivacyName))
                .ForMember(src => src.Location, opt => opt.MapFrom(src => (src.AssetLocations != null) ? src.AssetLocations.Select(x => x.LocationId).ToList() : new List<Guid>()))
                .ForMember(src => src.LocationName, opt => opt.Ignore())
                .ForMember(src => src.NecessityStatus, opt => opt.MapFrom(src => src.NecessityStatus))
                .ForMember(src => src.Notes, opt => opt.MapFrom(src => src.Notes))
                .ForMember(src => src.PhiDataTypesEnums, opt => opt.MapFrom(src => (src.AssetPhiDataTypes != null) ? src.AssetPhiDataTypes.Select(x => x.DataType) : new List<PhiDataTypesEnum>()))
                .ForMember(src => src.HelpDeskNumber, opt => opt.MapFrom(src => src.HelpDeskNumber))
                .ForMember(src => src.PhoneNumber, opt => opt.MapFrom(src => src.PhoneNumber))
                .ForMember(src => src.ProbabilityRiskAssessment, opt => opt.MapFrom(src => src.ProbabilityRiskAssessment))
                .ForMember(src => src.RiskAssessmentStatus, opt => opt.MapFrom(src => src.RiskAssessmentStatus))
                .ForMember(src => src.SystemOwnershipType, opt => opt.MapFrom(src => src.SystemOwnershipType))
                .ForMember(src => src.Uploads, opt => opt.Ignore());
            #endregion

            #region Mapear Questionary
            // The source's QuestionaryType feeds the differently named QuestionaryTypeEnum; other
            // members follow convention.
            CreateMap<AssetQuestionary, AssetQuestionaryResponse>()
                .ForMember(src => src.QuestionaryTypeEnum, opt => opt.MapFrom(src => src.QuestionaryType))
                ;
            #endregion

            #region Mapear Status Response;

            // Dates, completion flag and RiskStatus (renamed to RiskStatusEnum) copy across.
            // Questions is built inline: each AssetStatusQuestion becomes an
            // AssetStatusDataResponses holding its own Value plus text, type, preliminary text and
            // display order from the linked AssetQuestionary. When that link is null, the text
            // fields are null and DisplayOrder is 0. Items keep collection order and are not
            // sorted by DisplayOrder here. This projection constructs the objects directly, so it
            // does not go through the AssetStatusQuestion map below.
            CreateMap<AssetStatus, AssetStatusResponse>()
                .ForMember(src => src.DateStart, opt => opt.MapFrom(src => src.DateStart))
                .ForMember(src => src.DateEnd, opt => opt.MapFrom(src => src.DateEnd))
                .ForMember(src => src.IsCompleted, opt => opt.MapFrom(src => src.IsCompleted))
                .ForMember(src => src.RiskStatusEnum, opt => opt.MapFrom(src => src.RiskStatus))
                .ForMember(src => src.Questions,
                    opt => opt.MapFrom(
                        src => src.AssetStatusQuestions.Select(q => new AssetStatusDataResponses
                            {
                                QuestionaryText = q.AssetQuestionary != null
                                    ? q.AssetQuestionary.QuestionaryText
                                    : null,
                                QuestionaryType = q.AssetQuestionary != null
                                    ? q.AssetQuestionary.QuestionaryType
                                    : null,
                                Value = q.Value,
                                PreliminaryText = q.AssetQuestionary != null
                                    ? q.AssetQuestionary.PreliminaryText
                                    : null,
                                DisplayOrder = q.AssetQuestionary != null
                                    ? q.AssetQuestionary.DisplayOrder
                                    : 0
                            })
                            .ToList()));



            #endregion
            #region AssetStatus Data Response
            // Convention-only map for a single status question, used wherever one is mapped on its
            // own.
            CreateMap<AssetStatusQuestion, AssetStatusDataResponses>();
            #endregion
            #endregion Mapear Asset

            #region General Mapper
            // Convention-only map to the compliance-general AttachmentResponse, selected by the
            // alias in the usings.
            CreateMap<Attachment, AttachmentResponse>();
            #endregion

            #region Newsletters
            // Dashboard row for a newsletter. SenderName is the creator's "First Last". SentAt is
            // ModifiedAt when set, otherwise CreatedAt. Users and Devices are comma-joined with no
            // space, for example "Ann Lee,Bob Ray". An empty assignment list gives an empty
            // string. Assigns is ignored, so it is not filled here.
            CreateMap<NewsLetter, NewsletterDashboardResponse>()
                .ForMember(src => src.SenderName, opt => opt.MapFrom(src => $"{src.CreatedBy.FirstName} {src.CreatedBy.LastName}"))
                .ForMember(src => src.Category, opt => opt.MapFrom(src => src.NewsLetterCategory.Category))
                .ForMember(src => src.SentAt, opt => opt.MapFrom(src => src.ModifiedAt != null ? src.ModifiedAt : src.CreatedAt))
                .ForMember(src => src.AssigneeType, opt => opt.MapFrom(src => src.AssigneeType))
                .ForMember(src => src.Assigns, opt => opt.Ignore())
                .ForMember(src => src.Users, opt => opt.MapFrom(src => string.Join(",", src.NewsletterUsers.Select(u => u.User.FirstName + " " + u.User.LastName))))
                .ForMember(src => src.Devices, opt => opt.MapFrom(src => string.Join(",", src.NewsLetterDevices.Select(d => d.Device.Name))));

            // Template has every occurrence of _Extenssion.MarkupImageUrl removed by an ordinal
            // string.Replace. Sender name and job title come from the creating user, the title
            // through UserManagement.Title.
            CreateMap<NewsLetter, NewsletterResponse>()
                .ForMember(src => src.Template, opt => opt.MapFrom(src => src.Template.Replace(_Extenssion.MarkupImageUrl, "")))
                .ForMember(src => src.SenderName, opt => opt.MapFrom(src => $"{src.CreatedBy.FirstName} {src.CreatedBy.LastName}"))
                .ForMember(src => src.Category, opt => opt.MapFrom(src => src.NewsLetterCategory.Category))
                .ForMember(src => src.JobTitle, opt => opt.MapFrom(src => src.CreatedBy.UserManagement.Title.Name));


            #endregion

            #region Audit Report
            #region Local Data Change
            // Installed-program audit row with the user's full name and device name. Each optional
            // text field (version, install path, uninstall path, installer) becomes "NA" when
            // null, so reports never show blanks for them.
            CreateMap<InstalledProgram, InstalledProgramResponse>()
                .ForMember(src => src.FullName, opt => opt.MapFrom(src => $"{src.User.FirstName} {src.User.LastName}"))
                .ForMember(src => src.DeviceName, opt => opt.MapFrom(src => src.Device.Name))
                .ForMember(src => src.ProgramName, opt => opt.MapFrom(src => src.ProgramName))
                .ForMember(src => src.ProductVersion, opt => opt.MapFrom(src => src.ProductVersion != null ? src.ProductVersion : "NA"))
                .ForMember(src => src.Installationpath, opt => opt.MapFrom(src => src.Installationpath != null ? src.Installationpath : "NA"))
                .ForMember(src => src.UninstallPath, opt => opt.MapFrom(src => src.UninstallPath != null ? src.UninstallPath : "NA"))
                .ForMember(src => src.Installer, opt => opt.MapFrom(src => src.Installer != null ? src.Installer : "NA"))
                .ForMember(src => src.ModifiedAt, opt => opt.MapFrom(src => src.ModifiedAt));
            // Removable-media event row. The event time is taken from ModifiedAt, and EventType is
            // copied as is.
            CreateMap<RemovableMedia, RemovableMediaResponse>()
                .ForMember(src => src.FullName, opt => opt.MapFrom(src => $"{src.User.FirstName} {src.User.LastName}"))
                .ForMember(src => src.DeviceName, opt => opt.MapFrom(src => src.Device.Name))
                .ForMember(src => src.EventDateTime, opt => opt.MapFrom(src => src.ModifiedAt))
                .ForMember(src => src.EventType, opt => opt.MapFrom(src => src.EventType));
            // Printer activity row; note the destination member is spelled DeivceName. Job status,
            // pages, bytes, owner and printer name become "NA" when null.
            CreateMap<PrinterLoqActivity, PrinterLoqActivityResponse>()
                .ForMember(src => src.FullName, opt => opt.MapFrom(src => $"{src.User.FirstName} {src.User.LastName}"))
                .ForMember(src => src.DeivceName, opt => opt.MapFrom(src => src.Device.Name))
                .ForMember(src => src.JobStatus, opt => opt.MapFrom(src => src.JobStatus != null ? src.JobStatus : "NA"))
                .ForMember(src => src.Pages, opt => opt.MapFrom(src => src.Pages != null ? src.Pages : "NA"))
                .ForMember(src => src.BytesPrinted, opt => opt.MapFrom(src => src.BytesPrinted != null ? src.BytesPrinted : "NA"))
                .ForMember(src => src.Owner, opt => opt.MapFrom(src => src.Owner != null ? src.Owner : "NA"))
                .ForMember(src => src.PrinterName, opt => opt.MapFrom(src => src.PrinterName != null ? src.PrinterName : "NA"));
            // Shortcut audit row. EventAdded is taken from the record's ModifiedAt.
            CreateMap<Shortcut, ShortcutResponse>()
                .ForMember(src => src.FullName, opt => opt.MapFrom(src => $"{src.User.FirstName} {src.User.LastName}"))
                .ForMember(src => src.DeviceName, opt => opt.MapFrom(src => src.Device.Name))
                .ForMember(src => src.EventAdded, opt => opt.MapFrom(src => src.ModifiedAt));
            // Software audit row. AddOrRemove is filled from ModifiedAt.
            CreateMap<Software, SoftwareResponse>()
                .ForMember(src => src.FullName, opt => opt.MapFrom(src => $"{src.User.FirstName} {src.User.LastName}"))
                .ForMember(src => src.DeviceName, opt => opt.MapFrom(src => src.Device.Name))
                .ForMember(src => src.AddOrRemove, opt => opt.MapFrom(src => src.ModifiedAt));
            // System update row. Severity is sent as its display name, and the event time comes
            // from ModifiedAt.
            CreateMap<SystemUpdate, SystemUpdateResponse>()
                .ForMember(src => src.SystemUpdateSeverity, opt => opt.MapFrom(src => src.SystemUpdateSeverity.GetDisplayName()))
                .ForMember(src => src.DeviceName, opt => opt.MapFrom(src => src.Device.Name))
                .ForMember(src => src.EventDateTime, opt => opt.MapFrom(src => src.ModifiedAt));
            // Download log row. DownloadedBy is the user's "First Last", and ActionTime comes from
            // ModifiedAt.
            CreateMap<FileDownloadLog, FileDownloadLogResponse>()
                .ForMember(src => src.DownloadedBy, opt => opt.MapFrom(src => $"{src.User.FirstName} {src.User.LastName}"))
                .ForMember(src => src.DeviceName, opt => opt.MapFrom(src => src.Device.Name))
                .ForMember(src => src.ActionTime, opt => opt.MapFrom(src => src.ModifiedAt));

            #endregion

            #endregion

            #region Questionary
            // Convention-only map for questionary responses.
            CreateMap<Questionary, QuestionaryResponse>();
            #endregion

            #region SRA

            // Maps the SRA questionary entity to the type named SRAQuestionaryRequest. This map
            // also serves QDetail in the SRA map below.
            CreateMap<SraQuestionary, SRAQuestionaryRequest>();

            // Date is formatted with the pattern "MM/dd/yyyy", in which "/" is replaced by the
            // current culture's date separator. QDetail maps SraQuestionaries through the map
            // above. Result turns SraResult into "No Risk", "Low Risk", "Medium Risk" or "High
            // Risk", and gives an empty string for null or any other value. Sender and receiver
            // fields each give an empty string when UserFrom or UserTo is null. Otherwise user
            // status and location type are cast to the shared enums and shown by display name.
            // IsDirect is true only when SentTo equals ShareReceived.ToMe.
            CreateMap<SRA, SRAResponse>()
                .ForMember(src => src.Date, opt => opt.MapFrom(src => src.Date!.Value.ToString("MM/dd/yyyy")))
                .ForMember(src => src.QDetail, opt => opt.MapFrom(src => src.SraQuestionaries))
                .ForMember(src => src.Result, opt => opt.MapFrom(src => (src.SraResult == null) ? string.Empty :
                                                                       (src.SraResult.Equals(SRAStatus.NoRisk)) ? "No Risk" :
                                                                       (src.SraResult.Equals(SRAStatus.LowRisk)) ? "Low Risk" :
                                                                       (src.SraResult.Equals(SRAStatus.MediumRisk)) ? "Medium Risk" :
                                                                       (src.SraResult.Equals(SRAStatus.HighRisk)) ? "High Risk" : string.Empty))

                .ForMember(src => src.TenantNameFrom, opt => opt.MapFrom(src => src.TenantFrom!.Name))
                .ForMember(src => src.UserNameFrom, opt => opt.MapFrom(src => src.UserFrom != null ? src.UserFrom.FirstName + " " + src.UserFrom.LastName : string.Empty))
                .ForMember(src => src.UserStatusFrom, opt => opt.MapFrom(src => (src.UserFrom != null) ? (((Shared.Enums.UserStatus)src.UserFrom.UserStatus).GetDisplayName().ToString()) : string.Empty))
                .ForMember(src => src.UserLocationTypeFrom, opt => opt.MapFrom(src => src.UserFrom != null ? (((Shared.Enums.LocationTypeEnum)src.UserFrom.UserLocation.LocationType).GetDisplayName().ToString()) : string.Empty))
                .ForMember(src => src.UserLocationFrom, (opt) => opt.MapFrom(src => src.UserFrom != null ? src.UserFrom.UserLocation.Address : string.Empty))

                .ForMember(src => src.Result, opt => opt.MapFrom(src => (src.SraResult == null) ? string.Empty :
                                                                      (src.SraResult.Equals(SRAStatus.NoRisk)) ? "No Risk" :
                                                                      (src.SraResult.Equals(SRAStatus.LowRisk)) ? "Low Risk" :
                                                                      (src.SraResult.Equals(SRAStatus.MediumRisk)) ? "Medium Risk" :
                                                                      (src.SraResult.Equals(SRAStatus.HighRisk)) ? "High Risk" : string.Empty))

                .ForMember(src => src.TenantNameTo, opt => opt.MapFrom(src => src.TenantTo!.Name))
                .ForMember(src => src.UserNameTo, opt => opt.MapFrom(src => src.UserTo != null ? src.UserTo.FirstName + " " + src.UserTo.LastName : string.Empty))
                .ForMember(src => src.UserStatusTo, opt => opt.MapFrom(src => (src.UserTo != null) ? (((Shared.Enums.UserStatus)src.UserTo.UserStatus).GetDisplayName().ToString()) : string.Empty))
                .ForMember(src => src.UserLocationTypeTo, opt => opt.MapFrom(src => src.UserTo != null ? (((Shared.Enums.LocationTypeEnum)src.UserTo.UserLocation.LocationType).GetDisplayName().ToString()) : string.Empty))
                .ForMember(src => src.UserLocationTo, (opt) => opt.MapFrom(src => src.UserTo != null ? src.UserTo.UserLocation.Address : string.Empty))
                .ForMember(src => src.IsDirect, opt => opt.MapFrom(src => (src.SentTo == ShareReceived.ToMe) ? true : false));

            #endregion

            #region Sfety Training Program

            #region Training Policy


            // CreateBy is the creator's "First Last", or empty when CreatedBy is null.
            // CategoryTypeName is empty when the category is null.
            CreateMap<TrainingPolicy, TrainingPolicyResponse>()
            .ForMember(src => src.CreateBy, opt => opt.MapFrom(src => (src.CreatedBy != null) ? $"{src.CreatedBy.FirstName} {src.CreatedBy.LastName}" : string.Empty))
            .ForMember(src => src.CategoryTypeName, opt => opt.MapFrom(src => (src.TrainingPolicyCategory != null) ? src.TrainingPolicyCategory.Category : string.Empty));
            // The detail response uses the same two rules as the list response, so a change to one
            // usually belongs in both.
            CreateMap<TrainingPolicy, TrainingPolicyDetailResponse>()
           .ForMember(src => src.CreateBy, opt => opt.MapFrom(src => (src.CreatedBy != null) ? $"{src.CreatedBy.FirstName} {src.CreatedBy.LastName}" : string.Empty))
           .ForMember(src => src.CategoryTypeName, opt => opt.MapFrom(src => (src.TrainingPolicyCategory != null) ? src.TrainingPolicyCategory.Category : string.Empty));

            #endregion

            #endregion

            #region Support Ticket
            // Converts one response type into another rather than mapping from an entity. Ticket
            // status and priority are bound explicitly.
            CreateMap<SupportTicketEmailReportResponse, SupportTicketReportResponse>()
                .ForMember(src => src.TicketStatus, opt => opt.MapFrom(src => src.TicketStatus))
                .ForMember(src => src.TicketPriority, opt => opt.MapFrom(src => src.TicketPriority));

            #endregion
            # region WouldYouRather
            // Same user flattening as UserResponse: "First Last", address, department, title and
            // the first role's name. Created and Completed are both fed from the MyWorks
            // collection, so their content depends on whichever map or conversion AutoMapper finds
            // for those member types.
            CreateMap<User, UserWouldYouRatherResponse>()
                .ForMember(src => src.User, opt => opt.MapFrom(src => $"{src.FirstName} {src.LastName}"))
                .ForMember(src => src.Location, opt => opt.MapFrom(src => src.UserLocation.Address))
                .ForMember(src => src.Department, opt => opt.MapFrom(src => src.UserManagement.Department.Name))
                 .ForMember(src => src.Title, opt => opt.MapFrom(src => src.UserManagement.Title.Name))
                .ForMember(src => src.Role, opt => opt.MapFrom(src => src.UserRoles.First().Role.Name))
                .ForMember(src => src.Created, opt => opt.MapFrom(src => src.MyWorks))
                .ForMember(src => src.Completed, opt => opt.MapFrom(src => src.MyWorks));
            #endregion
        }
    }
}
